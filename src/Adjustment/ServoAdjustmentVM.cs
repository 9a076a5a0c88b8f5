/*
 * Backs the servo-adjustment screen. It loads the selected axis's parameters and turns a
 * responsiveness level or detail settings into control frequencies. It draws a speed profile of a
 * forward move, a pause, a return and a pause, and drives the config-write, servo, simple test-run
 * and save buttons through the CommManage, ParamManage and AlarmManage singletons. GetProfiles is
 * the shared calculation: ShowProfile plots it, while GetUniformOperationTime and GetOneWayTime
 * read time spans from it. Most tuning setters reset ConfigWriteMsg to the idle text, so a
 * completed write shows only until the next edit. TestRunning is set when a test loop starts and
 * cleared by TestRunCallback or by a cancel from either the servo or the test-run button.
 */
using MotorSupport.Common;
using MotorSupport.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using log4net;
using static MotorSupport.Adjustment.ServoAdjustmentVM;
using OxyPlot;
using OxyPlot.Axes;
using MotorSupport.CalcMotor;
using OxyPlot.Series;
using MotorSupport.Param;
using MotorSupport.Comm;
using MotorSupport.Display;
using System.Reflection;
using System.Windows;

namespace MotorSupport.Adjustment
{
    public class ServoAdjustmentVM : ViewModelBase
    {
        // -------------------------------------------------------------------------------
        // 定数
        // -------------------------------------------------------------------------------
        private enum TestrunStatus
        {
            /// <summary>
            /// TestrunStatus feeds both GetConfigWriteMsg and GetTestrunMsg; GetConfigWriteMsg
            /// gives the same text for Start as for Finish.
            /// </summary>
            Init,
            Start,
            Finish
        }

        // -------------------------------------------------------------------------------
        // メンバ変数
        // -------------------------------------------------------------------------------
        private int _axisSelected = -1;
        private string _machineryName;
        private int _positionControlSelected;

        /// <summary>
        /// Mirrors PositionControlSelected: false for index 0, true for any other index.
        /// CommWriteServoConfig sends it to address 0 as 1 or 0.
        /// </summary>
        private bool _positionControlIPD = false;
        /// <summary>
        /// SetFrequency presets these three frequencies from the responsiveness level, and the view
        /// can also edit them directly; CommWriteServoConfig sends the current values.
        /// </summary>
        private double _positionControlFrequency;
        private double _speedControlFrequency;
        private double _observerFrequency;
        /// <summary>
        /// Starts at -1 so that the constructor's assignment of index 1 counts as a change and runs
        /// SetFrequency. Because of the setter's equality guard, a start value of 1 would leave all
        /// three frequencies at 0.
        /// </summary>
        private int _responseSpeedSelected = -1;
        private bool _detailConfig = false;
        private bool _speedControlEnable = true;
        private double _motorPositionWidth;
        private double _operationPositionWidth;
        /// <summary>
        /// The unit strings keep this placeholder until AxisSelected copies in the machinery's
        /// units.
        /// </summary>
        private string _operationPositionWidth_Unit = "[-]";
        /// <summary>
        /// Defaults used by the profile calculation and the test run; the units shown for distance
        /// and speed come from the selected machinery.
        /// </summary>
        private double _operationDistance = 30.0;
        private string _operationDistance_Unit = "[-]";
        private double _operationMaxSpeed = 100.0;
        private string _operationMaxSpeed_Unit = "[-]";
        private double _operationAccelerationTime = 30.0;
        private double _operationTime;
        /// <summary>
        /// Pause inserted after the forward move and again after the return, on the same time scale
        /// as the profile x values (the graph labels that axis in ms).
        /// </summary>
        private double _speedZeroTime = 100.0;
        /// <summary>
        /// Stays 0 until the constructor sets +1, so any profile computed before then uses a zero
        /// work distance.
        /// </summary>
        private int _operationDirectionSelected;

        private PlotModel _graphModel;
        private string _configWriteMsg;

        /// <summary>
        /// Loaded from ParamManage for the current axis and reloaded whenever the axis changes.
        /// </summary>
        private MotorParam _servoOnParam;
        private string _servoMsg;
        private bool _testRuning = false;
        private string _testRunMsg;
        private string _saveMsg;

