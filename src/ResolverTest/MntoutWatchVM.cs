/*
 * Measures a signal at evenly spaced positions of one axis and saves the results as CSV. The Watch
 * button toggles: when idle it asks for a file, checks for alarms and starts MntoutWatch on a
 * worker thread; during a run it only sets a cancel flag. Each step moves the axis with a PTP
 * command, spin-waits on a volatile flag that the PTP callback clears, starts a measurement on the
 * drive, polls until it is done, reads nine registers into one row, and stops the measurement. The
 * servo is then switched off, and the file is written only if the whole run succeeded.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using MotorSupport.Common;
using MotorSupport.Comm;
using MotorSupport.Param;
using MotorSupport.ViewModel;

namespace MotorSupport.ResolverTest
{
    /// <summary>
    /// View model for the measurement screen; WatchRunning tells the view that a run is active and
    /// makes the button cancel instead of start.
    /// </summary>
    class MntoutWatchVM : ViewModelBase
    {
        /// <summary>
        /// One CSV row per position. Index fixes the column order and Name sets the header text
        /// CsvHelper writes; the columns are filled in order from the nine measurement registers.
        /// </summary>
        public class MntoutWatch_CsvElement
        {
            [Index(0)]
            [Name("Num")]
            public int Num { set; get; }

            [Index(1)]
            [Name("山 平均 [V]")]
            public double UpperAve { set; get; }

            [Index(2)]
            [Name("山 Max [V]")]
            public double UpperMax { set; get; }

            [Index(3)]
            [Name("山 Min [V]")]
            public double UpperMin { set; get; }

            [Index(4)]
            [Name("山 偏差(ADC) [LSB]")]
            public double UpperSigma { set; get; }

            [Index(5)]
            [Name("谷 平均 [V]")]
            public double LowerAve { set; get; }

            [Index(6)]
            [Name("谷 Max [V]")]
            public double LowerMax { set; get; }

            [Index(7)]
            [Name("谷 Min [V]")]
            public double LowerMin { set; get; }

            [Index(8)]
            [Name("谷 偏差(ADC) [LSB]")]
            public double LowerSigma { set; get; }

            [Index(9)]
            [Name("実効値 [Vrms]")]
            public double Rms { set; get; }
        }

        /// <summary>
        /// Selects the message form in MntoutWatch_GetStatusMsg; only Finish looks at the
        /// communication result.
        /// </summary>
        private enum MntoutWatchStatus
        {
            Init,
            Run,
            Finish,
            Cancel,
        }

        /// <summary>
        /// Passed to WritePtpConfig once before the loop, so every step moves with the same speed
        /// and time constant.
        /// </summary>
        private static readonly int PtpSpeed = 1;                                           // PTPの速度
        private static readonly int PtpAccelerationTime = 5;                                // PTPの時定数

        /// <summary>
        /// Static and shared; MntoutWatch reads its FileName after the loop to write the CSV.
        /// </summary>
        private static readonly SaveFileDialog _saveDialog = new SaveFileDialog
        {
            Title = "保存ファイル",
            FileName = "mntout.csv",
            Filter = "すべてのファイル|*.*|CSV ファイル|*.csv",
            FilterIndex = 2,
        };

        public ObservableCollection<ParamManage_AxisItem> AxisSource { get; private set; }                  // ComboBox用
        private int _axisSelected = -1;
        public int AxisSelected
        {
            get { return _axisSelected; }
            set { SetProperty(ref _axisSelected, value); }
        }

        /// <summary>
        /// Total travel of the sweep, split into WatchDivision steps; the defaults give 360 / 3000
        /// = 0.12 per step.
        /// </summary>
        private double _watchDistance = 360;
        public double WatchDistance
        {
            get { return _watchDistance; }
            set { SetProperty(ref _watchDistance, value); }
        }

        /// <summary>
        /// Number of measured positions. The last one is at distance × (division − 1) / division,
        /// so the sweep stops one step short of the full distance. With 0, the loop is skipped and
        /// nothing is measured.
        /// </summary>
        private int _watchDivision = 3000;
        public int WatchDivision
        {
            get { return _watchDivision; }
            set { SetProperty(ref _watchDivision, value); }
        }

        public ICommand Buttom_Watch { private set; get; }

        private CommManage _commManage = CommManage.GetInstance();
        private ParamManage _paramManage = ParamManage.GetInstance();

        private string _watchMsg;
        public string WatchMsg
        {
            get { return _watchMsg; }
            private set { SetProperty(ref _watchMsg, value); }
        }

        /// <summary>
        /// Set true on the button press and false on each return of MntoutWatch_Prep and
        /// MntoutWatch.
        /// </summary>
        private bool _watchRunning = false;
        public bool WatchRunning
        {
            get { return _watchRunning; }
            set { SetProperty(ref _watchRunning, value); }
        }

        private string _progressMsg;
        /// <summary>
        /// Set true before each PTP command and cleared by MntoutWatch_PtpCallback; volatile, so
        /// the waiting loop rereads it on every pass instead of using a cached value.
        /// </summary>
        private volatile bool _ptpWait;
        /// <summary>
        /// The callback writes this before it clears _ptpWait, so the loop reads the result of the
        /// move it just waited for.
        /// </summary>
        private CommManage_Result _ptpResult;
        /// <summary>
        /// Set by a second button press during a run and checked only at the end of each step, so
        /// the current step finishes first.
        /// </summary>
        private bool _WatchCancel;

        /// <summary>
        /// Requires at least one axis item, since the first item's Id becomes the default
        /// selection.
        /// </summary>
        public MntoutWatchVM()
        {
            // ComboBox用
            AxisSource = _paramManage.GetAxisItems();                   // ComboBoxの中身
            AxisSelected = AxisSource[0].Id;                            // 初期値の設定

            // ボタン
            Buttom_Watch = CreateCommand((v) => { MntoutWatch_Prep(); });

            // メッセージ
            MntoutWatch_MsgInit();
        }

        /// <summary>
        /// Runs on the UI thread and either requests cancellation of an active run or prepares a
        /// new one. WatchRunning is set before the dialog opens, so each early exit resets it.
        /// </summary>
        private void MntoutWatch_Prep()
        {
            // 実行中の場合は、キャンセルフラグを立てて終了
            if (WatchRunning)
            {
                _WatchCancel = true;
                return;
            }

            WatchRunning = true;
            _WatchCancel = false;

            // ファイル出力
            var result = _saveDialog.ShowDialog();

            // Compared with the Windows Forms DialogResult because this dialog comes from
            // System.Windows.Forms.
            if (result != DialogResult.OK)
            {
                WatchMsg = MntoutWatch_GetStatusMsg(MntoutWatchStatus.Cancel, CommManage_Result.Cancel);
                WatchRunning = false;
                return;
            }

            // MntoutWatch_CheckAlerm returns true when it raised an alarm, which ends here with
            // the cancel message.
            if(MntoutWatch_CheckAlerm())        // 通信が出来ない場合はエラーメッセージ
            {
                WatchMsg = MntoutWatch_GetStatusMsg(MntoutWatchStatus.Cancel, CommManage_Result.Cancel);
                WatchRunning = false;
                return;
            }

            // The selection and settings are passed as arguments, so changes made in the view
            // after this point do not affect the run.
            Task.Run(() => MntoutWatch(AxisSelected, WatchDistance, WatchDivision));
        }

        /// <summary>
        /// Background run: servo on, read the current position, align it, configure PTP, then loop
        /// over the positions. A failure or a cancel breaks out of the loop with a non-success
        /// result; once the loop is reached, the servo is switched off afterwards whatever ended
        /// it.
        /// </summary>
        private void MntoutWatch(int axis, double distance, int division)
        {
            var result = _commManage.WriteServo(axis, true);          // サーボON

            if (result != CommManage_Result.Success)
            {
                WatchMsg = MntoutWatch_GetStatusMsg(MntoutWatchStatus.Finish, result);
                WatchRunning = false;
                return;
            }

            double pos_temp;
            result = _commManage.ReadLocation(axis, out pos_temp);

            if (result != CommManage_Result.Success)
            {
                WatchMsg = MntoutWatch_GetStatusMsg(MntoutWatchStatus.Finish, result);
                WatchRunning = false;
                return;
            }

            // one_rev is 360 divided by the PulseNum parameter, and the start position is
            // truncated to a multiple of it, compared in tenths. Example: PulseNum 4 gives one_rev
            // 90; a read position of 200.5 gives 2005 / 900 = 2, so the sweep starts at 180.
            // Integer division truncates toward zero, so -200.5 gives -180.
            double one_rev = (360 / _paramManage.GetMotorData(axis, ((int)ParamManage.InfoAddress.PulseNum)));
            int one_rev_num = ((int)(pos_temp * 10))/ ((int)(one_rev * 10));

            pos_temp = one_rev * one_rev_num;

            result = _commManage.WritePtpConfig(axis, PtpSpeed, PtpAccelerationTime);

            if (result != CommManage_Result.Success)
            {
                WatchMsg = MntoutWatch_GetStatusMsg(MntoutWatchStatus.Finish, result);
                WatchRunning = false;
                return;
            }

            // レジスタ読み出し
            CommManage_RwParameter[] measureStart = { new CommManage_RwParameter { Axis = axis, Address = 2096, Data = 1 } };
            // Polled after measureStart until its value reads 3.
            CommManage_RwParameter[] measureState = { new CommManage_RwParameter { Axis = axis, Address = 3018 } };
            // Nine registers read in one call; their order matches the CSV columns UpperAve
            // through Rms.
            CommManage_RwParameter[] measureResult =
            {
                new CommManage_RwParameter { Axis = axis, Address = 3220 },
                new CommManage_RwParameter { Axis = axis, Address = 3222 },
                new CommManage_RwParameter { Axis = axis, Address = 3224 },
                new CommManage_RwParameter { Axis = axis, Address = 3226 },
                new CommManage_RwParameter { Axis = axis, Address = 3228 },
                new CommManage_RwParameter { Axis = axis, Address = 3230 },
                new CommManage_RwParameter { Axis = axis, Address = 3232 },
                new CommManage_RwParameter { Axis = axis, Address = 3234 },
                new CommManage_RwParameter { Axis = axis, Address = 3236 },
            };
            // Writes 0 to the same address that measureStart sets to 1.
            CommManage_RwParameter[] measureStop = { new CommManage_RwParameter { Axis = axis, Address = 2096, Data = 0 } };

            // Polled only when the IdleTime parameter is 0, until it reads nonzero.
            CommManage_RwParameter[] inPosition = { new CommManage_RwParameter { Axis = axis, Address = 1001 } };

            var OutData = new List<MntoutWatch_CsvElement>();                               // ファイル出力用

            for (int i = 0; i < division; i++)
            {
                // Set before WatchMsg because the Run message embeds it; for example, i = 0 with
                // 3000 divisions shows "0 / 3000".
                _progressMsg = i.ToString() + " / " + division.ToString();
                WatchMsg = MntoutWatch_GetStatusMsg(MntoutWatchStatus.Run, CommManage_Result.Success);

                _ptpWait = true;

                // Example: distance 360, division 3000, i 1500 and a start of 180 give 180 + 180 =
                // 360.
                var pos_request = (distance * i / division) + pos_temp;
                _commManage.CommandActionPtp(axis, pos_request, MntoutWatch_PtpCallback);

                // Spins on this thread until MntoutWatch_PtpCallback clears the flag, with no
                // timeout.
                while (_ptpWait) {; }

                result = _ptpResult;
                if (result != CommManage_Result.Success)
                {
                    break;
                }

                var idle_time = _paramManage.GetMotorData(axis, ((int)ParamManage.InfoAddress.IdleTime));
                // With an idle time of 0, this loop waits for in-position before measuring;
                // otherwise the measurement starts right after the PTP callback.
                if (idle_time == 0)
                {
                    do
                    {
                        result = _commManage.CommandRead(inPosition, null, true);
                    } while ((result == CommManage_Result.Success) && (inPosition[0].Data == 0));

                    if (result != CommManage_Result.Success)
                    {
                        break;
                    }
                }

                result = _commManage.CommandWrite(measureStart, null, true);

                if (result != CommManage_Result.Success)
                {
                    break;
                }

                // Repeats until the state register reads 3 or a read fails; a failed read breaks
                // out of the loop with that result.
                do
                {
                    result = _commManage.CommandRead(measureState, null, true);
                } while ((result == CommManage_Result.Success) && (measureState[0].Data != 3));

                if (result != CommManage_Result.Success)
                {
                    break;
                }

                result = _commManage.CommandRead(measureResult, null, true);

                if (result != CommManage_Result.Success)
                {
                    break;
                }

                // Rows are kept in memory and written only after the loop.
                OutData.Add(new MntoutWatch_CsvElement {
                    Num = i,
                    UpperAve = measureResult[0].Data,
                    UpperMax = measureResult[1].Data,
                    UpperMin = measureResult[2].Data,
                    UpperSigma = measureResult[3].Data,
                    LowerAve = measureResult[4].Data,
                    LowerMax = measureResult[5].Data,
                    LowerMin = measureResult[6].Data,
                    LowerSigma = measureResult[7].Data,
                    Rms = measureResult[8].Data,
                });

                result = _commManage.CommandWrite(measureStop, null, true);
                if (result != CommManage_Result.Success)
                {
                    break;
                }

                // Cancel is checked after measureStop, so a cancelled step still stops its
                // measurement. The result becomes Cancel, the collected rows are not written, and
                // the status reads "ステータス :  Cancel" through the Finish branch.
                if(_WatchCancel)
                {
                    result = CommManage_Result.Cancel;
                    break;
                }
            }

            // Runs however the loop ended; its result is not checked.
            _commManage.WriteServo(axis, false);          // サーボOFF

            // The CSV is written only when every step succeeded; a failed write ends as a failure.
            if(result == CommManage_Result.Success && !OutputFile(_saveDialog.FileName, OutData.ToArray()))
            {
                WatchMsg = "ステータス :  失敗";
                WatchRunning = false;
                return;
            }

            WatchMsg = MntoutWatch_GetStatusMsg(MntoutWatchStatus.Finish, result);
            WatchRunning = false;
        }

        /// <summary>
        /// Stores the result before clearing _ptpWait, so the spinning loop never sees the flag
        /// cleared with an old result.
        /// </summary>
        private void MntoutWatch_PtpCallback(CommManage_Result result)
        {
            _ptpResult = result;
            _ptpWait = false;
        }


        /// <summary>
        /// Returns true when it raised an alarm. If communication is not open, it adds alarm 101
        /// with axis -1; otherwise, if CheckErrorInfo reports an error for the selected axis, it
        /// adds that sub-code under the axis's slave address. Both cases show the alarm on the main
        /// window.
        /// </summary>
        private bool MntoutWatch_CheckAlerm()
        {
            var alermManage = AlermManage.GetInstance();
            var windowManage = WindowManage.GetInstance();

            var result_open = _commManage.IsOpen();
            if (!result_open)
            {
                alermManage.addCurrentAlerm(-1, 101);
                windowManage.MainWindow_ShowAlerm();
                return true;
            }
            else
            {
                int alermSub;
                string alermSubMsg;
                var result_info = _commManage.CheckErrorInfo(AxisSelected, out alermSub, out alermSubMsg);
                if (result_info)
                {
                    int slave = _paramManage.AxisInfo[AxisSelected].SlaveAddress;
                    alermManage.addCurrentAlerm(slave, alermSub);
                    windowManage.MainWindow_ShowAlerm();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Init, Run and Cancel ignore result; Finish shows "測定完了" for Success and the result's
        /// enum name for anything else.
        /// </summary>
        private string MntoutWatch_GetStatusMsg(MntoutWatchStatus status, CommManage_Result result)
        {
            if (status == MntoutWatchStatus.Init)
            {
                return "ステータス :  -";
            }
            else if (status == MntoutWatchStatus.Run)
            {
                return "ステータス ： 実行中 ( " + _progressMsg + " )";
            }
            else if (status == MntoutWatchStatus.Cancel)
            {
                return "ステータス ： キャンセル";
            }
            else
            {
                switch(result)
                {
                    case CommManage_Result.Success:
                        return "ステータス :  測定完了";
                    default:
                        return "ステータス :  " + result.ToString();
                }
            }
        }

        private void MntoutWatch_MsgInit()
        {
            WatchMsg = MntoutWatch_GetStatusMsg(MntoutWatchStatus.Init, CommManage_Result.Success);
        }

        /// <summary>
        /// Overwrites the file with UTF-8 text, header row first, using the invariant culture so
        /// decimals use a period regardless of the system locale. An IOException returns false
        /// without logging; any other exception is logged with its stack trace and also returns
        /// false.
        /// </summary>
        private bool OutputFile(string filename, MntoutWatch_CsvElement[] outData)
        {
            try
            {
                using (var sw = new StreamWriter(filename, false, System.Text.Encoding.UTF8))
                {
                    using (var csv = new CsvWriter(sw, System.Globalization.CultureInfo.InvariantCulture))
                    {
                        csv.WriteRecords(outData);
                    }
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch(Exception ex)
            {
                var log = LogManager.GetLogger((System.Reflection.MethodBase.GetCurrentMethod().DeclaringType));
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
                return false;
            }

            return true;
        }
    }
}
