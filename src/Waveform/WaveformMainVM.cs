using MotorSupport.ViewModel;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using OxyPlot.Annotations;

namespace MotorSupport.Waveform
{
    /// <summary>
    /// View model for the waveform screen: owns the plot, one bottom time axis and four left value
    /// axes, and redraws traces the model hands back through SetWaveform.
    /// </summary>
    internal class WaveformMainVM : ViewModelBase
    {
        // モデルインスタンス
        private readonly WaveformModel _waveformModel = WaveformModel.GetInstance();

        /// <summary>
        /// トレースボタンの名称
        /// </summary>
        public string TraceLabelText { get; set; }

        /// <summary>
        /// Name of the trigger channel shown on screen; refreshed through SetTriggerTargetName when
        /// the trigger settings change.
        /// </summary>
        public string TriggerTargetText { get; set; }
        /// <summary>
        /// グラフに表示する情報
        /// </summary>
        private PlotModel _mainGraphModel;
        /// <summary>
        /// Created once in the constructor and never replaced, so a binding to it stays valid;
        /// contents change only through Series, Axes and Annotations.
        /// </summary>
        public PlotModel MainGraphModel
        {
            get { return _mainGraphModel; }
        }


        // スタートボタン
        private string _startImage;

        /// <summary>
        /// 軸情報
        /// </summary>
        private LinearAxis _xaxis;
        /// <summary>
        /// Text such as "[200/div]", rebuilt from the time axis major step whenever that axis is
        /// panned or zoomed.
        /// </summary>
        public string XaxisDivScale { get; private set; }

        /// <summary>
        /// 波形ごとの軸情報
        /// </summary>
        private ObservableCollection<WaveformInfo> _waveformInfos;

        /// <summary>
        /// 軸表示文字列
        /// </summary>
        private ObservableCollection<string> _waveDivText;
        /// <summary>
        /// Always four entries, index 0-3 matching channel Ch0-Ch3; entries are overwritten in
        /// place, so the collection itself is never reassigned by this class.
        /// </summary>
        public ObservableCollection<string> YAxisDivScale
        {
            get { return _waveDivText; }
            set { SetProperty(ref _waveDivText, value); }
        }

        // スタートボタン画像
        public string StartImage
        {
            get { return _startImage; }
            set { SetProperty(ref _startImage, value); }
        }

        /// <summary>
        ///画面上キャンバスのリセット
        /// </summary> 
        public ICommand ZoomFit { get; private set; }

        /// <summary>
        /// キャンバスにトレースしたデータをすべて破棄し、最新の結果を反映する
        /// </summary>
        public ICommand StartTrace { get; private set; }

        /// <summary>
        /// Opens a file dialog and loads settings plus samples through the model.
        /// </summary>
        public ICommand WaveformRead { get; private set; }

        /// <summary>
        /// Opens a file dialog and saves settings plus the current sample buffer through the model.
        /// </summary>
        public ICommand WaveformWrite { get; private set; }


        //この色が４個飛んでくる。順目
        List<OxyColor> waveColors = new List<OxyColor>();


        /// <summary>
        /// Order matters: colours must exist before the Y axes read them, and the model must hold
        /// this instance before any model call reports back to it.
        /// </summary>
        public WaveformMainVM()
        {
            // Start in the stopped state so the button offers "start" before any capture exists.
            UpdateTraceButtom(0);

            // モデルにクラスの参照を登録する。
            WaveformModel.SetMainVM(this);

            // 表示情報を初期化
            _mainGraphModel = new PlotModel
            {
                PlotAreaBorderColor = OxyPlot.OxyColors.Gray,
                TextColor = OxyPlot.OxyColors.White
            };
            // One division label per channel, filled with "0" until an axis first reports a
            // transform.
            _waveDivText = new ObservableCollection<string>();

            //表示谷内容の初期化
            for (int i = 0; i < Constants.MaxOfWaveNum; i++)
            {
                _waveDivText.Add("0");
            }

            //各波形の色設定の初期化
            InitColorIndex();

            ///X軸設定初期化
            InitXaxisLineScale();

            //Y軸設定初期化
            InitYaxisLineScale();

            // Needs the model's trace table and the channel name lists to be ready; an
            // out-of-range id throws here.
            TriggerTargetText = _waveformModel.GetWaveformViewName(_waveformModel.GetWaveform_Triger().TrigerTarget);

            // Each command only forwards to a method on this class, so the logic can also be
            // called directly.
            ZoomFit = CreateCommand(v => { ResetAllAxes(); });
            StartTrace = CreateCommand(v => { StartTraceCmd(); });
            WaveformRead = CreateCommand(v => { ActionWaveformRead(); });
            WaveformWrite = CreateCommand(v => { ActionWaveformWrite(); });
        }