        /// <summary>
        /// Both managers come from GetInstance rather than being created here, so this view model
        /// shares them with any other code that calls GetInstance.
        /// </summary>
        private readonly CommManage _commManage = CommManage.GetInstance();
        private readonly ParamManage _paramManage = ParamManage.GetInstance();

        // -------------------------------------------------------------------------------
        // 公開プロパティ
        // -------------------------------------------------------------------------------
        public ICommand Buttom_Profile { get; private set; }

        public ICommand Buttom_ConfigWrite { get; private set; }

        public ICommand Buttom_Servo { get; private set; }

        public ICommand Buttom_TestRun { get; private set; }

        public ICommand Buttom_Save { get; private set; }

        /// <summary>
        /// Filled once in the constructor from ParamManage; the constructor selects its first item,
        /// so the list must not be empty.
        /// </summary>
        public ObservableCollection<ParamManage_AxisItem> AxisSource { get; private set; }

        public int AxisSelected
        {
            get => _axisSelected;
            set
            {
                if (_axisSelected == value) return;

                _axisSelected = value;
                OnPropertyChanged(nameof(AxisSelected));

                // Switching axis reloads everything that depends on it: the servo-on parameters
                // and servo text, the machinery name and units, the derived positioning width and
                // the constant-speed time. It also clears the write status.
                ServoOnParam = _paramManage.GetServoOnParam(AxisSelected);
                ServoMsg = _commManage.GetServoMsg(AxisSelected);

                MachineryParam machinery = _paramManage.GetMachineryInfo(AxisSelected);

                // モータ選定のパラメータ
                MachineryName = machinery.Description;
                OperationDistance_Unit = machinery.DistanceUnit;        // 稼働距離の単位変更
                OperationMaxSpeed_Unit = machinery.SpeedUnit;           // 最大速度の単位変更
                OperationPositionWidth_Unit = machinery.DistanceUnit_Div1000;  // 位置決め幅単位変更
                // Converts the width through entry 2210 of this axis's MotorInfo. For example, a
                // width of 10 with Data 5 gives 2. A Data of 0 gives an infinite or NaN double
                // rather than an exception.
                OperationPositionWidth = MotorPositionWidth / _paramManage.MotorInfo[AxisSelected][2210].Data;

                // Recomputed here because the constant-speed span depends on the axis's machinery
                // type and its entry 2210.
                OperationTime = GetUniformOperationTime();
                ConfigWriteMsg = GetConfigWriteMsg(TestrunStatus.Init);
            }
        }

        public string MachineryName
        {
            get => _machineryName;
            private set => SetProperty(ref _machineryName, value);
        }

        public ObservableCollection<ComboBoxBase> PositionControlSource { get; private set; }

        public int PositionControlSelected
        {
            get => _positionControlSelected;
            set
            {
                if (_positionControlSelected == value) return;

                _positionControlSelected = value;
                OnPropertyChanged(nameof(PositionControlSelected));

                // Index 0 selects PID and keeps the speed-control frequency editable; any other
                // index selects I-PD and disables that frequency through SpeedControlEnable.
                if (value == 0)
                {
                    _positionControlIPD = false;
                    SpeedControlEnable = true;
                }
                else
                {
                    _positionControlIPD = true;
                    SpeedControlEnable = false;
                }

                ConfigWriteMsg = GetConfigWriteMsg(TestrunStatus.Init);
            }
        }

        // -------------------------------------------------------------------------------
        public ObservableCollection<ComboBoxBase> ResponseSpeedSource { get; private set; }

        public int ResponseSpeedSelected
        {
            get => _responseSpeedSelected;
            set
            {
                if (_responseSpeedSelected == value) return;

                _responseSpeedSelected = value;
                OnPropertyChanged(nameof(ResponseSpeedSelected));

                ConfigWriteMsg = GetConfigWriteMsg(TestrunStatus.Init);
                // SetFrequency runs on every responsiveness change, even while DetailConfig is on,
                // so picking a level overwrites hand-edited frequencies.
                SetFrequency(ResponseSpeedSelected);
            }
        }

        // -------------------------------------------------------------------------------
        public bool DetailConfig
        {
            get => _detailConfig;
            set
            {
                if (_detailConfig == value) return;

                _detailConfig = value;
                OnPropertyChanged(nameof(DetailConfig));

                // The status is cleared both ways; switching detail on leaves the current
                // frequencies as they are.
                ConfigWriteMsg = GetConfigWriteMsg(TestrunStatus.Init);

                // 詳細設定が無効になったら応答性に応じた周波数に戻す
                if (!DetailConfig)
                {
                    SetFrequency(ResponseSpeedSelected);
                }
            }
        }

