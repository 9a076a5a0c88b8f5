/*
 * Backs a frequency-response measurement screen. The user picks an axis, a sweep range, a chirp
 * amplitude and a measurement type, and can switch the servo on or off. The user then starts or
 * cancels a run, which calls FFTMain on the shared FrequencyAnalyzeModel through Task.Run.
 * FreqAnalyzeCallback ends each completed run by redrawing the graph and resetting the run flags.
 * ShowGraph rebuilds an OxyPlot model each time, with a logarithmic frequency axis, a gain curve
 * and an optional phase curve. Two-click range selection hooks mouse handlers onto the current
 * GraphModel. Those clicks fill either the sweep limits or the peak-search limits that
 * PeakAnalysis later hands to the model.
 */
using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.Param;
using MotorSupport.ViewModel;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace MotorSupport.Display
{
    /// <summary>
    /// Much of the state is shared between the command handlers and the mouse handlers. The two
    /// selection flags and AreaStartPoint decide what each click or mouse move writes.
    /// </summary>
    class FrequencyAnalyzeVM : ViewModelBase
    {
        /// <summary>
        /// Scratch model that ShowGraph fills. It reaches GraphModel only after a full rebuild, so
        /// a call that finds no result leaves the old graph in place.
        /// </summary>
        private PlotModel plotUpdate = null;
        /// <summary>
        /// True from the moment a run starts until FreqAnalyzeCallback runs or the user cancels.
        /// While true, the analyze button cancels instead of starting, and the servo button cancels
        /// the run before toggling.
        /// </summary>
        private bool _freqAnalyzeRunning = false;         
        /// <summary>
        /// A new source is created for each run in FreqAnalyzeMain. It is passed to FFTCancel from
        /// both the cancel branch and SetServo.
        /// </summary>
        private CancellationTokenSource _fFTCancelTokenSource = null;

        /// <summary>
        /// The same model instance that the background task reads and writes. The view model pushes
        /// its settings into it before each run and reads results back from it afterwards.
        /// </summary>
        public readonly FrequencyAnalyzeModel _frequencyAnalyzeModel = FrequencyAnalyzeModel.GetInstance();
        private readonly CommManage _commManage = CommManage.GetInstance();

        private readonly ParamManage _paramManage = ParamManage.GetInstance();

        private int _axisSelected;
        private double _freqMin;
        private double _freqMax;
        private double _chirpAmplitude;


        /// <summary>
        /// Parameter read back from ParamManage for the selected axis. Data == 1 turns on both
        /// analysis enable flags, and any other value turns them off.
        /// </summary>
        private MotorParam _servoOnParam;
        private string _servoMsg;
        private string _freqAnalyzeButtonText;
        private string _freqAnalyzeMsg;
        private bool _freqAnalysisEnable ;
        private bool _peakAnalysisEnable ;
        private bool _freqAreaSelection;
        private bool _peakAreaSelection;

        private int _measureSelected;
        private double _peakfreqMin;
        private double _peakfreqMax;
        private string _peakAnalysisMsg;
        private double _peakFreq;
        private double _peakQvalue;
        private bool _phaseView;


        /// <summary>
        /// False until the first click of a range selection, then true until the second click. It
        /// decides whether clicks and moves write the Min or the Max bound.
        /// </summary>
        private bool AreaStartPoint;
        /// <summary>
        /// Thin preview line that follows the mouse during selection. It is removed and replaced on
        /// every move, and set to null whenever a selection starts.
        /// </summary>
        private LineAnnotation cursorLine;

        public ICommand Button_Servo { get; private set; }
        public ICommand Button_FreqAnalyze { get; private set; }

        public ICommand PhaseViewToggleCommand { get; set; }
        public ICommand PeakAnalysisCommand { get; set; }
        public ICommand FreqAreaSelectCommand { get; set; }
        public ICommand PeakAreaSelectCommand { get; set; }
        /// <summary>
        /// Wires the commands, loads saved defaults from the model and ParamManage, derives the
        /// enable flags from the servo state, and draws any result the model already holds.
        /// </summary>
        public FrequencyAnalyzeVM()
        {
            Button_Servo = CreateCommand(v =>
            {
                SetServo();
            });
            Button_FreqAnalyze = CreateCommand(v =>
            {
                FreqAnalyzeMain();
            });
            PhaseViewToggleCommand = CreateCommand(v =>
            {
                TogglePhaseView();
            });
            PeakAnalysisCommand = CreateCommand(v =>
            {
                PeakAnalysis();
            });
            FreqAreaSelectCommand = CreateCommand(v =>
            {
                SetFreqArea();
            });
            PeakAreaSelectCommand = CreateCommand(v =>
            {
                SetPeakArea();
            });
            AxisSource = _paramManage.GetAxisItems();
            // Needs at least one axis item. If that item's Id equals the default 0, the setter
            // returns early without refreshing servo state, which is why ServoOnParam and ServoMsg
            // are loaded explicitly below.
            AxisSelected = AxisSource[0].Id;

            FreqMin = _frequencyAnalyzeModel.GetMinFreq();
            FreqMax = _frequencyAnalyzeModel.GetMaxFreq();
            ChirpAmplitude = _frequencyAnalyzeModel.GetChirpAmplitude();
            FreqAreaSelection = false;
            PeakAreaSelection = false;
            // The Id of each item is what MeasureSelected holds and what is passed to
            // SetMeasureSelected when a run starts.
            MeasureSource = new ObservableCollection<FreqMeasureItem>() {
                            new FreqMeasureItem(){    Id = 0, Type = "機械共振測定"},
                            new FreqMeasureItem(){    Id = 1, Type = "フィルタ適応特性" } 
            };
            MeasureSelected = _frequencyAnalyzeModel.GetMeasureSelected();
            ServoOnParam = _paramManage.GetServoOnParam(_axisSelected);

            ServoMsg = _commManage.GetServoMsg(_axisSelected);
            // An Init status maps to the "-" placeholder message in GetFreqAnalyzeMsg.
            FreqAnalyzeStatus init = new FreqAnalyzeStatus() { status = FreqAnalyzeStatusType.Init, result = CommManage_Result.Success };

            FreqAnalyzeMsg = GetFreqAnalyzeMsg(init);
            if(ServoOnParam.Data == 1)
            {
                FreqAnalysisEnable = true;
                PeakAnalysisEnable = true;
            }
            else
            {
                FreqAnalysisEnable = false;
                PeakAnalysisEnable = false;
            }
            PeakFreqMin = _frequencyAnalyzeModel.GetPeakMinFreq();
            PeakFreqMax = _frequencyAnalyzeModel.GetPeakMaxFreq();

            PhaseView = false;

            // If the model has no result yet, ShowGraph returns early and GraphModel stays null.
            // Both area-selection commands check for that null.
            ShowGraph();
        }
        public ObservableCollection<ParamManage_AxisItem> AxisSource { get; set; }
        /// <summary>
        /// Changing the axis reloads that axis's servo parameter and servo message and recomputes
        /// both enable flags. Setting the same value again returns early and raises no
        /// notification.
        /// </summary>
        public int AxisSelected
        {
            get => _axisSelected;
            set
            {
                if (_axisSelected == value)
                    return;
                _axisSelected = value;
                OnPropertyChanged(nameof(AxisSelected));
                ServoOnParam = _paramManage.GetServoOnParam(_axisSelected);
                ServoMsg = _commManage.GetServoMsg(_axisSelected);
                if (ServoOnParam.Data == 1)
                {
                    FreqAnalysisEnable = true;
                    PeakAnalysisEnable = true;

                }
                else
                {
                    FreqAnalysisEnable = false;
                    PeakAnalysisEnable = false;
                }
            }
        }

        public double FreqMin
        {
            get => _freqMin;
            set => SetProperty(ref _freqMin, value);
        }

        public double FreqMax
        {
            get => _freqMax;
            set => SetProperty(ref _freqMax, value);
        }

        public double ChirpAmplitude
        {
            get => _chirpAmplitude;
            set => SetProperty(ref _chirpAmplitude, value);
        }

        public MotorParam ServoOnParam
        {
            get => _servoOnParam;
            private set => SetProperty(ref _servoOnParam, value);
        }
        public string ServoMsg
        {
            get => _servoMsg;
            private set => SetProperty(ref _servoMsg, value);
        }
        public bool FreqAnalyzeRunning
        {
            get => _freqAnalyzeRunning;
            private set => SetProperty(ref _freqAnalyzeRunning, value);
        }

        public string FreqAnalyzeButtonText
        {
            get => _freqAnalyzeButtonText;
            private set => SetProperty(ref _freqAnalyzeButtonText, value);
        }
        public string FreqAnalyzeMsg
        {
            get => _freqAnalyzeMsg;
            private set => SetProperty(ref _freqAnalyzeMsg, value);
        }
        public bool FreqAnalysisEnable
        {
            get => _freqAnalysisEnable;
            private set => SetProperty(ref _freqAnalysisEnable, value);

        }
        public bool PeakAnalysisEnable
        {
            get => _peakAnalysisEnable;
            private set => SetProperty(ref _peakAnalysisEnable, value);
        }
        public bool FreqAreaSelection
        {
            get => _freqAreaSelection;
            private set => SetProperty(ref _freqAreaSelection, value);
        }
        public bool PeakAreaSelection
        {
            get => _peakAreaSelection;
            private set => SetProperty(ref _peakAreaSelection, value);
        }

        public ObservableCollection<FreqMeasureItem> MeasureSource { get; set; }
        /// <summary>
        /// Only stored and announced here. The model receives the value when FreqAnalyzeMain starts
        /// a run.
        /// </summary>
        public int MeasureSelected
        {
            get => _measureSelected;
            set
            {
                if (_measureSelected == value)
                    return;
                _measureSelected = value;
                OnPropertyChanged(nameof(MeasureSelected));
               
            }
        }

        /// <summary>
        /// The peak-search bounds are typed in or set by the peak selection mode. They reach the
        /// model only when PeakAnalysis runs.
        /// </summary>
        public double PeakFreqMin
        {
            get => _peakfreqMin;
            set => SetProperty(ref _peakfreqMin, value);
        }

        public double PeakFreqMax
        {
            get => _peakfreqMax;
            set => SetProperty(ref _peakfreqMax, value);
        }
        public string PeakAnalysisMsg
        {
            get => _peakAnalysisMsg;
            private set => SetProperty(ref _peakAnalysisMsg, value);
        }

        /// <summary>
        /// Written by PeakAnalysis after a successful calculation and left unchanged when it fails.
        /// </summary>
        public double PeakFreq
        {
            get => _peakFreq;
            set => SetProperty(ref _peakFreq, value);
        }

        /// <summary>
        /// Filled from the gain field of the peak calculation point, rounded to two decimals.
        /// </summary>
        public double PeakQValue
        {
            get => _peakQvalue;
            set => SetProperty(ref _peakQvalue, value);
        }

        public bool PhaseView
        {
            get => _phaseView;
            private set => SetProperty(ref _phaseView, value);

        }

        /// <summary>
        /// Flips the backing field directly, so no PhaseView change notification is raised. The
        /// view sees the change through the new GraphModel that ShowGraph builds, which adds or
        /// drops the phase axis and phase series.
        /// </summary>
        public bool TogglePhaseView()
        {
            if(!_phaseView)
            {                
                _phaseView = true;
                ShowGraph();
                return _phaseView;
            }
            else
            {
                _phaseView= false;
                ShowGraph();
                return _phaseView;

            }
        }
        private PlotModel _graphModel;
        /// <summary>
        /// ShowGraph replaces this wholesale. Mouse handlers added during area selection are
        /// attached to whichever instance is current at that moment.
        /// </summary>
        public PlotModel GraphModel
        {
            get => _graphModel;
            set => SetProperty(ref _graphModel, value);
        }


        //=====================================================================================================
        // サーボオン・オフ
        //=====================================================================================================
        private void SetServo()
        {
            // 通信が切れていた場合は抜ける
            if (!_commManage.IsOpen())
            {
                // Axis -1 with code 101 is recorded as the current alarm. The method returns
                // before any servo command is sent.
                AlermManage alermManage = AlermManage.GetInstance();
                WindowManage windowManage = WindowManage.GetInstance();
                alermManage.addCurrentAlerm(-1, 101);//通信異常
                windowManage.MainWindow_ShowAlerm();
                return;
            }
            // During a run, the servo button cancels the run first and then blocks the calling
            // thread for 1000 ms before the servo is toggled. The alarm check below applies only
            // when no run is active and the servo is currently off.
            if (FreqAnalyzeRunning)
            {
                _frequencyAnalyzeModel.FFTCancel(_fFTCancelTokenSource);
                FreqAnalyzeRunning = false;
                Thread.Sleep(1000);
            }
            else
            {
                // サーボON指令ならば
                if (!_commManage.GetServoStatus(AxisSelected))
                {
                    // アラームフラグが立っていた場合は、アラーム画面を表示する
                    int ercd;
                    string title;
                    // If the axis reports an error, the alarm is recorded under the axis's slave
                    // address and the servo is not toggled. AxisInfo is indexed by the selected
                    // axis Id.
                    if (_commManage.CheckErrorInfo(AxisSelected, out ercd, out title))
                    {
                        AlermManage alermManage = AlermManage.GetInstance();
                        WindowManage windowManage = WindowManage.GetInstance();
                        int slaveaddress = _paramManage.AxisInfo[AxisSelected].SlaveAddress;
                        alermManage.addCurrentAlerm(slaveaddress, ercd);
                        windowManage.MainWindow_ShowAlerm();
                        return;
                    }
                }
            }
            // On failure the communication-error sequence runs and ServoMsg keeps its old text. On
            // success the message is reread from the drive.
            CommManage_Result commManage_Result = _commManage.ToggleServo(AxisSelected);
            if (commManage_Result != CommManage_Result.Success)
            {
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
            }
            else
            {               
                ServoMsg = _commManage.GetServoMsg(AxisSelected);               
            }
            // The servo parameter is reread whether or not the toggle succeeded, so the enable
            // flags follow the state ParamManage reports.
            ServoOnParam = _paramManage.GetServoOnParam(AxisSelected);
            if (ServoOnParam.Data == 1)
            { 
                FreqAnalysisEnable = true; 
                PeakAnalysisEnable= true;
            }
            else
            {
                FreqAnalysisEnable = false;
                PeakAnalysisEnable = false;
            }
        }

        /// <summary>
        /// Builds the status line text. The status type is checked first, in the order Init, Start,
        /// Error, Cancel. Any other type reports the result instead: a non-Success result gives the
        /// prefix plus the enum name, and Success gives the completed text.
        /// </summary>
        private string GetFreqAnalyzeMsg(FreqAnalyzeStatus status)
        {
            if (status.status == FreqAnalyzeStatusType.Init)
            {
                return "ステータス :  -";
            }
            if(status.status== FreqAnalyzeStatusType.Start)
            {
                return "ステータス :  周波数解析 実行中" ;
            }
            if (status.status == FreqAnalyzeStatusType.Error)
            {
                return "ステータス :  周波数解析 異常終了";
            }
            if (status.status == FreqAnalyzeStatusType.Cancel)
            {
                return "ステータス :  周波数解析 キャンセル";
            }

            if (status.result != CommManage_Result.Success)
            {                    
                    return "ステータス :  " + status.result.ToString();                    
            }       
            return "ステータス :  周波数解析 完了";
        }

        /// <summary>
        /// One command both starts and cancels a run, depending on FreqAnalyzeRunning.
        /// </summary>
        public void FreqAnalyzeMain()
        {
            AlermManage alermManage = AlermManage.GetInstance();
            WindowManage windowManage = WindowManage.GetInstance();

            if (!FreqAnalyzeRunning)
            {
                // Old alarms are cleared before the pre-run check. When the check finds an error,
                // the method returns before creating a token or changing any flag.
                alermManage.ClearAllCurrentAlerm();
                if (alermManage.ExecErrorCheck(AxisSelected))
                {
                    windowManage.MainWindow_ShowAlerm();
                    return;
                }
                

                _fFTCancelTokenSource = new CancellationTokenSource();
                FreqAnalyzeStatus status = new FreqAnalyzeStatus()
                {
                    status = FreqAnalyzeStatusType.Start,
                    result = CommManage_Result.Success,
                };
                // The status text and running flag change before the task starts, so the button
                // switches to cancel behaviour immediately.
                FreqAnalyzeMsg = GetFreqAnalyzeMsg(status);
                FreqAnalyzeRunning = true;

                // The current screen values are copied into the shared model before FFTMain is
                // queued on a pool thread with the callback and token.
                _frequencyAnalyzeModel.SetMinFreq(FreqMin);
                _frequencyAnalyzeModel.SetMaxFreq(FreqMax);
                _frequencyAnalyzeModel.SetChirpAmplitude(ChirpAmplitude);
                _frequencyAnalyzeModel.SetAxisSelected(AxisSelected);
                _frequencyAnalyzeModel.SetMeasureSelected(MeasureSelected);
                Task.Run(() => _frequencyAnalyzeModel.FFTMain(FreqAnalyzeCallback, _fFTCancelTokenSource.Token));
                // Only peak analysis is disabled during the run. FreqAnalysisEnable stays
                // unchanged because the same button cancels the run.
                PeakAnalysisEnable = false;
            }
            else
            {
                // On cancel, the message and flags are reset right away instead of waiting for the
                // callback, and then the model is asked to cancel using the run's token source.
                FreqAnalyzeStatus status = new FreqAnalyzeStatus()
                {
                    status = FreqAnalyzeStatusType.Cancel,
                    result = CommManage_Result.Success,
                };
                FreqAnalyzeMsg = GetFreqAnalyzeMsg(status);            
                FreqAnalyzeRunning = false;
                PeakAnalysisEnable = true;
                _frequencyAnalyzeModel.FFTCancel(_fFTCancelTokenSource);
                               
            }
        }

        /// <summary>
        /// Clears the previous message, pushes the peak bounds into the model, and asks it for the
        /// peak. A status other than Normal shows the model's message. A Normal status rounds the
        /// result: a frequency of 123.5 becomes 124, and a gain of 3.455 becomes 3.46 (midpoints
        /// round away from zero).
        /// </summary>
        private void PeakAnalysis()
        {
            
            PeakAnalysisMsg = ("");

            _frequencyAnalyzeModel.SetPeakMaxFreq(PeakFreqMax);
            _frequencyAnalyzeModel.SetPeakMinFreq(PeakFreqMin);
            FreqAnalysisPeakCalcPoint calcPoint;
            FreqAnalysisPeakCalcStatus calcStatus = _frequencyAnalyzeModel.FreqAnalysisCalcPeak(out calcPoint);

            if (calcStatus.status != FreqAnalysisPeakCalcStatusType.Normal)
            {
                PeakAnalysisMsg = (calcStatus.msg);
            }
            else
            {
                PeakFreq = Math.Round(calcPoint.freq, 0, MidpointRounding.AwayFromZero);
                PeakQValue = Math.Round(calcPoint.gain, 2, MidpointRounding.AwayFromZero);
            }
            
        }

        /// <summary>
        /// Toggles frequency-range selection. An active peak selection is first torn down, which
        /// leaves FreqAreaSelection false, so a press from peak mode switches straight into
        /// frequency mode.
        /// </summary>
        private void SetFreqArea()
        {
            if (GraphModel == null)
                return;

            if (PeakAreaSelection)
            {
                PeakAreaSelection = false;
                // Annotations are cleared and the handlers detached, so the peak mode's partial
                // lines and subscriptions are gone before the frequency mode subscribes.
                GraphModel.Annotations.Clear();

                GraphModel.InvalidatePlot(true);
                OnPropertyChanged(nameof(GraphModel));

                GraphModel.MouseDown -= FreqMouseDown;
                GraphModel.MouseMove -= FreqMouseMove;

                AreaStartPoint = false;
                PeakAnalysisEnable = true;
                FreqAnalysisEnable = true;

            }

            // A second press while selecting cancels the selection and re-enables both analysis
            // buttons. Any bounds already written by mouse moves stay as they are.
            if (FreqAreaSelection)
            {
                FreqAreaSelection = false;
                GraphModel.Annotations.Clear();
                GraphModel.MouseDown -= FreqMouseDown;
                GraphModel.MouseMove -= FreqMouseMove;

                GraphModel.InvalidatePlot(true);
                OnPropertyChanged(nameof(GraphModel));

                AreaStartPoint = false;
                PeakAnalysisEnable = true;
                FreqAnalysisEnable = true;
            }
            else
            {
                // Starting a selection resets the click state and the preview line, subscribes the
                // shared mouse handlers, and disables both analysis buttons until the second click
                // or a cancel.
                AreaStartPoint = false;
                FreqAreaSelection = true;
                GraphModel.Annotations.Clear();
                GraphModel.InvalidatePlot(true);
                OnPropertyChanged(nameof(GraphModel));

                cursorLine = null;
                GraphModel.MouseDown += FreqMouseDown;
                GraphModel.MouseMove += FreqMouseMove;
                FreqAnalysisEnable = false;
                PeakAnalysisEnable = false;

            }
            return;
        }
        /// <summary>
        /// Mirror of SetFreqArea for the peak-search range. Both modes share FreqMouseDown and
        /// FreqMouseMove, and the handlers tell the modes apart by the two selection flags.
        /// </summary>
        private void SetPeakArea()
        {
            if (GraphModel == null)
                return;

            if (FreqAreaSelection)
            {
                FreqAreaSelection = false;
                GraphModel.Annotations.Clear();

                GraphModel.InvalidatePlot(true);
                OnPropertyChanged(nameof(GraphModel));

                GraphModel.MouseDown -= FreqMouseDown;
                GraphModel.MouseMove -= FreqMouseMove;

                AreaStartPoint = false;
                PeakAnalysisEnable = true;
                FreqAnalysisEnable = true;
            }


            if (PeakAreaSelection)
            {
                PeakAreaSelection = false;
                GraphModel.Annotations.Clear();

                GraphModel.InvalidatePlot(true);
                OnPropertyChanged(nameof(GraphModel));


                GraphModel.MouseDown -= FreqMouseDown;
                GraphModel.MouseMove -= FreqMouseMove;

                AreaStartPoint = false;
                PeakAnalysisEnable = true;
                FreqAnalysisEnable = true;
            }
            else
            {
                AreaStartPoint = false;
                PeakAreaSelection = true;
                GraphModel.Annotations.Clear();
                GraphModel.InvalidatePlot(true);
                OnPropertyChanged(nameof(GraphModel));

                cursorLine = null;
                GraphModel.MouseDown += FreqMouseDown;
                GraphModel.MouseMove += FreqMouseMove;
                FreqAnalysisEnable = false;
                PeakAnalysisEnable = false;

            }
            return;
        }

        /// <summary>
        /// Only the left button places points. The event is marked handled for any button while the
        /// handler is subscribed.
        /// </summary>
        private void FreqMouseDown(object s, OxyMouseDownEventArgs e)
        {
            if (e.ChangedButton == OxyMouseButton.Left)
            {
                var axes = GraphModel.Axes;
                if (axes != null)
                {
                    var xAxis = axes.FirstOrDefault(ax => ax.Position == AxisPosition.Bottom);
                    var yAxis = axes.FirstOrDefault(ax => ax.Position == AxisPosition.Left);

                    if (!AreaStartPoint)
                    {
                        // The first click clears all annotations, including the preview line,
                        // before drawing a thick marker at the click position.
                        GraphModel.Annotations.Clear();
                        // Converts the pixel position to data coordinates. On the logarithmic
                        // bottom axis, p.X is a frequency in Hz.
                        var p = Axis.InverseTransform(e.Position, xAxis, yAxis);

                        if (FreqAreaSelection)
                        {
                            var line = new LineAnnotation
                            {
                                Type = LineAnnotationType.Vertical,
                                Color = OxyColors.LightSkyBlue,
                                ClipByYAxis = false,
                                X = p.X,
                                StrokeThickness = 2
                            };
                            GraphModel.Annotations.Add(line);
                        }
                        else if (PeakAreaSelection)
                        {
                            var line = new LineAnnotation
                            {
                                Type = LineAnnotationType.Vertical,
                                Color = OxyColors.LightGreen,
                                ClipByYAxis = false,
                                X = p.X,
                                StrokeThickness = 2
                            };
                            GraphModel.Annotations.Add(line);
                        }
                       
                        GraphModel.InvalidatePlot(true);
                        OnPropertyChanged(nameof(GraphModel));
                        if (FreqAreaSelection)
                        {
                            // Bounds are rounded to whole hertz, with midpoints rounded away from
                            // zero.
                            FreqMin = Math.Round(p.X, 0, MidpointRounding.AwayFromZero);
                        }
                        else if (PeakAreaSelection)
                        {
                            PeakFreqMin= Math.Round(p.X, 0, MidpointRounding.AwayFromZero);
                        }
                        AreaStartPoint = true;
                    }
                    else
                    {
                        // 終了点
                        var p = Axis.InverseTransform(e.Position, xAxis, yAxis);
                        if (FreqAreaSelection)
                        {
                            var line = new LineAnnotation
                            {
                                Type = LineAnnotationType.Vertical,
                                Color = OxyColors.LightSkyBlue,
                                ClipByYAxis = false,
                                X = p.X,
                                StrokeThickness = 2
                            };
                            GraphModel.Annotations.Add(line);
                        }
                        else if (PeakAreaSelection)
                        {
                            var line = new LineAnnotation
                            {
                                Type = LineAnnotationType.Vertical,
                                Color = OxyColors.LightGreen,
                                ClipByYAxis = false,
                                X = p.X,
                                StrokeThickness = 2
                            };
                            GraphModel.Annotations.Add(line);
                        }
                        GraphModel.InvalidatePlot(true);
                        OnPropertyChanged(nameof(GraphModel));

                        // Handlers are detached after the second click, so later clicks on the
                        // graph no longer change the bounds.
                        GraphModel.MouseDown -= FreqMouseDown;
                        GraphModel.MouseMove -= FreqMouseMove;
                        if (FreqAreaSelection)
                        {
                            FreqMax = Math.Round(p.X, 0, MidpointRounding.AwayFromZero);

                            // Clicking right to left still gives an ordered range. For example, a
                            // first click at 500 and a second at 120 first sets FreqMax to 120.
                            // Then, because 500 > 120, FreqMax becomes 500 and FreqMin becomes
                            // 120.
                            if(FreqMin > FreqMax)
                            {
                                FreqMax = FreqMin;
                                FreqMin = Math.Round(p.X, 0, MidpointRounding.AwayFromZero);
                            }
                            FreqAreaSelection = false;
                        }
                        else if (PeakAreaSelection)
                        {
                            PeakFreqMax= Math.Round(p.X, 0, MidpointRounding.AwayFromZero);
                            if (PeakFreqMin > PeakFreqMax)
                            {
                                PeakFreqMax = PeakFreqMin;
                                PeakFreqMin = Math.Round(p.X, 0, MidpointRounding.AwayFromZero);
                            }
                            PeakAreaSelection = false;
                        }
                            
                        // The selection ends here and both analysis buttons are re-enabled.
                        AreaStartPoint = false;
                        FreqAnalysisEnable = true;
                        PeakAnalysisEnable = true;
                    }
                }

            }
            e.Handled = true;
        }
        /// <summary>
        /// Live preview while selecting. Before the first click, moves overwrite the Min bound.
        /// After it, moves overwrite the Max bound. So the values shown always track the pointer,
        /// and the next click fixes them.
        /// </summary>
        private void FreqMouseMove(object s, OxyMouseEventArgs e)
        {
            var axes = GraphModel.Axes;
            if (axes != null)
            {
                var xAxis = axes.FirstOrDefault(ax => ax.Position == AxisPosition.Bottom);
                var yAxis = axes.FirstOrDefault(ax => ax.Position == AxisPosition.Left);

                var p = Axis.InverseTransform(e.Position, xAxis, yAxis);
               
     
                // Peak mode is checked first. The two setup methods turn one mode off before the
                // other is turned on, so only one branch applies.
                if (PeakAreaSelection)
                {
                    if (!AreaStartPoint)
                    {

                        PeakFreqMin = Math.Round(p.X, 0, MidpointRounding.AwayFromZero);

                        // The previous preview line is removed before a new one is added, so at
                        // most one thin cursor line exists alongside the thick markers.
                        if (cursorLine != null)
                        {
                            GraphModel.Annotations.Remove(cursorLine);
                        }
                        cursorLine = new LineAnnotation
                        {
                            Type = LineAnnotationType.Vertical,
                            Color = OxyColors.LightGreen,
                            ClipByYAxis = false,
                            X = p.X,
                            StrokeThickness = 1
                        };
                        GraphModel.Annotations.Add(cursorLine);
                        GraphModel.InvalidatePlot(true);
                    }
                    else
                    {

                        
                        PeakFreqMax = Math.Round(p.X, 0, MidpointRounding.AwayFromZero);

                        if (cursorLine != null)
                        {
                            GraphModel.Annotations.Remove(cursorLine);
                        }
                        cursorLine = new LineAnnotation
                        {
                            Type = LineAnnotationType.Vertical,
                            Color = OxyColors.LightGreen,
                            ClipByYAxis = false,
                            X = p.X,
                            StrokeThickness = 1
                        };
                        GraphModel.Annotations.Add(cursorLine);
                        GraphModel.InvalidatePlot(true);

                    }
                }
                else if (FreqAreaSelection)
                { 
                    
                    if (!AreaStartPoint)
                    {
                        
                        FreqMin = Math.Round(p.X, 0, MidpointRounding.AwayFromZero);

                        if (cursorLine != null)
                        {
                            GraphModel.Annotations.Remove(cursorLine);
                        }
                        cursorLine = new LineAnnotation
                        {
                            Type = LineAnnotationType.Vertical,
                            Color = OxyColors.LightSkyBlue,
                            ClipByYAxis = false,
                            X = p.X,
                            StrokeThickness = 1
                        };
                        GraphModel.Annotations.Add(cursorLine);
                        GraphModel.InvalidatePlot(true);
                    }
                    else
                    {
                        FreqMax = Math.Round(p.X, 0, MidpointRounding.AwayFromZero);

                        if (cursorLine != null)
                        {
                            GraphModel.Annotations.Remove(cursorLine);
                        }
                        cursorLine = new LineAnnotation
                        {
                            Type = LineAnnotationType.Vertical,
                            Color = OxyColors.LightSkyBlue,
                            ClipByYAxis = false,
                            X = p.X,
                            StrokeThickness = 1
                        };
                        GraphModel.Annotations.Add(cursorLine);
                        GraphModel.InvalidatePlot(true);
                    }
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// Copies the model's FFT results into plot points, one per entry, in the same order. It
        /// returns null when the model holds no result.
        /// </summary>
        private List<FreqPlotDatas> GetFreqAnalyzeResult()
        {

            List<FFTResultData> resultDatas = _frequencyAnalyzeModel.GetFreqResultData();

            if (resultDatas == null)
            {
                return null;
            }

            List<FreqPlotDatas> freqPlotDatas = new List<FreqPlotDatas>();

            foreach (FFTResultData resultData in resultDatas)
            {
                FreqPlotDatas freqPlotData = new FreqPlotDatas() { Freq = resultData.Freq, Gain = resultData.Gain, Phase = resultData.Phase };
                freqPlotDatas.Add(freqPlotData);
            }
            return freqPlotDatas;
        }

        /// <summary>
        /// Rebuilds the whole plot from the latest result instead of updating series in place.
        /// Phase view changes and new results both go through this method.
        /// </summary>
        private void ShowGraph()
        {
            plotUpdate = new PlotModel();
            List<FreqPlotDatas> freqPlotDatas = GetFreqAnalyzeResult();
            if (freqPlotDatas == null)
                return;

            // X軸設定
            double min_x = freqPlotDatas[0].Freq;
            double max_x = freqPlotDatas[freqPlotDatas.Count - 1].Freq;
            LogarithmicAxis xAxis = new LogarithmicAxis
            {
                Position = AxisPosition.Bottom,
                EndPosition = 1,
                AxislineColor = OxyColors.White,
                MajorGridlineColor = OxyColors.Gray,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineColor = OxyColors.Gray,
                TicklineColor = OxyColors.White,
                TextColor = OxyColors.White,
                Maximum = max_x,
                Minimum = min_x,
                Title = "周波数[Hz]",
                TitleColor = OxyColors.White,
                Key = "ChX"
            };
            plotUpdate.Axes.Add(xAxis);


            // ゲイン設定
            double minGain = double.MaxValue;
            double maxGain = double.MinValue;
            for (int i = 0; i < freqPlotDatas.Count; i++)
            {
                if (freqPlotDatas[i].Gain < minGain)
                {
                    minGain = freqPlotDatas[i].Gain;
                }
                if (freqPlotDatas[i].Gain > maxGain)
                {
                    maxGain = freqPlotDatas[i].Gain;
                }
            }
            // Pads the gain axis by 20% of the gain spread on each side. For example, gains from
            // -40 to 10 dB give a span of 10 and an axis from -50 to 20.
            double span = Math.Abs(maxGain - minGain) * 0.2;
            LinearAxis yAxisGain = new LinearAxis
            {
                Position = AxisPosition.Left,
                EndPosition = 1,
                AxislineColor = OxyColors.White,
                MajorGridlineColor = OxyColors.Gray,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineColor = OxyColors.Gray,
                TicklineColor = OxyColors.White,
                TextColor = OxyColors.Red,
                Maximum = maxGain + span,
                Minimum = minGain - span,
                Title = "ゲイン[dB]",
                TitleColor = OxyColors.Red,
                Key = "ChYGain"
            };
            plotUpdate.Axes.Add(yAxisGain);


            if (_phaseView)
            {
                // The phase axis uses a fixed -200 to 200 degree range instead of one derived from
                // the data.
                LinearAxis yAxisPhase = new LinearAxis
                {
                    Position = AxisPosition.Right,
                    EndPosition = 1,
                    AxislineColor = OxyColors.White,
                    MajorGridlineColor = OxyColors.Gray,
                    MajorGridlineStyle = LineStyle.Solid,
                    MinorGridlineColor = OxyColors.Gray,
                    TicklineColor = OxyColors.White,
                    TextColor = OxyColors.LightBlue,
                    Maximum = 200,
                    Minimum = -200,
                    Title = "位相[度]",
                    TitleColor = OxyColors.LightBlue,
                    Key = "ChYPhase"
                };
                plotUpdate.Axes.Add(yAxisPhase);

            }
            LineSeries lineSeries_Gain = new LineSeries
            {
                Color = OxyColors.Red
            };
           
            LineSeries lineSeries_Phase = new LineSeries
            {
                Color = OxyColors.LightBlue
            };
            

            // Both series are always filled, but the phase series is only added to the plot in
            // phase view.
            for (int i = 0; i < freqPlotDatas.Count; i++)
            {
                lineSeries_Gain.Points.Add(new DataPoint(freqPlotDatas[i].Freq, freqPlotDatas[i].Gain));
                lineSeries_Phase.Points.Add(new DataPoint(freqPlotDatas[i].Freq, freqPlotDatas[i].Phase));
            }
            // The keys tie each series to its axis. Without them, a second vertical axis would not
            // be matched to the right curve.
            lineSeries_Gain.YAxisKey = "ChYGain";
            lineSeries_Gain.XAxisKey = "ChX";
            plotUpdate.Series.Add(lineSeries_Gain);

            if (_phaseView)
            {

                lineSeries_Phase.YAxisKey = "ChYPhase";
                lineSeries_Phase.XAxisKey = "ChX";
                plotUpdate.Series.Add(lineSeries_Phase);
            }
            // Assigning through the property raises the change notification, so the view replaces
            // its plot.
            GraphModel = plotUpdate;
        }

        /// <summary>
        /// Called by the model when a run ends. It runs the post-run alarm check, shows the alarm
        /// window if an alarm is current, redraws from the new result, shows the final status, and
        /// re-enables peak analysis.
        /// </summary>
        private void FreqAnalyzeCallback(FreqAnalyzeStatus status)
        {
            AlermManage alermManage = AlermManage.GetInstance();
            WindowManage windowManage = WindowManage.GetInstance();
            alermManage.AfterExecErrorCheck();
            if (alermManage.CurrentAlermInfo != null)
            {
                windowManage.MainWindow_ShowAlerm();
            }
            ShowGraph();
            FreqAnalyzeMsg = GetFreqAnalyzeMsg(status);            
            FreqAnalyzeRunning = false;
            PeakAnalysisEnable = true;
        }
    }
}
