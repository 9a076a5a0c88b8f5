/*
 * Runs an automatic correction-signal (CSIG) adjustment on one axis and saves the tuned values to
 * CSV. The command asks for a save path, copies the UI settings into private run fields, checks
 * the link, the axis error state and that the servo is off, and then calls CsigAdjust_Sequence for
 * the first pass. Each pass starts a non-blocking auto-adjustment whose completion callback reads
 * a parameter block, resets the driver and calls CsigAdjust_Sequence again. The run therefore
 * advances one pass per callback until all short passes and then all full passes are done, and
 * ends by writing the collected blocks to the chosen file. AdjustMsg reports progress or the
 * failure that stopped the chain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.IO;
using System.Windows;

using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.Param;
using MotorSupport.ViewModel;

namespace MotorSupport.ResolverTest
{
    /// <summary>
    /// CsigAdjust.xaml の相互作用ロジック
    /// </summary>
    public partial class CsigAdjust : Window
    {
        public CsigAdjust()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// View model holding the user's axis choice, pass counts and skip amount; the Buttom_Adjust
    /// command starts a run.
    /// </summary>
    internal class CsigAdjustVM : ViewModelBase
    {
        public ObservableCollection<ParamManage_AxisItem> AxisSource { get; private set; }
        /// <summary>
        /// Stays -1 only until the constructor selects the first axis item.
        /// </summary>
        private int _axisSelected = -1;
        public int AxisSelected
        {
            get => _axisSelected;
            set
            {
                if (_axisSelected == value) return;
                _axisSelected = value;
                OnPropertyChanged(nameof(AxisSelected));
            }
        }
        /// <summary>
        /// Number of short passes, each started with adjustment mode 3; defaults to 25.
        /// </summary>
        private int _shortAdjustNum = 25;
        public int ShortAdjustNum
        {
            get => _shortAdjustNum;
            set => SetProperty(ref _shortAdjustNum, value);
        }
        /// <summary>
        /// Pulse count to move the axis before each short pass after the first; 0 turns the move
        /// off.
        /// </summary>
        private int _shortAdjustSkip = 0;
        public int ShortAdjustSkip
        {
            get => _shortAdjustSkip;
            set => SetProperty(ref _shortAdjustSkip, value);
        }
        /// <summary>
        /// Number of full passes, each started with adjustment mode 4, run after all short passes;
        /// defaults to 5.
        /// </summary>
        private int _fullAdjustNum = 5;
        public int FullAdjustNum
        {
            get => _fullAdjustNum;
            set => SetProperty(ref _fullAdjustNum, value);
        }
        public System.Windows.Input.ICommand Buttom_Adjust { get; private set; }
        private string _adjustMsg;
        public string AdjustMsg
        {
            get => _adjustMsg;
            private set => SetProperty(ref _adjustMsg, value);
        }
        private readonly CommManage _commManage = CommManage.GetInstance();
        private readonly ParamManage _paramManage = ParamManage.GetInstance();

        /// <summary>
        /// Block id passed to ReadExtra after every successful pass.
        /// </summary>
        private static readonly int AdjustParam_Id = 4;
        /// <summary>
        /// Before any short pass after the first, a read position above this value makes the loop
        /// reset the driver and read again; it uses the same units as ReadLocation.
        /// </summary>
        private static readonly double ThresholdAngle = 3.6;
        /// <summary>
        /// Static, so the last chosen path is reused on later runs; its FileName is read again when
        /// the sequence finishes to write the CSV. FilterIndex is one-based, so 2 preselects the
        /// CSV entry.
        /// </summary>
        private static readonly System.Windows.Forms.SaveFileDialog _saveDialog = new()
        {
            Title = "保存ファイル",
            FileName = "adjust_param.csv",
            Filter = $"すべてのファイル|*.*|CSV ファイル|*.csv",
            FilterIndex = 2
        };

        /// <summary>
        /// Run snapshot copied from the bound properties in CsigAdjust_Prep, so edits made during a
        /// run do not change the pass counts or the axis in use.
        /// </summary>
        private int _axis;
        private int _shortAdjust_Num;
        /// <summary>
        /// Pass counters, incremented just before a pass starts; progress and the choice of the
        /// next pass read them.
        /// </summary>
        private int _shortAdjust_I = 0;
        private int _shortAdjust_Skip = 0;
        private int _fullAdjust_Num;
        private int _fullAdjust_I = 0;

        /// <summary>
        /// Set by the positioning callback; CsigAdjust_ShortAdjust_Ptp polls it to wait for the
        /// move to end.
        /// </summary>
        private bool _shortAdjust_PtpEnd = false;
        /// <summary>
        /// One parameter array per pass, in completion order: short passes first, then full passes.
        /// OutputFile relies on this order to name the rows.
        /// </summary>
        private readonly List<CommManage_RwParameter[]> _adjustParam = [];

        /**
         * 列挙
         */
        private enum CsigAdjustStatus
        {
            Init,
            Run,
            Finish,
            Cancel,
            ErrorServoOn,
        }

        /**
         * コンストラクタ
         */
        public CsigAdjustVM() : base()
        {
            AxisSource = _paramManage.GetAxisItems();
            AxisSelected = AxisSource[0].Id;
            Buttom_Adjust = CreateCommand(obj => { CsigAdjust_Prep(); });
            CsigAdjust_MsgInit();
        }

        /**
         * CSIG補正準備(メイン処理開始)
         */
        private void CsigAdjust_Prep()
        {
            // Any result other than OK leaves the previous run state untouched and only shows the
            // cancel status.
            System.Windows.Forms.DialogResult res = _saveDialog.ShowDialog();
            if (res != System.Windows.Forms.DialogResult.OK) //未選択の場合はキャンセル
            {
                AdjustMsg = CsigAdjust_GetStatusMsg(CsigAdjustStatus.Cancel, CommManage_Result.Cancel);
                return;
            }
            CsigAdjust_MsgInit();
            // Resets all counters and discards earlier results, so every run starts from pass zero
            // with an empty list.
            _axis = AxisSelected;
            _shortAdjust_Num = ShortAdjustNum;
            _shortAdjust_I = 0;
            _shortAdjust_Skip = ShortAdjustSkip;
            _fullAdjust_Num = FullAdjustNum;
            _fullAdjust_I = 0;
            _adjustParam.Clear();

            //通信チェック
            if(CsigAdjust_CheckAlerm())
            {
                return;
            }
            // The adjustment is refused while the servo is on; this reads AxisSelected, which
            // equals _axis just copied.
            bool isServoOn = _commManage.GetServoStatus(AxisSelected);
            if (isServoOn) {
                AdjustMsg = CsigAdjust_GetStatusMsg(CsigAdjustStatus.ErrorServoOn, CommManage_Result.Cancel);
                return;
            }

            // Starts only the first pass; every later step is driven from
            // CsigAdjust_AdjstCallback.
            CsigAdjust_Sequence();
        }

        /**
         * CSIG補正シーケンス
         */
        private void CsigAdjust_Sequence()
        {
            // The message is built before the counter moves. Example: 2 short and 1 full pass show
            // 0%, 33% and 66% on the three calls, and the fourth call writes the file.
            if (_shortAdjust_I < _shortAdjust_Num)
            {
                AdjustMsg = CsigAdjust_GetStatusMsg(CsigAdjustStatus.Run, CommManage_Result.Success);
                _shortAdjust_I++;
                CsigAdjust_ShortAdjust();
            }
            else if (_fullAdjust_I < _fullAdjust_Num)
            {
                AdjustMsg = CsigAdjust_GetStatusMsg(CsigAdjustStatus.Run, CommManage_Result.Success);
                _fullAdjust_I++;
                CsigAdjust_FullAdjust();
            }
            else
            {
                // Reached once both counters hit their limits, including straight away when both
                // counts are 0.
                bool isFinish = OutputFile(_saveDialog.FileName);
                if (isFinish)
                {
                    AdjustMsg = CsigAdjust_GetStatusMsg(CsigAdjustStatus.Finish, CommManage_Result.Success);
                }
                else
                {
                    AdjustMsg = "ステータス :  失敗";
                }
            }
        }

        /**
         * CSIG補正(pn_603_dの略調整を実行する。
         * スキップ動作は省略する)
         */
        private void CsigAdjust_ShortAdjust()
        {
            CommManage_Result result;
            //スキップ動作
            if (_shortAdjust_Skip != 0 && _shortAdjust_I > 1)
            {
                result = CsigAdjust_ShortAdjust_Ptp(_axis, _shortAdjust_Skip);
                if (result != CommManage_Result.Success)
                {
                    // A failed move ends the run, because no further pass is started.
                    AdjustMsg = CsigAdjust_GetStatusMsg(CsigAdjustStatus.Finish, CommManage_Result.ErrorCommunication);
                    return;
                }
            }

            bool check = true;
            // On the first pass this exits after one read; on later passes it keeps resetting the
            // driver and rereading until the position is at or below ThresholdAngle. A failed read
            // ends the run.
            while (check)
            {
                result = _commManage.ReadLocation(_axis, out double location);
                if (result != CommManage_Result.Success)
                {
                    AdjustMsg = CsigAdjust_GetStatusMsg(CsigAdjustStatus.Finish, result);
                    return;
                }
                if (location > ThresholdAngle && _shortAdjust_I > 1)
                {
                    _commManage.DriverReset(_axis);
                }
                else
                {
                    check = false;
                }
            }

            // With isWait false this returns as soon as the command is issued; the chain continues
            // only through the callback.
            result = _commManage.CommandActionAutoAdjustment(_axis, 3, CsigAdjust_AdjstCallback, isWait: false);
            if (result != CommManage_Result.Success)
            {
                AdjustMsg = CsigAdjust_GetStatusMsg(CsigAdjustStatus.Finish, result);
            }
        }

        /**
         * CSIG補正(pn_603_eの詳調整を実行する)
         */
        private void CsigAdjust_FullAdjust()
        {
            // Same flow as the short pass but with mode 4; an immediate failure ends the chain
            // because no callback continues it.
            CommManage_Result result = _commManage.CommandActionAutoAdjustment(_axis, 4, CsigAdjust_AdjstCallback, isWait: false);
            if (result != CommManage_Result.Success)
            {
                AdjustMsg = CsigAdjust_GetStatusMsg(CsigAdjustStatus.Finish, result);
            }
        }

        /**
         * CSIG補正コールバック
         * 
         * 機能：補正パラメータ(重要パラメータのみ)を読み込む
         */
        private void CsigAdjust_AdjstCallback(CommManage_Result result)
        {
            // A failed tuning sets the message and ends the run.
            if (result != CommManage_Result.Success)
            {
                AdjustMsg = CsigAdjust_GetStatusMsg(CsigAdjustStatus.Finish, result);
                return;
            }

            // Reads the parameter block of the run's axis; CsigAdjust_ReadCallback receives the
            // data and appends it.
            CommAreaRw comm = new(_axis);
            result = comm.ReadExtra(AdjustParam_Id, CsigAdjust_ReadCallback);
            if (result != CommManage_Result.Success)
            {
                AdjustMsg = CsigAdjust_GetStatusMsg(CsigAdjustStatus.Finish, result);
            }
            else
            {
                // The driver is reset and the next step started only when ReadExtra reports
                // success; otherwise the run stops with that result.
                _commManage.DriverReset(_axis);
                CsigAdjust_Sequence();
            }
        }

        /// <summary>
        /// On failure it only sets the message and appends nothing, so the CSV has fewer rows than
        /// passes.
        /// </summary>
        private void CsigAdjust_ReadCallback(CommManage_Result result, CommManage_RwParameter[] readData)
        {
            if (result != CommManage_Result.Success)
            {
                AdjustMsg = CsigAdjust_GetStatusMsg(CsigAdjustStatus.Finish, result);
                return;
            }
            _adjustParam.Add(readData);
        }

        /**
         * CSIG補正のスキップ動作(コマンド位置を移動させる)
         */
        private CommManage_Result CsigAdjust_ShortAdjust_Ptp(int axis, int shortAdjust_Skip)
        {
            //サーボON
            CommManage_Result result = _commManage.WriteServo(_axis, true);
            if (result != CommManage_Result.Success)
            {
                return result;
            }
            result = _commManage.ReadLocation(_axis, out double startLoc);
            if (result != CommManage_Result.Success)
            {
                return result;
            }

            //移動先計算
            double endLoc = startLoc + ((360d / _paramManage.MotorInfo[_axis][(int)ParamManage.InfoAddress.PulseNum].Data) * shortAdjust_Skip);
            result = _commManage.WritePtpConfig(_axis, 100, 30);
            if (result != CommManage_Result.Success)
            {
                return result;
            }

            //位置決め
            _shortAdjust_PtpEnd = false;
            result = _commManage.CommandActionPtp(_axis, endLoc, CsigAdjust_ShortAdjust_PtpCallback);
            if (result != CommManage_Result.Success)
            {
                return result;
            }
            // Blocks the calling thread, checking the flag every 10 ms until the callback sets it.
            while (!_shortAdjust_PtpEnd) { System.Threading.Thread.Sleep(10); }

            //サーボOFF
            result = _commManage.WriteServo(_axis, false);
            if (result != CommManage_Result.Success)
            {
                return result;
            }

            return CommManage_Result.Success;
        }

        /**
         * CSIG補正のスキップ動作のコールバック
         */
        private void CsigAdjust_ShortAdjust_PtpCallback(CommManage_Result result)
        {
            //リザルト未使用
            _shortAdjust_PtpEnd = true;
        }

        /**
         * CSIG補正前のアラームチェック
         */
        private bool CsigAdjust_CheckAlerm()
        {
            // Returns true and shows the alarm window when the link is closed (reported with id
            // -1) or when the axis reports an error code (reported under its slave address); false
            // lets the run go on.
            AlermManage alermManage = AlermManage.GetInstance();
            WindowManage windowManage = WindowManage.GetInstance();
            if (!_commManage.IsOpen())
            {
                alermManage.addCurrentAlerm(-1, 101);
                windowManage.MainWindow_ShowAlerm();
                return true;
            }
            bool isError = _commManage.CheckErrorInfo(_axis, out int code, out string msg);
            if (isError)
            {
                int id = _paramManage.AxisInfo[_axis].SlaveAddress;
                alermManage.addCurrentAlerm(id, code);
                windowManage.MainWindow_ShowAlerm();
                return true;
            }
            return false;
        }

        /**
         * ステータスメッセージ生成
         */
        private string CsigAdjust_GetStatusMsg(CsigAdjustStatus status, CommManage_Result result)
        {
            // The status is tested first; result matters only for Finish, where a non-success
            // value is shown by its enum name.
            if (status == CsigAdjustStatus.Init)
            {
                return "ステータス :  -";
            }
            if (status == CsigAdjustStatus.Run)
            {
                // Example: 10 of 25 short and 0 of 5 full passes gives (10 + 0) * 100 / 30 = 33 in
                // integer division.
                int progress = ((_shortAdjust_I + _fullAdjust_I) * 100) / (_shortAdjust_Num + _fullAdjust_Num);
                return "ステータス ： 実行中 ( " + progress.ToString() + " % )";
            }
            if (status == CsigAdjustStatus.Cancel)
            {
                return "ステータス ： キャンセル";
            }
            if (status == CsigAdjustStatus.ErrorServoOn)
            {
                return "ステータス :  失敗 (サーボOFFしてください)";
            }
            if (result != CommManage_Result.Success)
            {
                return "ステータス :  " + result.ToString();
            }
            return "ステータス :  完了";
        }

        /**
         * 補正パラメータ表示初期化
         */
        private void CsigAdjust_MsgInit()
        {
            // Shows the idle dash status.
            AdjustMsg = CsigAdjust_GetStatusMsg(CsigAdjustStatus.Init, CommManage_Result.Success);
        }

        /**
         * CSV出力
         * 
         * @param filename 出力ファイル名(フルパス＋拡張子)
         */
        private bool OutputFile(string filename)
        {
            string patternName;
            // Rows whose index is below the short pass count are named as short passes, numbered
            // from 1; later rows restart at 1 as full passes. Example: with 25 short passes, index
            // 25 becomes 詳細補正1.
            CsigAdjust_CsvElement[] data = new CsigAdjust_CsvElement[_adjustParam.Count];
            for (int i=0; i<_adjustParam.Count; i++)
            {
                if (i < _shortAdjust_Num)
                {
                    patternName = "簡易補正" + (i + 1).ToString();
                }
                else
                {
                    patternName = "詳細補正" + (i - _shortAdjust_Num + 1).ToString();
                }
                // Takes elements 3, 4 and 8 of each read block as the CSV's phase, amplitude and
                // gain columns, cast to int.
                data[i] = new CsigAdjust_CsvElement()
                {
                    Pattern  = patternName,
                    CsigShift = (int)_adjustParam[i][3].Data,
                    CsigAmp   = (int)_adjustParam[i][4].Data,
                    CsigCcgsl = (int)_adjustParam[i][8].Data,
                };
            }

            try
            {
                // Overwrites any existing file; CsvHelper writes a header row from the Name
                // attributes, then one line per element.
                using (StreamWriter sw = new(filename, false, Encoding.UTF8))
                using (CsvHelper.CsvWriter csv = new(sw, System.Globalization.CultureInfo.InvariantCulture))
                {
                    csv.WriteRecords(data);
                }
            }
            catch (IOException ex)
            {
                log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
                return false;
            }
            return true;
        }

        /**
         * CSIG補正CSV出力フォーマット
         */
        public class CsigAdjust_CsvElement
        {
            /// <summary>
            /// Index fixes the column order; Name sets the header text.
            /// </summary>
            [CsvHelper.Configuration.Attributes.Index(0), CsvHelper.Configuration.Attributes.Name("パタン名")]
            public string Pattern { get; set; }

            [CsvHelper.Configuration.Attributes.Index(1), CsvHelper.Configuration.Attributes.Name("補正信号の位相")]
            public int CsigShift { get; set; }

            [CsvHelper.Configuration.Attributes.Index(2), CsvHelper.Configuration.Attributes.Name("補正信号の振幅")]
            public int CsigAmp { get; set; }

            [CsvHelper.Configuration.Attributes.Index(3), CsvHelper.Configuration.Attributes.Name("補正回路利得選択値")]
            public int CsigCcgsl { get; set; }
        }
    }
}