        // -------------------------------------------------------------------------------
        public double PositionControlFrequency
        {
            get => _positionControlFrequency;
            set
            {
                // The comparison is an exact double comparison, so only an identical value skips
                // the notification and the status reset.
                if (_positionControlFrequency == value) return;

                _positionControlFrequency = value;
                OnPropertyChanged(nameof(PositionControlFrequency));

                ConfigWriteMsg = GetConfigWriteMsg(TestrunStatus.Init);
            }
        }

        /// <summary>
        /// Only the PositionControlSelected setter changes this value, so the view cannot set it.
        /// </summary>
        public bool SpeedControlEnable
        {
            get => _speedControlEnable;
            private set => SetProperty(ref _speedControlEnable, value);
        }


        public double SpeedControlFrequency
        {
            get => _speedControlFrequency;
            set
            {
                if (_speedControlFrequency == value) return;

                _speedControlFrequency = value;
                OnPropertyChanged(nameof(SpeedControlFrequency));

                ConfigWriteMsg = GetConfigWriteMsg(TestrunStatus.Init);
            }
        }

        public double ObserverFrequency
        {
            get => _observerFrequency;
            set
            {
                if (_observerFrequency == value) return;

                _observerFrequency = value;
                OnPropertyChanged(nameof(ObserverFrequency));

                ConfigWriteMsg = GetConfigWriteMsg(TestrunStatus.Init);
            }
        }

        // -------------------------------------------------------------------------------
        public double MotorPositionWidth
        {
            get => _motorPositionWidth;
            set
            {
                if (_motorPositionWidth == value) return;

                _motorPositionWidth = value;
                OnPropertyChanged(nameof(MotorPositionWidth));

                // Keeps OperationPositionWidth in step with the new width. Only MotorPositionWidth
                // itself is sent to the device, at address 2009.
                OperationPositionWidth = MotorPositionWidth / _paramManage.MotorInfo[AxisSelected][2210].Data;

                ConfigWriteMsg = GetConfigWriteMsg(TestrunStatus.Init);
            }
        }

        public double OperationPositionWidth
        {
            get => _operationPositionWidth;
            private set => SetProperty(ref _operationPositionWidth, value);
        }

        public string OperationPositionWidth_Unit
        {
            get => _operationPositionWidth_Unit;
            private set => SetProperty(ref _operationPositionWidth_Unit, value);
        }

        // -------------------------------------------------------------------------------
        public double OperationDistance
        {
            get => _operationDistance;
            set
            {
                if (_operationDistance == value) return;

                _operationDistance = value;
                OnPropertyChanged(nameof(OperationDistance));
                // Distance, maximum speed and acceleration time all feed GetProfiles, so each
                // change recomputes the constant-speed time. The graph is redrawn only when
                // ShowProfile runs.
                OperationTime = GetUniformOperationTime();
            }
        }

        public string OperationDistance_Unit
        {
            get => _operationDistance_Unit;
            private set => SetProperty(ref _operationDistance_Unit, value);
        }

        // -------------------------------------------------------------------------------
        public double OperationMaxSpeed
        {
            get => _operationMaxSpeed;
            set
            {
                if (_operationMaxSpeed == value) return;

                _operationMaxSpeed = value;
                OnPropertyChanged(nameof(OperationMaxSpeed));
                OperationTime = GetUniformOperationTime();
            }
        }

        public string OperationMaxSpeed_Unit
        {
            get => _operationMaxSpeed_Unit;
            private set => SetProperty(ref _operationMaxSpeed_Unit, value);
        }

        // -------------------------------------------------------------------------------
        public double OperationAccelerationTime
        {
            get => _operationAccelerationTime;
            set
            {
                if (_operationAccelerationTime == value) return;

                _operationAccelerationTime = value;
                OnPropertyChanged(nameof(OperationAccelerationTime));
                OperationTime = GetUniformOperationTime();
            }
        }

        /// <summary>
        /// Holds the span returned by GetUniformOperationTime; it is set only from inside this
        /// class.
        /// </summary>
        public double OperationTime
        {
            get => _operationTime;
            private set => SetProperty(ref _operationTime, value);
        }