        /// <summary>
        /// 色をリストに登録
        /// リストインデックスは0～３まで
        /// </summary>
        public void InitColorIndex()
        {
            OxyColor color = OxyPlot.OxyColors.Red;
            waveColors.Add(color);
            color = OxyPlot.OxyColors.Yellow;
            waveColors.Add(color);
            color = OxyPlot.OxyColors.LightBlue;
            waveColors.Add(color);
            color = OxyPlot.OxyColors.LightGreen;
            waveColors.Add(color);
        }


        //横軸設定初期化
        public void InitXaxisLineScale()
        {
            //横設定
            _xaxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                EndPosition = 1,
                AxislineColor = OxyPlot.OxyColors.White,
                MajorGridlineColor = OxyPlot.OxyColors.Gray,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineColor = OxyPlot.OxyColors.Gray,
                TicklineColor = OxyPlot.OxyColors.White,
                TextColor = OxyPlot.OxyColors.White,

                Maximum = 1000,
                Minimum = -1000,
                Title = "Time [ms]",
                Key = "ChX"
            };

            // Keeps the "/div" label in step with zoom and pan on the time axis.
            _xaxis.TransformChanged += XaxisTransformChanged;

            // Key "ChX" is not referenced by any series, so series fall back to the default
            // horizontal axis.
            _mainGraphModel.Axes.Add(_xaxis);

        }



        // 縦軸設定初期化
        public void InitYaxisLineScale()
        {


            // Replaced on every call, so calling this again would leave the old axes in the plot
            // and add four more.
            _waveformInfos = new ObservableCollection<WaveformInfo>();

            for (int Count = 0; Count < Constants.MaxOfWaveNum; Count++)
            {

                _waveformInfos.Add(new WaveformInfo());

                // PositionTier Count + 1 stacks the four value axes side by side on the left
                // instead of on top of each other; Key "ChN" is what each series' YAxisKey binds
                // to.
                _waveformInfos[Count].Axis = new LinearAxis
                {
                    Position = AxisPosition.Left,
                    EndPosition = 1,
                    // 基本色白
                    AxislineColor = OxyPlot.OxyColors.White,
                    MajorGridlineColor = OxyPlot.OxyColors.Gray,
                    MajorGridlineStyle = LineStyle.Solid,
                    MinorGridlineColor = OxyPlot.OxyColors.Gray,
                    TicklineColor = waveColors[Count],
                    TextColor = waveColors[Count],
                    Maximum = 1,
                    Minimum = -1,
                    Title = _waveformModel.GetWaveformViewName(Count),
                    TitleColor = waveColors[Count],
                    Key = "Ch" + Count,
                    PositionTier = Count + 1
                };

                // Any of the four axes can raise this; the handler finds which one by comparing
                // the sender.
                _waveformInfos[Count].Axis.TransformChanged
                    += YaxisTransformChanged;
                _mainGraphModel.Axes.Add(_waveformInfos[Count].Axis);
                // Copied so that channel n is drawn in the same colour as its axis labels.
                _waveformInfos[Count].Color = waveColors[Count];

            }

        }



        //横軸表示文字替え
        private void XaxisTransformChanged(object sender, System.EventArgs e)
        {
            // Only the time axis is subscribed, but the check keeps a stray sender from updating
            // the label.
            if (sender.Equals(_xaxis))
            {
                double majorStep = _xaxis.ActualMajorStep;
                XaxisDivScale = "[" + majorStep + "/div]";

                // プロパティ変更通知
                OnPropertyChanged("XaxisDivScale");
            }
        }


        //縦軸値替え
        private void YaxisTransformChanged(object sender, System.EventArgs e)
        {
            // Writes only the matching entry, so the other three labels keep their last values.
            for (int Count = 0; Count <= 3; Count++)
            {
                if (sender.Equals(_waveformInfos[Count].Axis))
                {
                    double majorStep = _waveformInfos[Count].Axis.ActualMajorStep;
                    _waveDivText[Count] = majorStep.ToString();
                }
            }

        }


