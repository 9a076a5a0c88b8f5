using MotorSupport.Comm;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Linq;
using System.Windows.Controls;
using MotorSupport.Param;
using log4net;
using System.Reflection;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.Text;

namespace MotorSupport.Waveform
{
    /// <summary>
    /// Process-wide singleton; its state is static, so every instance shares one capture buffer,
    /// trigger setting and channel table.
    /// </summary>
    internal class WaveformModel
    {
        private static readonly WaveformModel _instance = new WaveformModel();

        private WaveformModel()
        {
        }

        /// <summary>
        /// シングルトン
        /// </summary>
        /// <returns></returns>
        public static WaveformModel GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// チャンネル番号と、
        /// チャンネル表示軸識別番号を紐づける
        /// {波形、名前}
        /// </summary>
        static Waveform_TraceInfo[] _waveformTraceInfo =
            {new Waveform_TraceInfo(){Id = 0,AxisId = 0,NameId = 0},
             new Waveform_TraceInfo(){Id = 1,AxisId = 0,NameId = 1},
             new Waveform_TraceInfo(){Id = 2,AxisId = 0,NameId = 2},
             new Waveform_TraceInfo(){Id = 3,AxisId = 0,NameId = 3}};

        /// <summary>
        /// トリガ表示を初期化
        /// </summary>
        static Waveform_TrigerInfo _waveformTrigerInfo
            = new Waveform_TrigerInfo() { TrigerTarget = 0, TrigerType = 0, TrigerLevel = 10, AutoTriger = false };

        /// <summary>
        /// 波形データ間隔[ms]
        /// </summary>
        static int _samplingTime = 1;

        /// <summary>
        /// 書くコマンド
        /// </summary>
        static readonly CommManage _commManage = CommManage.GetInstance();


        /// <summary>
        /// パラメータ操作インスタンス
        /// </summary>
        static readonly ParamManage _paramManage = ParamManage.GetInstance();

        /// <summary>
        /// トレース開始しているかどうか
        /// </summary>
        static bool _startTggerd = false;

        /// <summary>
        /// 波形個数（今は４固定）
        /// </summary>
        static int _waveform_num = Constants.MaxOfWaveNum;

        //プロット＋　トリガ波形情報格納用
        static Waveform_DataPoints[] _dataPoints
            = new Waveform_DataPoints[1000];

        //プロット＋　
        static int _storeCount = 0;
        /// <summary>
        /// x given to the next sample; reset to 0 at the trigger so the trigger sample sits at x =
        /// 0.
        /// </summary>
        static int _storeXvalue = 0;

        //プロットだけ
        static bool _storeLooped = false;
        static bool _triggerFound = false;
        /// <summary>
        /// Samples still to take after the trigger; 500 after the trigger means about half the ring
        /// is before and half after.
        /// </summary>
        static int _triggerRestCount = 1000;







        // メインに渡す専用インスタンス
        static WaveformMainVM _waveformMainVM;


        #region ダイアログ情報
        //読込ダイアログ
        static readonly OpenFileDialog _openFileDialog
             = new OpenFileDialog()
             {
                 Title = "波形データの読み込み",
                 FileName = "Waveform.json",
                 Filter = @"すべてのファイル|*.*|JSON ファイル|*.json",
                 FilterIndex = 2
             };

        //書込ダイアログ
        static readonly SaveFileDialog _saveFileDialog
            = new SaveFileDialog()
            {
                Title = @"波形データの出力",
                FileName = @"Waveform.json",
                Filter = @"すべてのファイル|*.*|JSON ファイル|*.json",
                FilterIndex = 2
            };
        #endregion


        //プロットに渡す内容から波形、名前を参照する、
        public Waveform_TraceInfo[] GetWaveform_TraceInfo()
        {
            return _waveformTraceInfo;
        }

        public Waveform_TrigerInfo GetWaveform_Triger()
        {
            return _waveformTrigerInfo;
        }