        // -------------------------------------------------------------------------------
        public double SpeedZeroTime
        {
            get => _speedZeroTime;
            // Does not recompute OperationTime, because the pause shifts only the appended return
            // points and not points 1 and 2, which the constant-speed span uses.
            set => SetProperty(ref _speedZeroTime, value);
        }

        // -------------------------------------------------------------------------------
        public ObservableCollection<ComboBoxBase> OperationDirectionSource { get; private set; }

        public int OperationDirectionSelected
        {
            get => _operationDirectionSelected;
            // The value is +1 or -1. GetProfiles multiplies the distance by it, and TestRun treats
            // any value of 0 or more as the forward direction.
            set => SetProperty(ref _operationDirectionSelected, value);
        }

        // -------------------------------------------------------------------------------
        public PlotModel GraphModel
        {
            get => _graphModel;
            private set => SetProperty(ref _graphModel, value);
        }

        // -------------------------------------------------------------------------------
        public string ConfigWriteMsg
        {
            get => _configWriteMsg;
            private set => SetProperty(ref _configWriteMsg, value);
        }

        // -------------------------------------------------------------------------------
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

        /// <summary>
        /// Backed by _testRuning. It is true from a successful loop start until TestRunCallback
        /// runs or a cancel comes from Buttom_Servo or Buttom_TestRun.
        /// </summary>
        public bool TestRunning
        {
            get => _testRuning;
            private set => SetProperty(ref _testRuning, value);
        }

        public string TestRunMsg
        {
            get => _testRunMsg;
            private set => SetProperty(ref _testRunMsg, value);
        }

        public string SaveMsg
        {
            get => _saveMsg;
            private set => SetProperty(ref _saveMsg, value);
        }

        // -------------------------------------------------------------------------------
        public ServoAdjustmentVM()
        {
            // ----------------------------------------------
            // ボタンコマンドの設定
            // ----------------------------------------------
            Buttom_Profile = CreateCommand(v =>
            {
                ShowProfile();
            });

            Buttom_ConfigWrite = CreateCommand(v =>
            {
                ConfigWrite();
            });

            Buttom_Servo = CreateCommand(v =>
            {
                SetServo();
            });

            Buttom_TestRun = CreateCommand(v =>
            {
                TestRun();
            });

            Buttom_Save = CreateCommand(v =>
            {
                ActionSave();
            });

            // ----------------------------------------------
            // 変数初期化処理
            // ----------------------------------------------
            AxisSource = _paramManage.GetAxisItems();
            // _axisSelected starts at -1, so this assignment counts as a change and runs the full
            // axis load. MotorPositionWidth and OperationDirectionSelected are still 0 at this
            // point, so the values derived from them are recomputed below.
            AxisSelected = AxisSource[0].Id;     // 初期値設定

            PositionControlSource = new ObservableCollection<ComboBoxBase>
            {
                new ComboBoxBase() {Id = 0, Description = "PID制御"},
                new ComboBoxBase() {Id = 1, Description = "I-PD制御"},
            };
            // Id 0 equals the field's default, so the setter returns early. _positionControlIPD
            // and SpeedControlEnable keep their initial false and true, which already match PID.
            PositionControlSelected = PositionControlSource[0].Id;

            ResponseSpeedSource = new ObservableCollection<ComboBoxBase>
            {
                new ComboBoxBase() {Id = 0, Description = "高"},
                new ComboBoxBase() {Id = 1, Description = "中"},
                new ComboBoxBase() {Id = 2, Description = "低"},
            };
            // Index 1 (medium) applies 20, 40 and 100 through SetFrequency.
            ResponseSpeedSelected = ResponseSpeedSource[1].Id;

            // Runs the MotorPositionWidth setter, which recomputes OperationPositionWidth now that
            // an axis is selected.
            MotorPositionWidth = 10.0; // [pulse]

            OperationDirectionSource = new ObservableCollection<ComboBoxBase>
            {
                new ComboBoxBase() {Id = +1, Description = "正方向"},
                new ComboBoxBase() {Id = -1, Description = "逆方向"},
            };
            OperationDirectionSelected = OperationDirectionSource[0].Id;

            // Recomputed because the earlier computation inside AxisSelected ran with a zero work
            // distance; the profile is then drawn once.
            OperationTime = GetUniformOperationTime();
            ShowProfile();

            // ConfigWriteMsg, ServoOnParam and ServoMsg repeat what the AxisSelected setter
            // already set; TestRunMsg and SaveMsg are initialised only here.
            ConfigWriteMsg = GetConfigWriteMsg(TestrunStatus.Init);
            ServoOnParam = _paramManage.GetServoOnParam(AxisSelected);
            ServoMsg = _commManage.GetServoMsg(AxisSelected);
            TestRunMsg = GetTestrunMsg(TestrunStatus.Init);
            SaveMsg = _commManage.ActionSave_MsgInit();

            return;
        }