        /// <summary>
        /// 横軸縦軸をプロットエリアに合わせる
        /// </summary>
        public void ResetAllAxes()
        {
            // Drops user zoom and pan and returns to each axis's Minimum and Maximum, which
            // SetWaveform sets from the data.
            _mainGraphModel.ResetAllAxes();
            _mainGraphModel.InvalidatePlot(true);

        }

        /// <summary>
        /// トレース開始・停止
        /// </summary>
        public void StartTraceCmd()
        {

            // 取得データ（丸ごと)消去
            _mainGraphModel.Series.Clear();
            // Clears the old traces before starting or stopping, so a stopped capture leaves the
            // plot empty.
            _mainGraphModel.InvalidatePlot(true);

            if (!_waveformModel.GetWaveform_IsStart())
            {
                // On failure the button stays at "start" because the model has already cleared its
                // running flag.
                bool ret = WaveformModel.WaveTraceStart(this);
                if (ret)
                {
                    UpdateTraceButtom(1);
                }
                else
                {
                    UpdateTraceButtom(0);
                }
            }
            else
            {
                // Cancel result is ignored; the button returns to "start" either way.
                WaveformModel.WaveTraceCancel();
                UpdateTraceButtom(0);
            }
        }

        /// <summary>
        /// トレース処理のキャンセル
        /// </summary>
        public void CancelTraceCmd()
        {
            WaveformModel.WaveTraceCancel();
            UpdateTraceButtom(0);
        }

        /// <summary>
        /// 0 shows the start caption and image, 1 the stop ones; any other value changes nothing.
        /// </summary>
        public void UpdateTraceButtom(int num)
        {
            if (num == 0)
            {
                TraceLabelText = "トレース開始";
                OnPropertyChanged("TraceLabelText");
                _startImage = "/Resource/Waveform/Start.png";
                OnPropertyChanged("StartImage");
            }
            else if (num == 1)
            {
                TraceLabelText = "トレース停止";
                OnPropertyChanged("TraceLabelText");
                _startImage = "/Resource/MotorSelect/Quit.png";
                OnPropertyChanged("StartImage");
            }
        }

