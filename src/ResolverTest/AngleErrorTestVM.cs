/*
 * Runs a resolver angle-error test on one servo axis, using a digital multimeter opened through
 * VISA. Pressing Run copies the settings into private fields and checks alarms, servo state and
 * the meter. It can then run a pole-offset auto-adjustment, and after that steps through a chain
 * of short and full correction auto-adjustments. Each adjustment's completion callback adds a row
 * of correction values and calls AngleErrorTest_Sequence again for the next step. When all rounds
 * are done, the axis turns at constant speed while each stored correction set is written and the
 * meter's AC readings are turned into an electrical angle error. Results go to a CSV file and a
 * pass/fail summary, and every path that ends a run closes the meter session.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Input;

using CsvHelper;
using CsvHelper.Configuration.Attributes;

using log4net;

using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.Param;

namespace MotorSupport.ResolverTest
{
    public class AngleErrorTestVM : ViewModel.ViewModelBase
    {
        /// <summary>
        /// Statuses passed to AngleErrorTest_GetStatusMsg. Init and Run leave a run going; every
        /// other value stops the stopwatch and clears IsRun.
        /// </summary>
        private enum AngleErrorTestStatus
        {
            Init,
            Run,
            Finish,
            Cancel,
            ErrorServoOn,
            ErrorDmm,
            ErrorFile
        };

        private enum AngleErrorTest_Step
        {
            Stop,
            ShortAdjust,
            FullAdjust,
            ModeSpeed,
            AngleErrorTest
        };

        /// <summary>
        /// Filled from ParamManage in the constructor, which selects the first item's Id as the
        /// initial axis.
        /// </summary>
        public ObservableCollection<ParamManage_AxisItem> AxisSource { get; private set; }

        /// <summary>
        /// Written to parameter address 2006 before each full adjustment.
        /// </summary>
        private static readonly int AutoAdjustment_ObserverFrequency = 1000;
        /// <summary>
        /// Id of the extra parameter block read after each adjustment; CsigAdjust_ReadCallback
        /// takes the correction values from positions 3, 4 and 8 of that block.
        /// </summary>
        private static readonly int AdjustParam_Id = 4;
        /// <summary>
        /// Before each short round after the first, the read location must be at most this value; a
        /// larger value causes a driver reset and a fresh read.
        /// </summary>
        private static readonly double ThresholdAngle = 3.6;
        /// <summary>
        /// Acceleration passed with OperationSpeed to the speed command used during measurement.
        /// </summary>
        private static readonly double OperationAcceleration = 1000;
        /// <summary>
        /// Separates each label from its value in the result summary text.
        /// </summary>
        private static readonly string StringTab = "\t";
        /// <summary>
        /// Starts at -1 so the constructor's first assignment passes the equality check and sets
        /// MotorName.
        /// </summary>
        private int _axisSelected = -1;

        public int AxisSelected
        {
            get { return _axisSelected; }
            set
            {
                if (_axisSelected == value)
                {
                    return;
                }
                _axisSelected = value;
                // The value is used as an index into AxisInfo, so it must be a valid index there.
                MotorName = _paramManage.AxisInfo[_axisSelected].MotorName;
                OnPropertyChanged("AxisSelected");
            }
        }
        private string _motorName = "";
        public string MotorName
        {
            get { return _motorName; }
            private set { SetProperty(ref _motorName, value); }
        }
        /// <summary>
        /// When true, a run starts with auto-adjustment type 2, a flash save and a driver reset
        /// before the correction rounds.
        /// </summary>
        private bool _isPoleOffset = true;
        public bool IsPoleOffset
        {
            get { return _isPoleOffset; }
            set { SetProperty(ref _isPoleOffset, value); }
        }
        /// <summary>
        /// Number of short adjustment rounds; each finished round adds one row to _angleErrorTest.
        /// </summary>
        private int _shortAdjustNum = 25;
        public int ShortAdjustNum
        {
            get { return _shortAdjustNum; }
            set { SetProperty(ref _shortAdjustNum, value); }
        }
        /// <summary>
        /// Multiplier for the position step taken before each short round after the first; 0 turns
        /// the step off. With ShortAdjustNum 0, the value 50 turns on export of full-adjust search
        /// data.
        /// </summary>
        private int _shortAdjustSkip = 1;
        public int ShortAdjustSkip
        {
            get { return _shortAdjustSkip; }
            set { SetProperty(ref _shortAdjustSkip, value); }
        }
        /// <summary>
        /// Number of full adjustment rounds, run only after all short rounds.
        /// </summary>
        private int _fullAdjustNum = 5;
        public int FullAdjustNum
        {
            get { return _fullAdjustNum; }
            set { SetProperty(ref _fullAdjustNum, value); }
        }
        /// <summary>
        /// Resource string passed to GlobalResourceManager.Open when a run starts.
        /// </summary>
        private string _visaAddress = "USB0::0x2A8D::0x0101::MY60059532::0::INSTR";
        public string VisaAddress
        {
            get { return _visaAddress; }
            set { SetProperty(ref _visaAddress, value); }
        }
        /// <summary>
        /// Constant speed held while every correction set is measured.
        /// </summary>
        private double _operationSpeed = 10;
        public double OperationSpeed
        {
            get { return _operationSpeed; }
            set { SetProperty(ref _operationSpeed, value); }
        }
        /// <summary>
        /// Seconds; multiplied by 1000 for the session timeout, so 10 gives 10000 ms.
        /// </summary>
        private int _measureTimeout_sec = 10;
        public int MeasureTimeout_sec
        {
            get { return _measureTimeout_sec; }
            set { SetProperty(ref _measureTimeout_sec, value); }
        }
        /// <summary>
        /// Milliseconds; divided by 1000 before SAMP:TIM is sent, so 0.2 becomes 0.0002 s.
        /// </summary>
        private double _measureSamplingTime_msec = 0.2;
        public double MeasureSamplingTime_msec
        {
            get { return _measureSamplingTime_msec; }
            set { SetProperty(ref _measureSamplingTime_msec, value); }
        }
        /// <summary>
        /// Samples taken per trigger; with the defaults, 3000 × 0.2 ms covers 0.6 s of signal.
        /// </summary>
        private int _measureSamplingNum = 3000;
        public int MeasureSamplingNum
        {
            get { return _measureSamplingNum; }
            set { SetProperty(ref _measureSamplingNum, value); }
        }
        /// <summary>
        /// Sleep time after configuring the meter, and again after resetting it on close.
        /// </summary>
        private int _measureStableTime_msec = 500;
        public int MeasureStableTime_msec
        {
            get { return _measureStableTime_msec; }
            set { SetProperty(ref _measureStableTime_msec, value); }
        }
        /// <summary>
        /// The summary is NG when any short-round error exceeds this; the value is copied into
        /// _threshold_ShortAdjust when a run starts.
        /// </summary>
        private double _thresholdShortAdjust = 4;
        public double ThresholdShortAdjust
        {
            get { return _thresholdShortAdjust; }
            set { SetProperty(ref _thresholdShortAdjust, value); }
        }
        /// <summary>
        /// Same rule for full rounds, through _threshold_FullAdjust.
        /// </summary>
        private double _thresholdFullAdjust = 4;
        public double ThresholdFullAdjust
        {
            get { return _thresholdFullAdjust; }
            set { SetProperty(ref _thresholdFullAdjust, value); }
        }

        /// <summary>
        /// While true, the Run button cancels instead of starting. Any ending status in
        /// AngleErrorTest_GetStatusMsg sets it back to false.
        /// </summary>
        private bool _isRun = false;
        public bool IsRun
        {
            get { return _isRun; }
            private set { SetProperty(ref _isRun, value); }
        }

        /// <summary>
        /// Run goes through AngleErrorTest_Prep, which either starts a run or cancels the current
        /// one.
        /// </summary>
        public ICommand Buttom_Run { get; private set; }
        public ICommand Buttom_ResultCopy { get; private set; }
        private string _runMsg;
        public string RunMsg
        {
            get { return _runMsg; }
            private set { SetProperty(ref _runMsg, value); }
        }
        private string _timeMsg;
        public string TimeMsg
        {
            get { return _timeMsg; }
            private set { SetProperty(ref _timeMsg, value); }
        }
        /// <summary>
        /// Built only when a run finishes successfully; Init resets it to "-".
        /// </summary>
        private string _resultMsg;
        public string ResultMsg
        {
            get { return _resultMsg; }
            set { SetProperty(ref _resultMsg, value); }
        }

        private readonly CommManage _commManage = CommManage.GetInstance();
        private readonly ParamManage _paramManage = ParamManage.GetInstance();
        /// <summary>
        /// A single static dialog shared by every instance. Its FileName after the user confirms
        /// becomes the CSV output path read at the end of the sequence. FilterIndex is 1-based, so
        /// 2 preselects the CSV filter.
        /// </summary>
        private static readonly System.Windows.Forms.SaveFileDialog _saveDialog = new System.Windows.Forms.SaveFileDialog()
        {
            Title = "保存ファイル",
            FileName = "angle_error_test.csv",
            Filter = "すべてのファイル|*.*|CSV ファイル|*.csv",
            FilterIndex = 2,
        };
        /// <summary>
        /// Copies of the settings taken in Prep, so edits made during a run do not change the
        /// running sequence. The two _I counters drive both the branching in
        /// AngleErrorTest_Sequence and the row layout read by AngleErrorTest_MakeResultMsg.
        /// </summary>
        private int _axis;
        private int _shortAdjust_Num;
        private int _shortAdjust_I;
        private int _shortAdjust_Skip;
        private int _fullAdjust_Num;
        private int _fullAdjust_I;
        private double _threshold_ShortAdjust;
        private double _threshold_FullAdjust;
        /// <summary>
        /// Label of the current step; it appears in the Run status text and becomes the Pattern of
        /// the row added by CsigAdjust_ReadCallback.
        /// </summary>
        private string _patName;
        /// <summary>
        /// Volatile because the PTP callback sets it while CsigAdjust_ShortAdjust_Ptp polls it in a
        /// loop.
        /// </summary>
        private volatile bool _shortAdjust_PtpEnd;
        private bool _fullAdjust_FileOut = false;
        /// <summary>
        /// Row layout: index 0 is the baseline, then one row per short round, then one row per full
        /// round, in the order the adjustments finish.
        /// </summary>
        private readonly List<AngleErrorTest_CsvElement> _angleErrorTest = new List<AngleErrorTest_CsvElement>();
        private readonly Stopwatch _stopWatch = new Stopwatch();
        /// <summary>
        /// Opened by AngleErrorTest_DmmOpen and disposed by AngleErrorTest_DmmClose when a run
        /// ends.
        /// </summary>
        private Ivi.Visa.IMessageBasedSession _dmmSession;
        /// <summary>
        /// Search points collected during full rounds when _fullAdjust_FileOut is set.
        /// </summary>
        private readonly List<FullAdjust_FileOut_CsvElement> _fullAdjust_SearchData = new List<FullAdjust_FileOut_CsvElement>();
        /// <summary>
        /// AxisSource must be filled before AxisSelected is set. The final call shows the Init
        /// status, with elapsed time 00:00 because the stopwatch has not run yet.
        /// </summary>
        public AngleErrorTestVM()
        {
            AxisSource = _paramManage.GetAxisItems();
            AxisSelected = AxisSource[0].Id;
            Buttom_Run = CreateCommand(v => { AngleErrorTest_Prep(); });
            Buttom_ResultCopy = CreateCommand(v => { AngleErrorTest_ResultCopy(); });
            AngleErrorTest_MsgInit();
        }

        /// <summary>
        /// CsvHelper uses Index for column order and Name for the header text.
        /// </summary>
        public class AngleErrorTest_CsvElement
        {
            [Index(0)]
            [Name("パタン名")]
            public string Pattern { get; set; }

            [Index(1)]
            [Name("補正信号の位相")]
            public int CsigShift { get; set; }

            [Index(2)]
            [Name("補正信号の振幅")]
            public int CsigAmp { get; set; }

            [Index(3)]
            [Name("補正回路利得選択値")]
            public int CsigCcgsl { get; set; }

            /// <summary>
            /// Stays 0 until AngleErrorTest_MeasureSequence stores the measured value.
            /// </summary>
            [Index(4)]
            [Name("電気角誤差[度]")]
            public double AngleError { get; set; }
        }

        /// <summary>
        /// Toggles the run. If a run is going, it cancels the current comm action and stops the
        /// clock; otherwise it sets up and starts a new run.
        /// </summary>
        private void AngleErrorTest_Prep()
        {
            if (IsRun)
            {
                _commManage.CommandActionCancel();
                _stopWatch.Stop();
                IsRun = false;
                return;
            }

            // The save dialog must be confirmed first, because its FileName is the output path.
            if (_saveDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Cancel, CommManage_Result.Cancel);
                return;
            }

            AngleErrorTest_MsgInit();
            _angleErrorTest.Clear();

            // Baseline row with every correction value 0. It is measured first and reported as
            // 補正無し.
            AngleErrorTest_CsvElement baseline = new AngleErrorTest_CsvElement()
            {
                Pattern = "補正なし",
                CsigShift = 0,
                CsigAmp = 0,
                CsigCcgsl = 0,
                AngleError = 0
            };
            _angleErrorTest.Add(baseline);

            _fullAdjust_SearchData.Clear();

            _axis = AxisSelected;

            _shortAdjust_Num = ShortAdjustNum;
            _shortAdjust_I = 0;
            _shortAdjust_Skip = ShortAdjustSkip;

            _fullAdjust_Num = FullAdjustNum;
            _fullAdjust_I = 0;

            _threshold_ShortAdjust = ThresholdShortAdjust;
            _threshold_FullAdjust = ThresholdFullAdjust;

            // Search-data export is on only for exactly ShortAdjustNum 0 and ShortAdjustSkip 50.
            if(ShortAdjustNum == 0 && ShortAdjustSkip == 50)
            {
                _fullAdjust_FileOut = true;
            }
            else
            {
                _fullAdjust_FileOut = false;
            }

            // Returns true after raising an alarm, for a closed port or a driver error on the
            // axis.
            if (CsigAdjust_CheckAlerm())
            {
                return;
            }

            // The servo must be off before a run can start.
            if (_commManage.GetServoStatus(_axis))
            {
                RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.ErrorServoOn, CommManage_Result.Cancel);
                return;
            }
            // The meter must open and accept its configuration before the clock starts.
            if (!AngleErrorTest_DmmOpen())
            {
                RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.ErrorDmm, CommManage_Result.Cancel);
                return;
            }

            _stopWatch.Restart();
            IsRun = true;

            if (IsPoleOffset)
            {
                _patName = "磁極位置合わせ";
                RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Run, CommManage_Result.Success);
                AngleErrorTest_PoleOffset();
            }
            else
            {
                AngleErrorTest_Sequence();
            }
        }

        /// <summary>
        /// Starts auto-adjustment type 2 without waiting. Only an immediate failure is handled
        /// here; the later outcome arrives in AngleErrorTest_PoleOffset_Callback.
        /// </summary>
        private void AngleErrorTest_PoleOffset()
        {
            CommManage_Result ans = _commManage.CommandActionAutoAdjustment(_axis, 2, AngleErrorTest_PoleOffset_Callback, false);
            if (ans != CommManage_Result.Success)
            {
                RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Finish, ans);
                AngleErrorTest_DmmClose();
            }
        }
        /// <summary>
        /// On success, saves the adjustment to flash, resets the driver and enters the correction
        /// sequence.
        /// </summary>
        private void AngleErrorTest_PoleOffset_Callback(CommManage_Result result)
        {
            if (result != CommManage_Result.Success)
            {
                RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Finish, result);
                AngleErrorTest_DmmClose();
                return;
            }

            result = _commManage.CommandActionAutoAdjustment_FlashSave(_axis);
            if (result != CommManage_Result.Success)
            {
                RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Finish, result);
                AngleErrorTest_DmmClose();
                return;
            }

            _commManage.DriverReset(_axis);
            AngleErrorTest_Sequence();
        }

        /// <summary>
        /// Entry point for each step, re-entered from CsigAdjust_AdjstCallback after each
        /// adjustment. For example, with 2 short and 1 full rounds, four calls run short 1, short
        /// 2, full 1 and then measurement and output.
        /// </summary>
        private void AngleErrorTest_Sequence()
        {
            if (_shortAdjust_I < _shortAdjust_Num)
            {
                _shortAdjust_I++;
                _patName = "簡易補正" + _shortAdjust_I.ToString();
                RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Run, CommManage_Result.Success);
                CsigAdjust_ShortAdjust();
            }
            else if (_fullAdjust_I < _fullAdjust_Num)
            {
                _fullAdjust_I++;
                _patName = "詳細補正" + _fullAdjust_I.ToString();
                RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Run, CommManage_Result.Success);
                CsigAdjust_FullAdjust();
            }
            else
            {
                // A measurement failure is reported as ErrorCommunication.
                bool ans = AngleErrorTest_MeasureSequence();
                if (!ans)
                {
                    RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Finish, CommManage_Result.ErrorCommunication);
                    AngleErrorTest_DmmClose();
                    return;
                }

                ans = OutputFile(_saveDialog.FileName);
                if (!ans)
                {
                    RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.ErrorFile, CommManage_Result.Cancel);
                    AngleErrorTest_DmmClose();
                    return;
                }

                // The search file is written as a relative name, so it lands in the process's
                // current directory, and only when export is on and at least one point was
                // collected.
                if (_fullAdjust_FileOut && _fullAdjust_SearchData.Count != 0)
                {
                    ans = FullAdjust_SearchData_OutFile("fulladjust_search.csv");
                    if (!ans)
                    {
                        RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.ErrorFile, CommManage_Result.Cancel);
                        AngleErrorTest_DmmClose();
                        return;
                    }
                }

                // Finish with Success makes AngleErrorTest_GetStatusMsg build the result summary.
                RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Finish, CommManage_Result.Success);
                AngleErrorTest_DmmClose();
            }
        }

        // 戻り値false：切断要求
        private bool AngleErrorTest_MeasureSequence()
        {
            // モード変更、速度司令、PI転送禁止
            bool ans;
            // The do/while(false) lets any failed step break out to the shared cleanup below.
            do
            {
                ans = AngleErrorTest_ChangeMode(_axis, false);
                if (!ans) break;

                ans = AngleErrorTest_CommandSpeed(_axis, OperationSpeed, OperationAcceleration);
                if (!ans) break;

                // Each row's correction set is written before that row is measured, and the result
                // is stored back into the same row.
                for (int i = 0; i < _angleErrorTest.Count; i++)
                {
                    _patName = _angleErrorTest[i].Pattern + " - 評価";
                    RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Run, CommManage_Result.Success);

                    // 補正パラメータ設定
                    ans = AngleErrorTest_CsigConfig(_axis, _angleErrorTest[i].CsigShift, _angleErrorTest[i].CsigAmp, _angleErrorTest[i].CsigCcgsl);
                    if (!ans) break;

                    // 計測
                    double angleError = AngleErrorTest_Measure();
                    // A negative value is the failure result returned by AngleErrorTest_Measure.
                    if (angleError < 0)
                    {
                        ans = false;
                        break;
                    }

                    // 結果保存
                    _angleErrorTest[i].AngleError = angleError;
                }
                if (!ans) break;

                // 速度停止
                ans = AngleErrorTest_CommandSpeedStop(_axis);
                if (!ans) break;

                // モード変更、PI転送許可
                ans = AngleErrorTest_ChangeMode(_axis, true);
                if (!ans) break;

                ans = true;
                break;
            } while (false);

            // After a failure, tries to stop the axis and restore the mode. Those results are
            // ignored, so the return value stays false.
            if (!ans)
            {
                AngleErrorTest_CommandSpeedStop(_axis);
                AngleErrorTest_ChangeMode(_axis, true);
            }

            return ans;
        }

        /// <summary>
        /// Runs one short round. From the second round on, it may move the axis a step first, then
        /// waits for an acceptable position and starts auto-adjustment type 3.
        /// </summary>
        private void CsigAdjust_ShortAdjust()
        {
            CommManage_Result ret;
            // With _shortAdjust_I 1 there is no move; with 2 or more and a nonzero skip, the axis
            // steps by the PTP move first.
            if (_shortAdjust_Skip != 0 && _shortAdjust_I > 1)
            {
                ret = CsigAdjust_ShortAdjust_Ptp(_axis, _shortAdjust_Skip);
                if (ret != CommManage_Result.Success)
                {
                    RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Finish, CommManage_Result.ErrorCommunication);
                    AngleErrorTest_DmmClose();
                    return;
                }
            }

            bool flag = true;
            // In the first round the loop ends after one read. In later rounds it resets the
            // driver and reads again until the location is at most 3.6.
            while (flag)
            {
                ret = _commManage.ReadLocation(_axis, out double location);
                if (ret != CommManage_Result.Success)
                {
                    RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Finish, ret);
                    AngleErrorTest_DmmClose();
                    return;
                }

                if (location > ThresholdAngle && _shortAdjust_I > 1)
                {
                    _commManage.DriverReset(_axis);
                }
                else
                {
                    flag = false;
                }
            }

            // CsigAdjust_AdjstCallback receives the result and continues the chain.
            ret = _commManage.CommandActionAutoAdjustment(_axis, 3, CsigAdjust_AdjstCallback, false);
            if (ret != CommManage_Result.Success)
            {
                RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Finish, ret);
                AngleErrorTest_DmmClose();
                return;
            }
        }

        /// <summary>
        /// Writes the observer frequency to address 2006, then starts auto-adjustment type 4. The
        /// completion callback is the same one the short rounds use.
        /// </summary>
        private void CsigAdjust_FullAdjust()
        {
            var writeParam = new[]
            {
                new CommManage_RwParameter() { Axis = _axis, Address = 2006, Data = AutoAdjustment_ObserverFrequency },
            };
            CommManage_Result ret = _commManage.CommandWrite(writeParam);
            if (ret != CommManage_Result.Success)
            {
                RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Finish, ret);
                AngleErrorTest_DmmClose();
                return;
            }

            ret = _commManage.CommandActionAutoAdjustment(_axis, 4, CsigAdjust_AdjstCallback, false);
            if (ret != CommManage_Result.Success)
            {
                RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Finish, ret);
                AngleErrorTest_DmmClose();
                return;
            }
        }

        /// <summary>
        /// Shared completion for short and full rounds. It reads the new correction values,
        /// collects search data during full rounds, resets the driver and moves to the next step.
        /// </summary>
        private void CsigAdjust_AdjstCallback(CommManage_Result result)
        {
            if (result != CommManage_Result.Success)
            {
                RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Finish, result);
                AngleErrorTest_DmmClose();
                return;
            }

            // パラメータ読み込み
            var commArea = new CommAreaRw(_axis);
            // ReadExtra delivers the values to CsigAdjust_ReadCallback, which appends the row.
            result = commArea.ReadExtra(AdjustParam_Id, CsigAdjust_ReadCallback);
            if (result != CommManage_Result.Success)
            {
                RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Finish, result);
                AngleErrorTest_DmmClose();
                return;
            }

            // 詳細補正値の探索点データ取得
            if (_fullAdjust_FileOut && _fullAdjust_I > 0)
            {
                result = FullAdjust_SearchData_Get(_axis, _patName);
                if (result != CommManage_Result.Success)
                {
                    RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Finish, result);
                    AngleErrorTest_DmmClose();
                    return;
                }
            }

            _commManage.DriverReset(_axis);

            AngleErrorTest_Sequence();
        }

        /// <summary>
        /// Builds a row from positions 3, 4 and 8 of the read block, labelled with the current
        /// _patName.
        /// </summary>
        private void CsigAdjust_ReadCallback(CommManage_Result result, CommManage_RwParameter[] readData)
        {
            if (result != CommManage_Result.Success)
            {
                RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Finish, result);
                AngleErrorTest_DmmClose();
                return;
            }

            AngleErrorTest_CsvElement row = new AngleErrorTest_CsvElement()
            {
                Pattern = _patName,
                CsigShift = (int)readData[3].Data,
                CsigAmp = (int)readData[4].Data,
                CsigCcgsl = (int)readData[8].Data,
                AngleError = 0
            };
            _angleErrorTest.Add(row);
        }

        /// <summary>
        /// Blocking move: servo on, read the position, add the step, set the PTP config, start the
        /// move, wait for it, then servo off. Returns the first failing result.
        /// </summary>
        private CommManage_Result CsigAdjust_ShortAdjust_Ptp(int axis, int shortAdjust_Skip)
        {
            CommManage_Result result;
            result = _commManage.WriteServo(_axis, true);
            if (result != CommManage_Result.Success)
            {
                return result;
            }

            result = _commManage.ReadLocation(_axis, out double ptpValue);
            if (result != CommManage_Result.Success)
            {
                return result;
            }
            // The target moves forward by 360 divided by the PulseNum motor parameter, times the
            // skip. For example, with a parameter value of 4 and a skip of 1, it moves 90.
            ptpValue += 360.0 / _paramManage.MotorInfo[_axis][(int)ParamManage.InfoAddress.PulseNum].Data * shortAdjust_Skip;

            // PTP settings 100 and 30 are written before every move.
            result = _commManage.WritePtpConfig(_axis, 100, 30);
            if (result != CommManage_Result.Success)
            {
                return result;
            }

            // Cleared before the move starts, so the wait loop cannot see the previous move's
            // completion.
            _shortAdjust_PtpEnd = false;
            result = _commManage.CommandActionPtp(_axis, ptpValue, CsigAdjust_ShortAdjust_PtpCallback);
            if (result != CommManage_Result.Success)
            {
                return result;
            }

            // Blocks until CsigAdjust_ShortAdjust_PtpCallback sets the flag.
            while (!_shortAdjust_PtpEnd)
            {
            }

            result = _commManage.WriteServo(_axis, false);
            if (result != CommManage_Result.Success)
            {
                return result;
            }

            return CommManage_Result.Success;
        }
        private void CsigAdjust_ShortAdjust_PtpCallback(CommManage_Result result)
        {
            _shortAdjust_PtpEnd = true;
        }

        /// <summary>
        /// Returns true and shows the alarm window when the port is closed (alarm -1, 101) or when
        /// the axis reports an error, which is raised under the axis's slave address.
        /// </summary>
        private bool CsigAdjust_CheckAlerm()
        {
            AlermManage alermManage = AlermManage.GetInstance();
            WindowManage windowManage = WindowManage.GetInstance();

            if (!_commManage.IsOpen())
            {
                alermManage.addCurrentAlerm(-1, 101);
                windowManage.MainWindow_ShowAlerm();
                return true;
            }

            if (_commManage.CheckErrorInfo(_axis, out int errorNo, out string _))
            {
                int slave = _paramManage.AxisInfo[_axis].SlaveAddress;
                alermManage.addCurrentAlerm(slave, errorNo);
                windowManage.MainWindow_ShowAlerm();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Puts the current summary text on the clipboard.
        /// </summary>
        private void AngleErrorTest_ResultCopy()
        {
            System.Windows.Forms.Clipboard.SetData(System.Windows.Forms.DataFormats.Text, ResultMsg);
        }

        // 戻り値-1：計測失敗
        private double AngleErrorTest_Measure()
        {
            // Stays -1 if any VISA call throws, which signals failure to the caller.
            double ret = -1;
            try
            {
                // INIT starts an acquisition. *OPC? is polled until it returns 1 (operation
                // complete in IEEE 488.2), and each read is bounded by the session timeout.
                _dmmSession.FormattedIO.WriteLine("INIT");

                double opc = 0;
                while (opc != 1)
                {
                    _dmmSession.FormattedIO.WriteLine("*OPC?");
                    opc = _dmmSession.FormattedIO.ReadLineDouble();
                }

                // FETC? returns every sample of the acquisition as a list.
                _dmmSession.FormattedIO.WriteLine("FETC?");
                double[] volEffective = _dmmSession.FormattedIO.ReadLineListOfDouble();

                ret = AngleErrorTest_MeasureCalc(volEffective);
            }
            catch (Exception e)
            {
                ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(e.Message);
                log.Error(e.StackTrace);
                return ret;
            }

            return ret;
        }

        private bool AngleErrorTest_DmmOpen()
        {
            try
            {
                // The cast requires a message-based resource; if the cast or the open throws, the
                // method returns false.
                _dmmSession = (Ivi.Visa.IMessageBasedSession)Ivi.Visa.GlobalResourceManager.Open(VisaAddress);
            }
            catch (Exception e)
            {
                ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(e.Message);
                log.Error(e.StackTrace);
                return false;
            }
            try
            {
                _dmmSession.TimeoutMilliseconds = MeasureTimeout_sec * 1000;
                // Reset, then set up an AC voltage measurement on the 1 V range with the 200
                // bandwidth setting, a frequency secondary reading, one trigger and timer-paced
                // sampling.
                _dmmSession.FormattedIO.WriteLine("*RST;*CLS");
                _dmmSession.FormattedIO.WriteLine("DISP OFF");
                _dmmSession.FormattedIO.WriteLine("CONF:VOLT:AC 1");
                _dmmSession.FormattedIO.WriteLine("VOLT:AC:BAND 200");
                _dmmSession.FormattedIO.WriteLine("VOLT:AC:SEC \"FREQ\"");
                _dmmSession.FormattedIO.WriteLine("TRIG:COUN 1");

                double samplingTime = MeasureSamplingTime_msec / 1000.0;
                _dmmSession.FormattedIO.WriteLine("SAMP:SOUR TIM");
                _dmmSession.FormattedIO.WriteLine("SAMP:TIM " + samplingTime.ToString());
                _dmmSession.FormattedIO.WriteLine("SAMP:COUN " + MeasureSamplingNum.ToString());
                // Waits for the signal to settle, then arms the first acquisition.
                Thread.Sleep(MeasureStableTime_msec);
                _dmmSession.FormattedIO.WriteLine("INIT");
            }
            catch (Exception e)
            {
                ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(e.Message);
                log.Error(e.StackTrace);
                // The session opened above is closed when configuration fails.
                AngleErrorTest_DmmClose();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resets the meter and re-arms it, ignoring any error, then disposes the session.
        /// </summary>
        private void AngleErrorTest_DmmClose()
        {
            try
            {
                _dmmSession.FormattedIO.WriteLine("*RST;*CLS");
                Thread.Sleep(MeasureStableTime_msec);
                _dmmSession.FormattedIO.WriteLine("INIT");
            }
            catch
            {

            }

            _dmmSession.Dispose();
        }

        /// <summary>
        /// Turns the swing of the readings into degrees: the ratio (max−min)/(max+min) is treated
        /// as radians. For example, max 1.05 and min 0.95 give 0.1/2.0 = 0.05, and 0.05 × 360/(2π)
        /// ≈ 2.86 degrees.
        /// </summary>
        private double AngleErrorTest_MeasureCalc(double[] volEffective)
        {
            double max = volEffective.Max();
            double min = volEffective.Min();
            double ampDiff = max - min;
            double ampSum = max + min;
            return ampDiff / ampSum * 360.0 / (2.0 * Math.PI);
        }

        /// <summary>
        /// true writes 3 and false writes 2 to address 2001, with 0 to address 2080 in both cases.
        /// It then saves to flash and resets the driver, and returns false on the first failing
        /// step.
        /// </summary>
        private bool AngleErrorTest_ChangeMode(int axis, bool modePosition)
        {
            CommManage_Result ans;

            CommManage_RwParameter[] param;
            if (modePosition)
            {
                param = new[]
                {
                    new CommManage_RwParameter() { Axis = axis, Address = 2001, Data = 3 },
                    new CommManage_RwParameter() { Axis = axis, Address = 2080, Data = 0 },
                };
            }
            else
            {
                param = new[]
                {
                    new CommManage_RwParameter() { Axis = axis, Address = 2001, Data = 2 },
                    new CommManage_RwParameter() { Axis = axis, Address = 2080, Data = 0 },
                };
            }
            ans = _commManage.CommandWrite(param);
            if(ans != CommManage_Result.Success)
            {
                return false;
            }

            var area = new CommAreaRw(axis);
            ans = area.WriteFlash();
            if(ans != CommManage_Result.Success)
            {
                return false;
            }

            _commManage.DriverReset(axis);

            return true;
        }

        /// <summary>
        /// Turns the servo on, then starts a speed command with no callbacks; it returns false if
        /// either step fails.
        /// </summary>
        private bool AngleErrorTest_CommandSpeed(int axis, double speed, double acceleration)
        {
            CommManage_Result ans;
            ans = _commManage.WriteServo(axis, true);
            if (ans != CommManage_Result.Success)
            {
                return false;
            }
            ans = _commManage.CommandAction_Speed(axis, speed, acceleration, null, null);
            if(ans != CommManage_Result.Success)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Cancels the running command and waits 300 ms before turning the servo off.
        /// </summary>
        private bool AngleErrorTest_CommandSpeedStop(int axis)
        {
            CommManage_Result ans;
            _commManage.CommandActionCancel();
            Thread.Sleep(300);
            ans = _commManage.WriteServo(axis, false);
            if (ans != CommManage_Result.Success)
            {
                return false;
            }
            return true;
        }

        private bool AngleErrorTest_CsigConfig(int axis, int csigShift, int csigAmp, int csigCcgsl)
        {
            CommManage_Result ans;

            var param1 = new[]
            {
                new CommManage_RwParameter() { Axis = axis, Address = (int)ParamManage.InfoAddress.CorrectionSigPhase, Data = csigShift },
                new CommManage_RwParameter() { Axis = axis, Address = (int)ParamManage.InfoAddress.CorrectionAmp, Data = csigAmp },
                new CommManage_RwParameter() { Axis = axis, Address = (int)ParamManage.InfoAddress.CorrectionGain, Data = csigCcgsl },
            };
            ans = _commManage.CommandWrite(param1);
            if (ans != CommManage_Result.Success)
            {
                return false;
            }

            // Address 2096 is set to 0 in a separate write, after the three correction values are
            // written.
            var param2 = new[]
            {
                new CommManage_RwParameter() { Axis = axis, Address = 2096, Data = 0 },
            };
            ans = _commManage.CommandWrite(param2);
            if (ans != CommManage_Result.Success)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overwrites the file as UTF-8 CSV using invariant culture. An IOException returns false
        /// without logging; any other exception is logged first.
        /// </summary>
        private bool OutputFile(string filename)
        {
            try
            {
                using (var writer = new StreamWriter(filename, false, Encoding.UTF8))
                using (var csvWriter = new CsvWriter(writer, CultureInfo.InvariantCulture))
                {
                    csvWriter.WriteRecords(_angleErrorTest);
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (Exception e)
            {
                ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(e.Message);
                log.Error(e.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Besides building the status text, this refreshes TimeMsg on every call. For ending
        /// statuses it stops the clock and clears IsRun, and on success it also builds ResultMsg.
        /// </summary>
        private string AngleErrorTest_GetStatusMsg(AngleErrorTestStatus status, CommManage_Result result)
        {
            TimeSpan time = _stopWatch.Elapsed;
            // Uses the Minutes and Seconds components, so 65 min 7 s shows as 05:07.
            TimeMsg = "経過時間 :   " + String.Format("{0:00}:{1:00}", time.Minutes, time.Seconds);
            if (status == AngleErrorTestStatus.Init)
            {
                ResultMsg = "-";
                return "ステータス : -";
            }

            if (status == AngleErrorTestStatus.Run)
            {
                return "ステータス ： 実行中 ( " + _patName + " )";
            }

            _stopWatch.Stop();
            IsRun = false;
            if (status == AngleErrorTestStatus.Cancel)
            {
                return "ステータス ： キャンセル";
            }
            else if (status == AngleErrorTestStatus.ErrorServoOn)
            {
                return "ステータス : 失敗 (サーボOFFしてください)";
            }
            else if (status == AngleErrorTestStatus.ErrorDmm)
            {
                return "ステータス： 失敗 (計測機器)";
            }
            else if (status == AngleErrorTestStatus.ErrorFile)
            {
                return "ステータス： 失敗 (ファイル書き込み)";
            }
            else if (result != CommManage_Result.Success)
            {
                // A failed comm result is shown by its enum name.
                return "ステータス : " + result.ToString();
            }
            else
            {
                ResultMsg = AngleErrorTest_MakeResultMsg();
                return "ステータス : 完了";
            }
        }

        /// <summary>
        /// Reads rows 1.._shortAdjust_I as short results and the rows after them as full results,
        /// so it relies on one row per finished round in order.
        /// </summary>
        private string AngleErrorTest_MakeResultMsg()
        {
            string judge = "OK";

            double before = _angleErrorTest[0].AngleError;
            double beforeMin = double.MaxValue;
            double beforeMax = double.MinValue;
            double afterMin = double.MaxValue;
            double afterMax = double.MinValue;

            if (_shortAdjust_I != 0)
            {
                for (int i = 1; i <= _shortAdjust_I; i++)
                {
                    double angleError = _angleErrorTest[i].AngleError;
                    if(beforeMin > angleError)
                    {
                        beforeMin = angleError;
                    }
                    if(beforeMax < angleError)
                    {
                        beforeMax = angleError;
                    }
                    // beforeMax is a running maximum, so one value above the threshold makes the
                    // result NG. With threshold 4, errors 3.1, 4.5 and 2.0 give NG.
                    if (beforeMax > _threshold_ShortAdjust)
                    {
                        judge = "NG";
                    }
                }
            }

            if (_fullAdjust_I != 0)
            {
                // Full rows start right after the short rows; with 3 short rounds, the first full
                // row is at index 4.
                int baseIndex = _shortAdjust_I;
                for (int i = 1; i <= _fullAdjust_I; i++)
                {
                    double angleError = _angleErrorTest[baseIndex + i].AngleError;
                    if (afterMin > angleError)
                    {
                        afterMin = angleError;
                    }
                    if (afterMax < angleError)
                    {
                        afterMax = angleError;
                    }
                    if (afterMax > _threshold_FullAdjust)
                    {
                        judge = "NG";
                    }
                }
            }

            DateTime date = DateTime.Now;
            string ret = "";
            ret += "検査日時" + StringTab + date.ToString("yyyy/MM/dd HH:mm") + Environment.NewLine;
            ret += "出荷判定" + StringTab + judge + Environment.NewLine;
            ret += "電気角誤差" + Environment.NewLine;
            // before is the baseline row measured with all correction values 0.
            ret += "  補正無し" + StringTab + string.Format("{0:f2}", before);
            if (_shortAdjust_I != 0)
            {
                ret += Environment.NewLine;
                ret += "  簡易補正 最小" + StringTab + string.Format("{0:f2}", beforeMin) + Environment.NewLine;
                ret += "  簡易補正 最大" + StringTab + string.Format("{0:f2}", beforeMax);
            }
            if (_fullAdjust_I != 0)
            {
                ret += Environment.NewLine;
                ret += "  詳細補正 最小" + StringTab + string.Format("{0:f2}", afterMin) + Environment.NewLine;
                ret += "  詳細補正 最大" + StringTab + string.Format("{0:f2}", afterMax);
            }
            return ret;
        }

        private void AngleErrorTest_MsgInit()
        {
            RunMsg = AngleErrorTest_GetStatusMsg(AngleErrorTestStatus.Init, CommManage_Result.Success);
        }

        /// <summary>
        /// Reads how many search points exist from address 3020. For each point it writes the index
        /// to 2100, then reads that point's five values. A count of 0 adds nothing.
        /// </summary>
        CommManage_Result FullAdjust_SearchData_Get(int axis, string patName)
        {
            CommManage_Result result;

            // 探索データ個数
            CommManage_RwParameter[] readParam = new[]
            {
                new CommManage_RwParameter() { Axis = axis, Address = 3020 },
            };
            result = _commManage.CommandRead(readParam);
            if (result != CommManage_Result.Success)
            {
                return result;
            }

            int num = (int)readParam[0].Data;
            CommManage_RwParameter[] writeParam;
            for (int i = 0; i < num; i++)
            {
                // 探索データ参照アドレス指定
                writeParam = new[]
                {
                    new CommManage_RwParameter() { Axis = axis, Address = 2100, Data =  i },
                };
                result = _commManage.CommandWrite(writeParam);
                if (result != CommManage_Result.Success)
                {
                    return result;
                }

                readParam = new[]
                {
                    new CommManage_RwParameter() { Axis = axis, Address = 3021 },
                    new CommManage_RwParameter() { Axis = axis, Address = 3022 },
                    new CommManage_RwParameter() { Axis = axis, Address = 3023 },
                    new CommManage_RwParameter() { Axis = axis, Address = 3238 },
                    new CommManage_RwParameter() { Axis = axis, Address = 3240 },
                };
                result = _commManage.CommandRead(readParam);
                if (result != CommManage_Result.Success)
                {
                    return result;
                }

                // Address 3021 equal to 1 is labelled 位相; any other value is labelled 振幅.
                var searchPoint = new FullAdjust_FileOut_CsvElement()
                {
                    Pattern = patName,
                    SearchMethod = ((int)readParam[0].Data == 1) ? "位相" : "振幅",
                    CsigShift = (int)readParam[1].Data,
                    CsigAmp = (int)readParam[2].Data,
                    SpeedMin = readParam[3].Data,
                    SpeedMax = readParam[4].Data,
                };
                _fullAdjust_SearchData.Add(searchPoint);
            }

            return CommManage_Result.Success;
        }
        /// <summary>
        /// Same write and error rules as OutputFile, applied to the search points.
        /// </summary>
        bool FullAdjust_SearchData_OutFile(string filename)
        {
            try
            {
                using (var writer = new StreamWriter(filename, false, Encoding.UTF8))
                using (var csvWriter = new CsvWriter(writer, CultureInfo.InvariantCulture))
                {
                    csvWriter.WriteRecords(_fullAdjust_SearchData);
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (Exception e)
            {
                ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(e.Message);
                log.Error(e.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// CSV row for one full-adjust search point; Index sets the column order and Name the
        /// header text.
        /// </summary>
        public class FullAdjust_FileOut_CsvElement
        {
            [Index(0)]
            [Name("パタン名")]
            public string Pattern { get; set; }

            [Index(1)]
            [Name("探索方法")]
            public string SearchMethod { get; set; }

            [Index(2)]
            [Name("補正信号の位相")]
            public int CsigShift { get; set; }

            [Index(3)]
            [Name("補正信号の振幅")]
            public int CsigAmp { get; set; }

            /// <summary>
            /// Read as doubles straight from the parameter data, without an int cast.
            /// </summary>
            [Index(4)]
            [Name("電気角検出速度Min")]
            public double SpeedMin { get; set; }

            [Index(5)]
            [Name("電気角検出速度Max")]
            public double SpeedMax { get; set; }
        }

    }

}