        // -------------------------------------------------------------------------------
        // 速度プロファイルを計算する
        // -------------------------------------------------------------------------------
        private List<CalcMotorPlotData> GetProfiles(MachineryType type)
        {
            List<CalcMotorPlotData> forward_side, reserve_side;
            // Signed distance: a distance of 30 with direction -1 gives -30 for the forward move
            // and +30 for the return.
            double work_distance = OperationDistance * OperationDirectionSelected;
            double speed_zero_x;

            // ----------------------------------------------
            // 機械の種類により正送り分、逆送り分のデータを計算する
            // ----------------------------------------------
            switch (type)
            {
                // Both cases pass entry 2210 of the axis's MotorInfo, the maximum speed, the
                // acceleration time and the signed distance; the return call uses the negated
                // distance.
                case MachineryType.RotaryReducer:
                    forward_side = CalcMotorProfile.CalcRotaryReducer(
                        _paramManage.MotorInfo[AxisSelected][2210].Data,
                        OperationMaxSpeed, OperationAccelerationTime , work_distance);
                    reserve_side = CalcMotorProfile.CalcRotaryReducer(
                        _paramManage.MotorInfo[AxisSelected][2210].Data,
                        OperationMaxSpeed, OperationAccelerationTime, -work_distance);
                    break;


                case MachineryType.BallScrew:
                    forward_side = CalcMotorProfile.CalcBallScew(
                        _paramManage.MotorInfo[AxisSelected][2210].Data,
                        OperationMaxSpeed, OperationAccelerationTime , work_distance);
                    reserve_side = CalcMotorProfile.CalcBallScew(
                        _paramManage.MotorInfo[AxisSelected][2210].Data,
                        OperationMaxSpeed, OperationAccelerationTime, -work_distance);
                    break;

                default:
                    ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    log.Error("case文の異常");
                    // An unhandled machinery type is logged, and the method returns null instead
                    // of a list.
                    return null;
            }

            // ----------------------------------------------
            // 逆送り分のデータを後ろに追加する
            // ----------------------------------------------
            speed_zero_x = forward_side[3].x + SpeedZeroTime;

            // The return starts SpeedZeroTime after forward point 3, which the code reads as the
            // end of the forward move. With point 3 at 360 and a pause of 100, every return point
            // is shifted by 460. This layout expects each calculator to return four points: 0–3
            // forward, then 4–7 for the return once appended.
            foreach (CalcMotorPlotData profile in reserve_side)
            {
                // Shifts each return point in place and then appends it to the forward list.
                profile.x += speed_zero_x;
                forward_side.Add(profile);          // ここでは正送り分のリストに逆送り分のデータを追加している
            }

            // A final zero-speed point placed SpeedZeroTime after point 7 closes the trailing
            // pause, giving nine points when each side has four.
            forward_side.Add(new CalcMotorPlotData()
            {
                x = forward_side[7].x + SpeedZeroTime,
                speed = 0.0
            });

            return forward_side;        // 正送り分と逆送り分を結合したデータ
        }