        /// <summary>
        /// Draws a capture. datas is read as a ring of 1000 slots starting at index counts and
        /// wrapping at 1000, so the oldest sample is drawn first; counts must be 0-999.
        /// </summary>
        public void SetWaveform(Waveform_DataPoints[] datas, int counts, double samplingTime)
        {


            // Deliberately start inverted: maxvalue ends as the smallest x and minvalue as the
            // largest x, and they are assigned to the axis the other way round below.
            double maxvalue = double.MaxValue;
            double minvalue = double.MinValue;



            for (int Count = 0; Count < Constants.MaxOfWaveNum; Count++)
            {
                double inMax = double.MinValue;
                double inMin = double.MaxValue;

                // Each channel rereads the ring from the same starting slot.
                int jumpCount = counts;
                // A fresh series per channel; the previous one was removed when Series was cleared
                // before capture or load.
                _waveformInfos[Count].Data = new LineSeries();

                // Always walks exactly 1000 slots, so the buffer size here and in the model must
                // stay equal.
                for (int Count2 = 0; Count2 < 1000; Count2++)
                {
                    // Wraps the index, e.g. counts 700 reads slots 700-999 and then 0-699.
                    if (jumpCount == 1000)
                    {
                        jumpCount = 0;
                    }

                    //まずないはず
                    if (datas[jumpCount] == null)
                    {
                        // Empty slots, left when fewer than 1000 samples were stored, are skipped
                        // without adding a point.
                        jumpCount++;
                        continue;
                    }

                    //プロット上の一番端
                    minvalue =
                        System.Math.Max(minvalue, datas[jumpCount].x);
                    maxvalue =
                        System.Math.Min(maxvalue, datas[jumpCount].x);

                    //Y軸を特定して最大最小を取得
                    inMax =
                        System.Math.Max(inMax, datas[jumpCount].y[Count]);
                    inMin =
                        System.Math.Min(inMin, datas[jumpCount].y[Count]);

                    //フィールド上に座標を登録
                    _waveformInfos[Count].Data.
                        Points.Add(new DataPoint(datas[jumpCount].x, datas[jumpCount].y[Count]));

                    jumpCount++;
                }

                // The series colour matches its axis colour by channel index.
                _waveformInfos[Count].Data.Color
                        = waveColors[Count];

                //Y軸番号を紐づけ
                _waveformInfos[Count].Data.YAxisKey =
                    "Ch" + Count;

                //取得した最大最小からＹ軸の設定値を決める

                //振幅20％の押さえ余白を持たせる
                double Amp = System.Math.Abs(inMax - inMin) * 0.2;
                // Pads the range by 20 percent of the peak-to-peak value, e.g. min -5 and max 5
                // gives -7 to 7. A flat trace gives zero padding and equal bounds; if every slot
                // was empty both bounds stay at their inverted start values.
                _waveformInfos[Count].Axis.Maximum = inMax + Amp;
                _waveformInfos[Count].Axis.Minimum = inMin - Amp;
                _waveformInfos[Count].Axis.Title = _waveformModel.GetWaveformViewName(Count);

                _mainGraphModel.Series.Add(_waveformInfos[Count].Data);
            }

            //配列の中身は時間を変えたデータが格納されているはず
            if (System.Math.Abs(System.Math.Abs(minvalue) - System.Math.Abs(maxvalue))
                >= (samplingTime * 1.1))
            {
                maxvalue = -minvalue;
            }
            // Smallest x becomes the axis minimum and largest x the maximum, because the two
            // variables were swapped when gathered.
            _xaxis.Minimum = maxvalue;
            _xaxis.Maximum = minvalue;



            //状態をトレース開始に戻す
            UpdateTraceButtom(0);

            // Marks x = 0, the trigger sample, which the model renumbers as time 0; this adds one
            // more arrow on every call.
            var traceTargetAnatation = new ArrowAnnotation
            {
                StrokeThickness = 1,
                Color = OxyPlot.OxyColors.LightPink,
                StartPoint = new DataPoint(0, 0),
                EndPoint = new DataPoint(0, 3)
            };
            _mainGraphModel.Annotations.Add(traceTargetAnatation);



            // true makes OxyPlot re-read the series data, not just redraw.
            _mainGraphModel.InvalidatePlot(true);
        }

        public void SetTriggerTargetName(string name)
        {
            TriggerTargetText = name;
            OnPropertyChanged("TriggerTargetText");
        }

        /// <summary>
        /// Called by the model after the channel mapping changes so the axis titles follow the new
        /// names.
        /// </summary>
        public void SetAxisName()
        {
            for (int Count = 0; Count < Constants.MaxOfWaveNum; Count++)
            {
                _waveformInfos[Count].Axis.Title = _waveformModel.GetWaveformViewName(Count);
            }

            _mainGraphModel.InvalidatePlot(true);
        }

        /// <summary>
        /// 波形データの読み込み
        /// </summary>
        public void ActionWaveformRead()
        {
            // モデルにクラスの参照を登録する。
            WaveformModel.SetMainVM(this);

            // 画面上の波形消去
            _mainGraphModel.Series.Clear();
            // Clears before the dialog, so cancelling the dialog still leaves the plot empty.
            _mainGraphModel.InvalidatePlot(true);


            // 波形データを含めて取得
            WaveformModel.ActionWaveformRead(true);

        }

        /// <summary>
        /// 波形データの出力
        /// </summary>
        public void ActionWaveformWrite()
        {
            // モデルにクラスの参照を登録する。
            WaveformModel.SetMainVM(this);

            ///波形データを含めて出力
            WaveformModel.ActionWaveformWrite(true);
        }
    }

    /// <summary>
    /// Per-channel plotting state: its value axis, current series and colour.
    /// </summary>
    public class WaveformInfo
    {

        //軸情報
        public LinearAxis Axis { get; set; }

        //データ値格納
        public LineSeries Data { get; set; }

        //キー値
        public string Key { get; set; }

        //最大最小値
        public double Min { get; set; }
        /// <summary>
        /// Min and Max are not set in this class; axis limits are written straight to Axis.
        /// </summary>
        public double Max { get; set; }

        public OxyColor Color { get; set; }

    }
}