        public int GetWaveform_SamplingTime()
        {
            return _samplingTime;
        }

        /// <summary>
        /// Accepts only positive whole numbers; on a non-number or a value of 0 or less the current
        /// interval is kept.
        /// </summary>
        public bool SetWaveform_SamplingTime(string valueText)
        {
            try
            {
                int value = int.Parse(valueText);
                if (value <= 0)
                    return false;
                _samplingTime = value;
                return true;
            }
            catch
            {
                return false;
            }

        }

        public bool SetWaveform_WaveformParameter(int[] axis, int[] wave, int[] color)
        {
            //波形数決定（今は４固定）
            _waveform_num = wave.Length;

            // Rejected only when both lengths differ from 4; _waveform_num has already been set
            // from wave before this check.
            if (axis.Length != Constants.MaxOfWaveNum && wave.Length != Constants.MaxOfWaveNum)
                return false;

            for (int Count = 0; Count < wave.Length; Count++)
            {

                _waveformTraceInfo[Count].AxisId = axis[Count];
                _waveformTraceInfo[Count].NameId = wave[Count];
                _waveformTraceInfo[Count].ColorId = color[Count];
            }

            _waveformMainVM.SetAxisName();

            return true;
        }

        /// <summary>
        /// Target, type and auto flag are stored even when level fails to parse, in which case the
        /// old level stays and false is returned.
        /// </summary>
        public bool SetWaveform_Triger(int wave, int type, string level, bool auto)
        {
            _waveformTrigerInfo.TrigerTarget = wave;
            _waveformTrigerInfo.TrigerType = type;
            _waveformTrigerInfo.AutoTriger = auto;

            _waveformMainVM.SetTriggerTargetName
                (GetWaveformViewName(wave));

            try
            {
                // NumberStyles.Float takes signs, decimals and exponents such as "1.5e2", but not
                // thousands separators.
                double value = double.Parse(level, System.Globalization.NumberStyles.Float);
                _waveformTrigerInfo.TrigerLevel = value;
                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Builds "axis - signal unit" for channel id. First throws if no entry has that Id; AxisId
        /// and NameId must be valid indexes into the name lists.
        /// </summary>
        public string GetWaveformViewName(int id)
        {
            Waveform_TraceInfo traceTargetInfo
                = _waveformTraceInfo.First(t => t.Id == id);

            //軸名
            string[] axisNames = _paramManage.GetAxisNames();
            string axisHead = axisNames[traceTargetInfo.AxisId];

            //波形名

            string[] _waveName = _commManage.GetWaveFormNames();
            string waveName = _waveName[traceTargetInfo.NameId];

            string unit = _commManage.GetWaveFormUnit
                (traceTargetInfo.AxisId, traceTargetInfo.NameId);

            return axisHead + " - " + waveName + " " + unit;
        }

        //波形プロット開始しているか
        public bool GetWaveform_IsStart()
        {
            return _startTggerd;
        }

        //モデルにクラスのインスタンスを渡す(一次的対応)
        public static void SetMainVM(WaveformMainVM mainVM)
        {
            _waveformMainVM = mainVM;
        }



        /// <summary>
        /// 波形トレース開始
        /// Viewから呼ばれる
        /// </summary>
        /// <returns></returns>
        public static bool WaveTraceStart
            (WaveformMainVM mainVM)
        {

            if (_startTggerd == false)
            {

                _startTggerd = true;

                _storeCount = 0;
                _storeXvalue = 0;
                _triggerFound = false;
                _storeLooped = false;
                _triggerRestCount = 1000;

                // メインに渡す専用インスタンス
                _waveformMainVM = mainVM;


                //送信内容
                CommManage_WaveformParameter[] para
                    = new CommManage_WaveformParameter[_waveform_num];

                for (int i = 0; i < _waveform_num; i++)
                {
                    para[i] = new CommManage_WaveformParameter();

                    para[i].Axis = _waveformTraceInfo[i].AxisId;
                    para[i].Target = _waveformTraceInfo[i].NameId;
                }

                //プロット配列の初期化
                for (int i = 0; i < _dataPoints.Length; i++)
                {
                    if (_dataPoints[i] != null)
                    {
                        _dataPoints[i].x = 0;
                        _dataPoints[i].y = null;
                        _dataPoints[i] = null;
                    }
                }


                // モーションシステム側で波形テストを開始する
                var ret = _commManage.CommandWaveformStart(para, _samplingTime, TraceFinishCallback, DataStrageCallback);

                if (ret != CommManage_Result.Success && ret != CommManage_Result.Cancel)
                {
                    _startTggerd = false;
                    return false;
                }

                return true;
            }

            // Reached only when a capture is already running; nothing is restarted.
            ILog logger
                = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            logger.Error("Wavetrace Already Started");

            return false;

        }


        /// <summary>
        /// Only asks the device to stop; _startTggerd is cleared later by TraceFinishCallback, not
        /// here.
        /// </summary>
        public static bool WaveTraceCancel()
        {
            if (_startTggerd == true)
            {
                // モーションシステム側で波形テストを中止する
                var ret = _commManage.CommandWaveformCancel();
                if (ret != CommManage_Result.Success && ret != CommManage_Result.Cancel)
                    return false;
                return true;
            }

            ILog logger
                = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            logger.Error("Wavetrace Not started");

            return false;
        }

        /// <summary>
        /// その最中に、コマンドが返す値を保存し、
        /// プロットの描画データとトリガ情報を取得
        /// </summary>
        static bool DataStrageCallback(double[] value, long timeStamp)
        {

            //書込
            _dataPoints[_storeCount] = new Waveform_DataPoints();

            _dataPoints[_storeCount].x = _storeXvalue;
            _dataPoints[_storeCount].y = new double[value.Length];
            _dataPoints[_storeCount].timeStamp = timeStamp;


            for (int i = 0; i < value.Length; i++)
            {
                _dataPoints[_storeCount].y[i] = value[i];
            }

            //トリガ発動判定
            //前回値と比較してトリガを満たしているか
            if (_storeCount == 0)//最初の行
            {
                //取得終了回数より多い
                if (_storeLooped == true)
                {
                    // At slot 0 the previous sample is in slot 999, which only holds data once the
                    // ring has wrapped.
                    if (CheckTriggerValue(_dataPoints[999], _dataPoints[_storeCount]))
                    {
                        if (_triggerFound == false)
                        {
                            // Only the first trigger counts; later crossings are ignored.
                            _triggerFound = true;
                            _triggerRestCount = 500;
                            _storeXvalue = 0;

                            int dataXvalue = 0;
                            int slot = _storeCount;
                            // Renumbers the 500 samples up to the trigger back from 0, e.g. with 1
                            // ms sampling: trigger 0, then -1, -2 ... -499.
                            for (int Count = 0; Count < 500; Count++)
                            {
                                _dataPoints[slot].x = dataXvalue;
                                dataXvalue -= _samplingTime;

                                slot--;
                                if (slot < 0)
                                {
                                    slot = 999;
                                }

                            }
                        }
                    }
                }
            }
            else//１行目以外
            {
                //取得終了回数より多い
                if (_storeLooped == true)
                {
                    if (CheckTriggerValue(_dataPoints[_storeCount - 1], _dataPoints[_storeCount]))
                    {
                        if (_triggerFound == false)
                        {
                            _triggerFound = true;
                            _triggerRestCount = 500;
                            _storeXvalue = 0;

                            int dataXvalue = 0;
                            int slot = _storeCount;
                            for (int Count = 0; Count < 500; Count++)
                            {
                                _dataPoints[slot].x = dataXvalue;
                                dataXvalue -= _samplingTime;

                                slot--;
                                if (slot < 0)
                                {
                                    slot = 999;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Before the first wrap, fewer than 500 earlier samples may exist, so
                    // renumbering stops at slot 0 instead of wrapping to empty slots.
                    if (CheckTriggerValue(_dataPoints[_storeCount - 1], _dataPoints[_storeCount]))
                    {
                        if (_triggerFound == false)
                        {
                            _triggerFound = true;
                            _triggerRestCount = 500;
                            _storeXvalue = 0;

                            int dataXvalue = 0;
                            int slot = _storeCount;
                            for (int Count = 0; Count < 500; Count++)
                            {
                                _dataPoints[slot].x = dataXvalue;
                                dataXvalue -= _samplingTime;

                                slot--;
                                if (slot < 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }



            //次の取値に移動
            _storeCount += 1;
            // After a trigger the next sample gets x = _samplingTime, continuing forward from 0.
            _storeXvalue += _samplingTime;

            //１０００になってれば初期化して永久ループ用フラグを立てる
            if (_storeCount >= 1000)
            {
                _storeCount = 0;
                _storeLooped = true;
            }


            //トリガが発動してしまっていたら
            if (_triggerFound == true)
            {
                //残りＮを引く
                _triggerRestCount--;
            }


            //トリガを取得対象が満たした時
            if (_triggerRestCount < 0)
            {
                //終了通知
                return true;
            }

            return false;
        }

        //トリガ発動の値を判定する
        static bool CheckTriggerValue
            (Waveform_DataPoints before, Waveform_DataPoints current)
        {

            //トリガ条件の確認

            //立上りエッジ
            if (_waveformTrigerInfo.TrigerType == 0)
            {
                // Rising needs before at or below the level and current strictly above, so a trace
                // sitting on the level does not fire.
                if (before.y[_waveformTrigerInfo.TrigerTarget] <= _waveformTrigerInfo.TrigerLevel
                    && current.y[_waveformTrigerInfo.TrigerTarget] > _waveformTrigerInfo.TrigerLevel)
                {
                    return true;
                }
            }

            //立下りエッジ
            if (_waveformTrigerInfo.TrigerType == 1)
            {
                if (before.y[_waveformTrigerInfo.TrigerTarget] >= _waveformTrigerInfo.TrigerLevel
                    && current.y[_waveformTrigerInfo.TrigerTarget] < _waveformTrigerInfo.TrigerLevel)
                {
                    return true;
                }
            }

            //両エッジ
            if (_waveformTrigerInfo.TrigerType == 2)
            {
                //立上り
                if (before.y[_waveformTrigerInfo.TrigerTarget] <= _waveformTrigerInfo.TrigerLevel
                    && current.y[_waveformTrigerInfo.TrigerTarget] > _waveformTrigerInfo.TrigerLevel)
                {
                    return true;
                }

                //立下り
                if (before.y[_waveformTrigerInfo.TrigerTarget] >= _waveformTrigerInfo.TrigerLevel
                 && current.y[_waveformTrigerInfo.TrigerTarget] < _waveformTrigerInfo.TrigerLevel)
                {
                    return true;
                }
            }

            //シングル
            if (_waveformTrigerInfo.TrigerType == 3)
            {
                // Level types ignore the previous sample and fire on the first sample that meets
                // the level.
                if (current.y[_waveformTrigerInfo.TrigerTarget] >= _waveformTrigerInfo.TrigerLevel)
                {
                    return true;
                }
            }

            //負側シングル
            if (_waveformTrigerInfo.TrigerType == 4)
            {
                if (current.y[_waveformTrigerInfo.TrigerTarget] <= _waveformTrigerInfo.TrigerLevel)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// 終了時に配列からトレース結果を書き出し
        /// </summary>
        /// <param name="obj"></param>
        static void TraceFinishCallback(CommManage_Result obj)
        {

            if (obj == CommManage_Result.Success)
            {
                _waveformMainVM.SetWaveform(_dataPoints, _storeCount, _samplingTime);
            }
            else
            {
                _waveformMainVM.UpdateTraceButtom(0);
            }

            _startTggerd = false;

        }

        /// <summary>
        /// comm連携スレッド終了
        /// </summary>
        public static void ActionDestoryComm()
        {
            // モーションシステム側での実行を中止する
            _commManage.CommandWaveformCancel();

            _startTggerd = false;
        }

        /// <summary>
        /// 波形ファイル読み込み
        /// </summary>
        public static void ActionWaveformRead(bool waveInclude)
        {
            if (waveInclude == true)
            {
                //ダイアログ設定
                _openFileDialog.Title = "波形データの読み込み";
                _openFileDialog.FileName = "Waveform.json";
                _openFileDialog.Filter =
               @"すべてのファイル|*.*|JSON ファイル|*.json";
                _openFileDialog.FilterIndex = 2;
            }
            else
            {
                //ダイアログ設定
                _openFileDialog.Title = "設定データの読み込み";
                _openFileDialog.FileName = "WaveformSetup.json";
                _openFileDialog.Filter =
               @"すべてのファイル|*.*|JSON ファイル|*.json";
                _openFileDialog.FilterIndex = 2;
            }


            //ダイアログを表示して波形ファイルを読み込む
            if (_openFileDialog.ShowDialog() != true) return;

            WaveformStored dataContractClass = new WaveformStored();

            // Opening the file is outside the try blocks, so an error opening it is not caught
            // here.
            using (FileStream fs = new FileStream(_openFileDialog.FileName, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    DataContractJsonSerializer ser
                    = new DataContractJsonSerializer(typeof(WaveformStored));

                    try
                    {
                        dataContractClass = (WaveformStored)ser.ReadObject(fs);

                        //設定移し替え
                        UpdateReadInfo(dataContractClass);

                        //波形情報の更新
                        UpdateWaveformInfo(dataContractClass.waveform_DataPoints);
                    }
                    catch (Exception e2)
                    {
                        ILog logger
                           = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                        logger.Error(e2.Message);
                        logger.Error(e2.StackTrace);
                    }
                }
                catch (Exception e)
                {
                    ILog logger
                   = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    logger.Error(e.Message);
                    logger.Error(e.StackTrace);
                }
                finally
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// 読み込み内容モデルに移し替え
        /// </summary>
        /// <param name="obj"></param>
        public static void UpdateReadInfo(WaveformStored obj)
        {
            _samplingTime = obj.SamplingTime;

            for (int i = 0; i < obj.waveform_TraceInfos.Length; i++)
            {
                _waveformTraceInfo[i].Id = obj.waveform_TraceInfos[i].Id;
                _waveformTraceInfo[i].AxisId = obj.waveform_TraceInfos[i].AxisId;
                _waveformTraceInfo[i].NameId = obj.waveform_TraceInfos[i].NameId;
            }

            _waveformTrigerInfo.AutoTriger = obj.waveform_TrigerInfo.AutoTriger;
            _waveformTrigerInfo.TrigerLevel = obj.waveform_TrigerInfo.TrigerLevel;
            _waveformTrigerInfo.TrigerTarget = obj.waveform_TrigerInfo.TrigerTarget;
            _waveformTrigerInfo.TrigerType = obj.waveform_TrigerInfo.TrigerType;
        }

        /// <summary>
        /// 波形ファイル出力
        /// </summary>
        public static void ActionWaveformWrite(bool waveInclude)
        {
            if (waveInclude == true)
            {
                //ダイアログ設定
                _saveFileDialog.Title = @"波形データの保存";
                _saveFileDialog.FileName = @"Waveform.json";
                _saveFileDialog.Filter =
                @"すべてのファイル|*.*|JSON ファイル|*.json";
                _saveFileDialog.FilterIndex = 2;
            }
            else
            {
                //ダイアログ設定
                _saveFileDialog.Title = "設定データの保存";
                _saveFileDialog.FileName = "WaveformSetup.json";
                _saveFileDialog.Filter =
               @"すべてのファイル|*.*|JSON ファイル|*.json";
                _saveFileDialog.FilterIndex = 2;
            }


            //ダイアログを表示して出力を求める
            if (_saveFileDialog.ShowDialog() != true) return;


            WaveformStored dataContractClass = new WaveformStored();

            dataContractClass.SamplingTime = _samplingTime;
            // Saves the live arrays, not copies; serialisation happens before anything else can
            // change them.
            dataContractClass.waveform_TraceInfos = _waveformTraceInfo;
            dataContractClass.waveform_TrigerInfo = _waveformTrigerInfo;

            if (waveInclude == true)
            {
                dataContractClass.waveform_DataPoints = _dataPoints;
            }
            else
            {
                dataContractClass.waveform_DataPoints = null;
            }


            using (FileStream fs = new FileStream
                   (_saveFileDialog.FileName, FileMode.Create))
            {
                try
                {

                    using (XmlDictionaryWriter writer =
                        JsonReaderWriterFactory.CreateJsonWriter(fs, Encoding.UTF8, true, true, "  "))
                    {
                        DataContractJsonSerializer ser
                            = new DataContractJsonSerializer(typeof(WaveformStored));



                        try
                        {

                            ser.WriteObject(writer, dataContractClass);
                        }
                        catch (Exception e2)
                        {
                            ILog logger
                                = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                            logger.Error(e2.Message);
                            logger.Error(e2.StackTrace);
                        }
                    }
                }
                catch (Exception e)
                {
                    ILog logger
                        = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    logger.Error(e.Message);
                    logger.Error(e.StackTrace);
                }
                finally
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// 読み込んだ波形データを画面に反映する
        /// </summary>
        public static void UpdateWaveformInfo(Waveform_DataPoints[] datas)
        {
            if (datas == null)
            {

            }
            else
            {
                double startTime = Double.MaxValue;
                int startPoint = 0;

                // 最小の x を持つ要素を開始点とする
                for (int Count = 0; Count < 1000; Count++)
                {
                    if (datas[Count] != null)
                    {
                        if (startTime > datas[Count].x)
                        {
                            startTime = datas[Count].x;
                            startPoint = Count;
                        }
                    }
                }

                // Uses the sampling time just read from the same file by UpdateReadInfo.
                _waveformMainVM.SetWaveform(datas, startPoint, _samplingTime);
            }


        }
    }

    public class Waveform_TraceInfo
    {
        /// <summary>
        /// 番号
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 格納座標番号
        /// </summary>
        public int AxisId { get; set; }

        //波形
        public int NameId { get; set; }

        //波形色
        public int ColorId { get; set; }
    }

    public class Waveform_TrigerInfo
    {
        /// <summary>
        /// 表示対象波形
        /// </summary>
        public int TrigerTarget { get; set; }

        //類

        public int TrigerType { get; set; }

        /// <summary>
        /// 値
        /// </summary>
        public double TrigerLevel { get; set; }

        //オートトリガ

        public bool AutoTriger { get; set; }

    }

    /// <summary>
    /// One sample: x is time in ms relative to the trigger once a trigger was found, y holds one
    /// value per channel.
    /// </summary>
    public class Waveform_DataPoints
    {
        public long timeStamp { get; set; }
        public double x { get; set; }

        public double[] y { get; set; }

    }

    /// <summary>
    /// Only members marked DataMember are saved; the nested types are saved with all public
    /// properties.
    /// </summary>
    [DataContract]
    public class WaveformStored
    {
        [DataMember]
        public int SamplingTime { get; set; }

        [DataMember]
        public Waveform_TraceInfo[] waveform_TraceInfos { get; set; }

        [DataMember]
        public Waveform_TrigerInfo waveform_TrigerInfo { get; set; }

        [DataMember]
        public Waveform_DataPoints[] waveform_DataPoints { get; set; }



    }
}