        // -------------------------------------------------------------------------------
        // 速度プロファイルをグラフに表示
        // -------------------------------------------------------------------------------
        private void ShowProfile()
        {
            // Builds a new PlotModel and assigns it to GraphModel at the end, rather than editing
            // the model already bound.
            PlotModel tmpGraph = new PlotModel();

            // 計算結果データを取得する
            MachineryParam machinery = _paramManage.GetMachineryInfo(AxisSelected);
            // Uses the current distance, speed, acceleration, pause and direction values. Only the
            // constructor and Buttom_Profile call ShowProfile, so edits appear on the graph only
            // after the profile button is pressed.
            List<CalcMotorPlotData> profiles = GetProfiles(machinery.Type);

            // ----------------------------------------------
            // X軸設定
            // ----------------------------------------------
            // X軸の最大と最小の値を取得するためデータリスト内の最初と最後を取得
            double profile_firstPoint = profiles[0].x;
            double profile_lastPoint = profiles[profiles.Count - 1].x;

            // Pads the time axis by 10% of the span on each side; points from 0 to 1200 give a
            // range of -120 to 1320.
            double delta_x = Math.Abs(profile_lastPoint - profile_firstPoint) * 0.1;

            LinearAxis x = new LinearAxis()
            {
                Position = AxisPosition.Bottom,
                EndPosition = 1.0,
                AxislineColor = OxyColors.White,
                MajorGridlineColor = OxyColor.FromRgb(128, 128, 128),
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineColor = OxyColor.FromRgb(128, 128, 128),
                TicklineColor = OxyColors.White,
                TextColor = OxyColors.White,
                Maximum = profile_lastPoint + delta_x,
                Minimum = profile_firstPoint - delta_x,
                Title = "Time" + "[ms]",                        // X軸名称
                TitleColor = OxyColors.White,
                Key = "ChX"
            };
            tmpGraph.Axes.Add(x);

            // ----------------------------------------------
            // Y軸最大、最小値を求める
            // ----------------------------------------------
            double speed_min_value = double.MaxValue; // doubleの最大値を入れておく
            double speed_max_value = double.MinValue; // doubleの最小値を入れておく

            // Scans every point for the speed extremes. Seeding the minimum with MaxValue and the
            // maximum with MinValue lets the first point replace both.
            for (int i = 0; i < profiles.Count; i++)
            {
                if (profiles[i].speed < speed_min_value)
                {
                    speed_min_value = profiles[i].speed;
                }
                if (profiles[i].speed > speed_max_value)
                {
                    speed_max_value = profiles[i].speed;
                }
            }

            // Pads the speed axis by 20% of the speed range on each side; speeds from -100 to 100
            // give -140 to 140. If all speeds are equal, the padding is 0 and the axis minimum
            // equals its maximum.
            double delta_y = Math.Abs(speed_max_value - speed_min_value) * 0.2;

            // ----------------------------------------------
            // Y軸1設定
            // ----------------------------------------------
            LinearAxis y = new LinearAxis()
            {
                Position = AxisPosition.Left,
                EndPosition = 1.0,
                AxislineColor = OxyColors.White,
                MajorGridlineColor = OxyColor.FromRgb(128, 128, 128),
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineColor = OxyColor.FromRgb(128, 128, 128),
                TicklineColor = OxyColors.White,
                TextColor = OxyColors.White,
                Maximum = speed_max_value + delta_y,
                Minimum = speed_min_value - delta_y,
                Title = $"{"速度"}{machinery.SpeedUnit}",                        // Y軸名称
                TitleColor = OxyColors.White,
                Key = "ChY"
            };
            tmpGraph.Axes.Add(y);

            // ----------------------------------------------
            // 表示するデータを設定する
            // ----------------------------------------------
            LineSeries CurveRedData = new LineSeries()
            {
                Color = OxyColors.Red
            };

            // Plots the points in list order as one red line, so the forward, pause, return and
            // pause segments join into a single curve.
            for (int i = 0; i < profiles.Count; i++)
            {
                CurveRedData.Points.Add(new DataPoint(profiles[i].x, profiles[i].speed));
            }

            // These keys tie the series to the ChX and ChY axes added above.
            CurveRedData.YAxisKey = "ChY";
            CurveRedData.XAxisKey = "ChX";

            tmpGraph.Series.Add(CurveRedData);

            GraphModel = tmpGraph;
        }

        // -------------------------------------------------------------------------------
        // 等速区間の時間を計算し、返す
        // -------------------------------------------------------------------------------
        private double GetUniformOperationTime()
        {
            // ----------------------------------------------
            // プロファイルのデータリストを取得する
            // ---------------------------------------------- 
            List<CalcMotorPlotData> profiles = GetProfiles(_paramManage.GetMachineryInfo(AxisSelected).Type);

            // Points 1 and 2 are read as the start and end of the constant-speed part of the
            // forward move; points at 30 and 330 give 300.
            return profiles[2].x - profiles[1].x;
        }

        // -------------------------------------------------------------------------------
        // 片道分の時間を計算し、返す
        // -------------------------------------------------------------------------------
        private double GetOneWayTime()
        {
            // ----------------------------------------------
            // プロファイルのデータリストを取得する
            // ----------------------------------------------
            List<CalcMotorPlotData> profiles = GetProfiles(_paramManage.GetMachineryInfo(AxisSelected).Type);

            // Measures from the first point to the start of the return, so the pause is included.
            // A forward move ending at 360, a pause of 100 and a return starting at 0 give 460.
            return profiles[4].x - profiles[0].x;
        }

        // -------------------------------------------------------------------------------
        // 詳細設定の初期値を設定する
        // -------------------------------------------------------------------------------
        private void SetFrequency(int ResponseSpeed)
        {
            // Index 0 is high and 1 is medium; anything else, including the initial -1, falls to
            // the low presets. At each level the speed frequency is twice the position frequency
            // and the observer frequency is five times it.
            if (ResponseSpeed == 0)
            {
                // 応答性「高」の時
                PositionControlFrequency = 30.0;
                SpeedControlFrequency = 60.0;
                ObserverFrequency = 150.0;
            }
            else if (ResponseSpeed == 1)
            {
                // 応答性「中」の時
                PositionControlFrequency = 20.0;
                SpeedControlFrequency = 40.0;
                ObserverFrequency = 100.0;
            }
            else
            {
                // 応答性「低」の時
                PositionControlFrequency = 10.0;
                SpeedControlFrequency = 20.0;
                ObserverFrequency = 50.0;
            }
        }

        // -------------------------------------------------------------------------------
        // サーボ調整 設定書き込みボタン
        // -------------------------------------------------------------------------------
        private string GetConfigWriteMsg(TestrunStatus status)
        {
            // Only Init gives the idle text; Start and Finish both give the write-complete text.
            if (status == TestrunStatus.Init)
            {
                return "ステータス :  -";
            }
            else
            {
                return "ステータス :  書き込み完了";
            }
        }

        private void ConfigWrite()
        {
            // ----------------------------------------------
            // パラメータを書き込む前チェック
            // ----------------------------------------------
            bool flg = AlarmManage.GetInstance().Check_CommBefore(AxisSelected);
            // If the pre-communication check fails, nothing is written and the status goes back to
            // idle.
            if (!flg)
            {
                ConfigWriteMsg = GetConfigWriteMsg(TestrunStatus.Init);
                return;
            }

            // ----------------------------------------------
            // 書き込みコマンド呼び出し
            // ----------------------------------------------
            CommManage_Result result = CommWriteServoConfig();
            // A failed write resets the status and hands the axis to AlarmManage's
            // communication-error handling.
            if (result != CommManage_Result.Success)
            {
                ConfigWriteMsg = GetConfigWriteMsg(TestrunStatus.Init);
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                return;
            }
            ConfigWriteMsg = GetConfigWriteMsg(TestrunStatus.Finish);
        }

        // -------------------------------------------------------------------------------
        // サーボ調整 サーボ指令ボタン
        // -------------------------------------------------------------------------------
        private void SetServo()
        {
            // Clears any save result shown before acting.
            SaveMsg = _commManage.ActionSave_MsgInit();

            CommManage_Result result;
            // While a test run is active, this button first cancels it, clears TestRunning and
            // blocks the calling thread for 300 ms. It then toggles the servo without the
            // pre-action check.
            if (TestRunning)
            {
                ///試運転中ならキャンセルする（サーボ切は可能）
                _commManage.CommandActionCancel();
                TestRunning = false;
                System.Threading.Thread.Sleep(300);
            }
            else
            {
                ///試運転中でなければ動作前チェック
                bool flg = AlarmManage.GetInstance().Check_ActionBefore(AxisSelected,
                            AlarmManage_CheckBasic.Servo, AlarmManage_CheckMode.Non, AlarmManage_CheckServo.Non);
                // When no test is running, the servo is toggled only if the Servo pre-action check
                // passes.
                if (!flg)
                {
                    return;
                }
            }
            // In this method ServoMsg is refreshed only after ToggleServo succeeds; on failure the
            // previous text stays.
            result = _commManage.ToggleServo(AxisSelected);
            if (result != CommManage_Result.Success)
            {
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                return;
            }
            ServoMsg = _commManage.GetServoMsg(AxisSelected);

        }

        private void ActionSave()
        {
            // Shows whatever text CommManage.ActionSave returns for the axis.
            SaveMsg = _commManage.ActionSave(AxisSelected);
            return;
        }

        // -------------------------------------------------------------------------------
        // サーボ調整　試運転ボタン
        // -------------------------------------------------------------------------------
        private void TestRun()
        {
            ///試運転中ならキャンセルして抜ける
            if (TestRunning)
            {
                // The same button stops a running test and returns without starting a new one.
                _commManage.CommandActionCancel();
                TestRunning = false;
                return;
            }

            ///フラグチェック
            bool flg = AlarmManage.GetInstance().Check_ActionBefore(AxisSelected, 
                                AlarmManage_CheckBasic.Ready, AlarmManage_CheckMode.Position, AlarmManage_CheckServo.ServoOn);
            // The run needs Ready, Position mode and servo on; if the check fails, nothing is
            // sent.
            if (!flg)
            {
                TestRunMsg = GetTestrunMsg(TestrunStatus.Init);
                TestRunning = false;
                return;
            }

            // ParamManage converts the maximum speed to internal units before the PTP config is
            // written together with the acceleration time.
            double move_velosity_inside = _paramManage.ChangeMachinerySpeed_ToInside(OperationMaxSpeed, AxisSelected);
            CommManage_Result result = _commManage.WritePtpConfig(AxisSelected, move_velosity_inside, OperationAccelerationTime);
            if (result != CommManage_Result.Success)
            {
                TestRunMsg = GetTestrunMsg(TestrunStatus.Init);
                TestRunning = false;
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                return;
            }

            // The running state is set before the loop call, and a failed start below reverts it.
            // If it were set after the call returned, a callback made during the call would be
            // undone.
            TestRunMsg = GetTestrunMsg(TestrunStatus.Start);
            TestRunning = true;

            // A direction of +1 gives true and -1 gives false; the distance is passed unsigned,
            // with the direction as a separate value.
            bool move_direction = OperationDirectionSelected >= 0;
            // The one-way time, pause included, is truncated by the int cast; for example, 460.7
            // becomes 460.
            double oneWayTime = GetOneWayTime();
            result = _commManage.CommandActionPtpLoop(AxisSelected, OperationDistance, move_direction, (int)oneWayTime, TestRunCallback);
            if (result != CommManage_Result.Success)
            {
                TestRunMsg = GetTestrunMsg(TestrunStatus.Init);
                TestRunning = false;
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                return;
            }
        }

        private void TestRunCallback(CommManage_Result result)
        {
            // Marks the run finished whatever result is passed in, then runs AlarmManage's
            // post-action check.
            TestRunMsg = GetTestrunMsg(TestrunStatus.Finish);
            TestRunning = false;
            AlarmManage.GetInstance().Check_ActionAfter();
            return;
        }

        private string GetTestrunMsg(TestrunStatus status)
        {
            // Init gives the idle text, Start gives the running text, and any other status gives
            // the complete text.
            if (status == TestrunStatus.Init)
            {
                return "ステータス :  -";
            }
            if (status == TestrunStatus.Start)
            {
                return "ステータス :  簡易試運転 実行中";
            }
            return "ステータス :  簡易試運転 完了";
        }

        // -------------------------------------------------------------------------------
        // サーボ調整用パラメータ書き込みコマンドのパラメータを作ります。
        // -------------------------------------------------------------------------------
        private CommManage_Result CommWriteServoConfig()
        {
            // ----------------------------------------------
            // 引数を作る
            // ----------------------------------------------
            CommManage_RwParameter[] param = {
                new CommManage_RwParameter() { Axis = AxisSelected, Address = 0, Data = _positionControlIPD == true ? 1 : 0 },      // 位置制御方式
                new CommManage_RwParameter() { Axis = AxisSelected, Address = 2003, Data = PositionControlFrequency * 10.0},       // 位置制御周波数
                new CommManage_RwParameter() { Axis = AxisSelected, Address = 2004, Data = SpeedControlFrequency},               // 速度制御周波数
                new CommManage_RwParameter() { Axis = AxisSelected, Address = 2006, Data = ObserverFrequency},                      // オブザーバ周波数
                new CommManage_RwParameter() { Axis = AxisSelected, Address = 2009, Data = MotorPositionWidth},                        // 位置決め幅
            };
            // Sends five values in one CommandWrite call: the control method (1 for I-PD, 0 for
            // PID) to address 0, the position frequency scaled by 10 (20 becomes 200), the speed
            // and observer frequencies unchanged, and MotorPositionWidth in pulses.
            return _commManage.CommandWrite(param, null, true);
        }
    }
}
