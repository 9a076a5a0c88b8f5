/*
 * Runs a test screen for one selected axis: it toggles the servo, performs an origin setting,
 * moves to a commanded position, writes a stop setting and reads back a computed work position.
 * Each button command calls a private method that first asks the alarm manager for a pre-action
 * check and then sends requests through the communication manager. Origin setting, positioning and
 * the stop write finish in callbacks that update the bound status text. Origin setting and
 * positioning keep running flags, so pressing the same button again cancels instead of starting.
 * Changing AxisSelected resets every status text and measured value.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Timers;
using MotorSupport.ViewModel;
using MotorSupport.Comm;
using MotorSupport.Param;
using MotorSupport.Common;
using System.Collections.ObjectModel;
using static MotorSupport.Comm.CommManage;

namespace MotorSupport.TestRun
{
    public class AbsoEmulationTestVM : ViewModelBase
    {
        #region プロパティ
        // コマンド: サーボON/OFF
        public ICommand Buttom_Servo { get; private set; }
        /// <summary>
        /// Starts at -1, so assigning the first item's Id in the constructor runs the setter's full
        /// reset, unless that Id is itself -1.
        /// </summary>
        private int _axisSelected = -1;
        // コマンド: 原点設定
        public ICommand Buttom_SetOrigin { get; private set; }
        // コマンド: 位置指令動作
        public ICommand Buttom_PtpRun { get; private set; }
        // コマンド: 保存停止
        public ICommand Buttom_WriteStop { get; private set; }
        // コマンド: 位置情報読み出し
        public ICommand Buttom_ReadLocationAfter { get; private set; }
        // 軸リスト
        public ObservableCollection<ParamManage_AxisItem> AxisSource { get; private set; }
        // 軸選択
        public int AxisSelected
        {
            get
            {
                return _axisSelected;
            }
            set
            {
                // Assigning the axis that is already selected returns here, so status texts and
                // measured values are only cleared on a real change.
                if (_axisSelected == value)
                    return;
                _axisSelected = value;
                OnPropertyChanged("AxisSelected");

                // 選択軸の値を再設定
                ServoOnParam = _paramManage.GetServoOnParam(AxisSelected);

                // Description and units come from the axis's machinery info; OperationDistance,
                // OperationMaxSpeed and the other entered values keep whatever the user typed.
                MachineryParam machineryInfo = _paramManage.GetMachineryInfo(AxisSelected);
                // 装置名
                MachineryName = machineryInfo.Description;
                // 動作距離(単位)
                OperationDistance_Unit = machineryInfo.DistanceUnit;
                // 動作速度(単位)
                OperationMaxSpeed_Unit = machineryInfo.SpeedUnit;
                // 電源投入
                ServoMsg = _commManage.GetServoMsg(AxisSelected);
                // 原点設定
                OriginReturnMsg = GetOriginReturnMsg(OriginReturnStatus.Init);                
                // 位置指令動作
                PtpTestMsg = GetPtpTestMsg(PtpTestStatus.Init);
                // 保存停止
                WriteStopMsg = GetWriteStopMsg(AbsoWriteStopStatus.Init);
                // 位置情報読み出し
                ReadLocationAfterMsg = GetReadLocationMsg(AbsoReadLocationStatus.Init);
                // 停止前動作量
                CalcLocationBefore = 0d;
                // 停止後動作量
                CalcLocationAfter = 0d;
                // 動作開始時位置
                StartLocation = 0d;
                // 動作終了時位置
                EndLocation = 0d;
            }
        }
        // 装置名
        private string _machineryName;
        public string MachineryName
        {
            get
            {
                return _machineryName;
            }
            // Set only by the AxisSelected setter, from the selected axis's machinery description.
            private set
            {
                SetProperty(ref _machineryName, value, "MachineryName");
            }
        }
        // 保存停止時間値
        private double _saveStopWaitTime = 100d;
        /// <summary>
        /// Sent as the data for address 2106 by WriteStop; the default of 100 stays until the user
        /// edits it.
        /// </summary>
        public double SaveStopWaitTime
        {
            get { return _saveStopWaitTime; }
            set { SetProperty(ref _saveStopWaitTime, value, "SaveStopWaitTime"); }
        }
        // 動作距離値
        private double _operationDistance = 30d;
        /// <summary>
        /// Target for RunPtp: used as is for an absolute designation, or added to the start
        /// location for a relative one. Unlike OperationMaxSpeed, it does not go through a unit
        /// conversion.
        /// </summary>
        public double OperationDistance
        {
            get { return _operationDistance; }
            set { SetProperty(ref _operationDistance, value, "OperationDistance"); }
        }
        // 動作距離の単位
        private string _operationDistance_Unit = "[-]";
        /// <summary>
        /// Shows "[-]" until an axis is selected, then takes the unit from that axis's machinery
        /// info.
        /// </summary>
        public string OperationDistance_Unit
        {
            get { return _operationDistance_Unit; }
            private set { SetProperty(ref _operationDistance_Unit, value, "OperationDistance_Unit"); }
        }
        // 動作最大速度値
        private double _operationMaxSpeed = 10;
        /// <summary>
        /// Converted to internal units for the selected axis by ChangeMachinerySpeed_ToInside
        /// before it is written with WritePtpConfig.
        /// </summary>
        public double OperationMaxSpeed
        {
            get { return _operationMaxSpeed; }
            set { SetProperty(ref _operationMaxSpeed, value, "OperationMaxSpeed"); }
        }
        // 動作最大速度の単位
        private string _operationMaxSpeed_Unit = "[-]";
        public string OperationMaxSpeed_Unit
        {
            get { return _operationMaxSpeed_Unit; }
            private set { SetProperty(ref _operationMaxSpeed_Unit, value, "OperationMaxSpeed_Unit"); }
        }
        // 動作加減時間
        private double _operationAccelerationTime = 30;
        /// <summary>
        /// Passed to WritePtpConfig without conversion, alongside the converted speed.
        /// </summary>
        public double OperationAccelerationTime
        {
            get { return _operationAccelerationTime; }
            set { SetProperty(ref _operationAccelerationTime, value, "OperationAccelerationTime"); }
        }
        // コンボボックス: 座標指定
        public ObservableCollection<ComboBoxBase> DistanceDesignationSource { get; private set; }
        private int _distanceDesignationSelected;
        /// <summary>
        /// RunPtp tests only for 0, which is the first entry and means an absolute target; any
        /// other value means a relative one.
        /// </summary>
        public int DistanceDesignationSelected
        {
            get
            {
                return _distanceDesignationSelected;
            }
            set
            {
                SetProperty(ref _distanceDesignationSelected, value, "DistanceDesignationSelected");
            }
        }
        // サーボON確認欄
        private MotorParam _servoOnParam;
        /// <summary>
        /// Fetched again for each axis. After a servo toggle, SetServo reads its Data and treats 0
        /// as servo off, which returns all four status texts to their initial text.
        /// </summary>
        public MotorParam ServoOnParam
        {
            get
            {
                return _servoOnParam;
            }
            private set
            {
                SetProperty(ref _servoOnParam, value, "ServoOnParam");
            }
        }
        // 電源投入表示欄
        private string _servoMsg;
        /// <summary>
        /// Refreshed on an axis change, after a successful servo toggle and after each successful
        /// ReadLocation.
        /// </summary>
        public string ServoMsg
        {
            get
            {
                return _servoMsg;
            }
            private set
            {
                SetProperty(ref _servoMsg, value, "ServoMsg");
            }
        }
        // 原点設定: 実行中フラグ
        private bool _originReturnRunning = false;
        /// <summary>
        /// True from just before the origin command is sent until the callback runs, the send fails
        /// or a cancel is pressed. SetOrigin and SetServo read it to decide whether a press
        /// cancels.
        /// </summary>
        public bool OriginReturnRunning
        {
            get
            {
                return _originReturnRunning;
            }
            private set
            {
                SetProperty(ref _originReturnRunning, value, "OriginReturnRunning");
            }
        }
        // 原点設定: 表示欄
        private string _originReturnMsg;
        public string OriginReturnMsg
        {
            get
            {
                return _originReturnMsg;
            }
            private set
            {
                SetProperty(ref _originReturnMsg, value, "OriginReturnMsg");
            }
        }

        // 位置指令動作: 実行中フラグ
        private bool _ptpTestRuning = false;
        /// <summary>
        /// True only after the config write and the start read succeed. It is cleared by the
        /// callback, a send failure, or a cancel from RunPtp or SetServo.
        /// </summary>
        public bool PtpTestRunning
        {
            get
            {
                return _ptpTestRuning;
            }
            private set
            {
                SetProperty(ref _ptpTestRuning, value, "PtpTestRunning");
            }
        }
        // 位置指令動作: 表示欄
        private string _ptpTestMsg;
        public string PtpTestMsg
        {
            get
            {
                return _ptpTestMsg;
            }
            private set
            {
                SetProperty(ref _ptpTestMsg, value, "PtpTestMsg");
            }
        }
        // 位置指令動作: 開始位置
        private double _startLocation = 0;
        /// <summary>
        /// Location read just before the move. It is zeroed when that read fails and when the axis
        /// changes.
        /// </summary>
        public double StartLocation
        {
            get
            {
                return _startLocation;
            }
            private set
            {
                SetProperty(ref _startLocation, value, "StartLocation");
            }
        }
        // 位置指令動作: 終了位置
        private double _endLocation = 0;
        /// <summary>
        /// Location read after a successful move. It is 0 after a cancel, after a failed move and
        /// when the end read fails.
        /// </summary>
        public double EndLocation
        {
            get
            {
                return _endLocation;
            }
            private set
            {
                SetProperty(ref _endLocation, value, "EndLocation");
            }
        }

        // 保存停止: 表示欄
        private string _writeStopMsg;
        /// <summary>
        /// Reset to its initial text at the start of each WriteStop, then set from the send result
        /// or from the callback.
        /// </summary>
        public string WriteStopMsg
        {
            get
            {
                return _writeStopMsg;
            }
            private set
            {
                SetProperty(ref _writeStopMsg, value, "WriteStopMsg");
            }
        }
        // 保存停止: 停止前動作量
        private double _calcLocationBefore = 0;
        /// <summary>
        /// Work position computed after the stop write completes. It keeps its previous value when
        /// the write or the read fails.
        /// </summary>
        public double CalcLocationBefore
        {
            get
            {
                return _calcLocationBefore;
            }
            private set
            {
                SetProperty(ref _calcLocationBefore, value, "CalcLocationBefore");
            }
        }

        // 位置情報読み出し: 表示欄
        private string _readLocationAfterMsg;
        /// <summary>
        /// Takes the message that ReadLocation returns through its out parameter.
        /// </summary>
        public string ReadLocationAfterMsg
        {
            get
            {
                return _readLocationAfterMsg;
            }
            private set
            {
                SetProperty(ref _readLocationAfterMsg, value, "ReadLocationAfterMsg");
            }
        }
        // 位置情報読み出し: 停止後動作量
        private double _calcLocationAfter = 0;
        /// <summary>
        /// Work position from the read button. It becomes 0 when the read fails, because
        /// ReadLocation zeroes its out value before any step.
        /// </summary>
        public double CalcLocationAfter
        {
            get
            {
                return _calcLocationAfter;
            }
            private set
            {
                SetProperty(ref _calcLocationAfter, value, "CalcLocationAfter");
            }
        }
        #endregion

        #region 変数

        // 以下の5つの状態取得を使用
        // 原点設定
        private enum OriginReturnStatus { Init, Start, Finish, Error };
        // 位置指令動作
        private enum PtpTestStatus { Init, Start, Stop, Finish, Error };
        // 保存停止
        private enum AbsoWriteStopStatus { Init, Finish, WriteError, ReadError };
        // 位置情報読み出し
        private enum AbsoReadLocationStatus { Init, Finish, Error };
        // 位置情報読み出し
        private enum AbsoReadLocation_Result { Success, Error };

        /// <summary>
        /// Both managers are fetched once, through GetInstance, when the view model is created.
        /// They serve every command on whichever axis is selected at the time.
        /// </summary>
        private readonly CommManage _commManage = CommManage.GetInstance();
        private readonly ParamManage _paramManage = ParamManage.GetInstance();

        #endregion

        /// <summary>
        /// Binds each button command to its private method, loads the axis list and selects its
        /// first item, then sets the initial status texts and the distance designation list.
        /// </summary>
        public AbsoEmulationTestVM()
        {
            // コマンドにメソッドを紐づけ
            Buttom_Servo = CreateCommand((v) =>
            {
                SetServo();
            });
            Buttom_SetOrigin = CreateCommand((v) =>
            {
                SetOrigin();
            });
            Buttom_PtpRun = CreateCommand((v) =>
            {
                RunPtp();
            });
            Buttom_WriteStop = CreateCommand((v) =>
            {
                WriteStop();
            });
            Buttom_ReadLocationAfter = CreateCommand((v) =>
            {
                ReadLocationAfter();
            });
            // 軸セット
            AxisSource = _paramManage.GetAxisItems();
            // Needs at least one axis item; an empty list throws on index 0. The assignments below
            // repeat part of the setter's reset, so they still apply if the setter returned early
            // because the Id was -1.
            AxisSelected = AxisSource[0].Id;
            // 原点確認の内容を取得
            ServoOnParam = _paramManage.GetServoOnParam(AxisSelected);
            // サーボ状態
            ServoMsg = _commManage.GetServoMsg(AxisSelected);
            // 原点設定
            OriginReturnMsg = GetOriginReturnMsg(OriginReturnStatus.Init);
            // 位置指令動作
            PtpTestMsg = GetPtpTestMsg(PtpTestStatus.Init);
            // 保存停止
            WriteStopMsg = GetWriteStopMsg(AbsoWriteStopStatus.Init);
            // 位置情報読み出し
            ReadLocationAfterMsg = GetReadLocationMsg(AbsoReadLocationStatus.Init);
            // 停止前動作量
            CalcLocationBefore = 0d;
            // 停止後動作量
            CalcLocationAfter = 0d;
            // 座標指定
            DistanceDesignationSource = new ObservableCollection<ComboBoxBase>(){new ComboBoxBase() { Id = 0, Description = "絶対量"},
                                                                  new ComboBoxBase() { Id = 1, Description = "相対量"},};
            // Starts on Id 0, which RunPtp treats as an absolute target.
            DistanceDesignationSelected = DistanceDesignationSource[0].Id;
        }

        // サーボON
        private void SetServo()
        {
            // Toggles the servo. If an origin setting or a move is running, it is cancelled first,
            // both flags are cleared, the thread blocks for 300 ms and the pre-action check is
            // skipped. Otherwise, a failed check returns without toggling.
            CommManage_Result ret;

            // 実行中の場合は、実行中のコマンド強制中止
            if (OriginReturnRunning || PtpTestRunning)
            {
                _commManage.CommandActionCancel();
                OriginReturnRunning = false;
                PtpTestRunning = false;
                Thread.Sleep(300);
            }
            else
            {
                // 通信開始前チェック
                bool rt = AlarmManage.GetInstance().Check_ActionBefore(
                                                     AxisSelected,
                                                     AlarmManage_CheckBasic.Servo,
                                                     AlarmManage_CheckMode.Non,
                                                     AlarmManage_CheckServo.Non);
                if (!rt)
                {
                    return;
                }
            }

            // If the send fails, the comm error sequence runs and ServoMsg keeps its old text. On
            // success, ServoMsg is refreshed from the communication manager.
            ret = _commManage.ToggleServo(AxisSelected);
            if (ret != CommManage_Result.Success)
            {
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
            }
            else
            {
                ServoMsg = _commManage.GetServoMsg(AxisSelected);
            }

            // サーボOFFの場合は、各モード状態を初期へ
            if (ServoOnParam.Data == 0)
            {
                // 原点設定
                OriginReturnMsg = GetOriginReturnMsg(OriginReturnStatus.Init);
                // 位置指令動作
                PtpTestMsg = GetPtpTestMsg(PtpTestStatus.Init);
                // 保存停止
                WriteStopMsg = GetWriteStopMsg(AbsoWriteStopStatus.Init);
                // 位置情報読み出し
                ReadLocationAfterMsg = GetReadLocationMsg(AbsoReadLocationStatus.Init);
            }
        }

        // 原点設定
        private void SetOrigin()
        {
            // 実行中の場合は、実行中のコマンド強制中止
            if (OriginReturnRunning)
            {
                // Pressing the button while the origin setting runs sends a cancel and clears the
                // flag. The status text is not changed here.
                _commManage.CommandActionCancel();
                OriginReturnRunning = false;
            }
            else
            {
                // 通信開始前チェック
                bool rt = AlarmManage.GetInstance().Check_ActionBefore(
                                                     AxisSelected,
                                                     AlarmManage_CheckBasic.Ready,
                                                     AlarmManage_CheckMode.Position,
                                                     AlarmManage_CheckServo.ServoOn);
                // A failed check returns without touching the status text or the flag.
                if (!rt)
                {
                    return;
                }

                // The running text and flag are set before sending. A send failure below reverts
                // both and shows the failure text.
                OriginReturnMsg = GetOriginReturnMsg(OriginReturnStatus.Start);
                OriginReturnRunning = true;

                // Fixed origin-return settings. Only the speed goes through the per-axis
                // conversion to internal units; the other values are sent as written.
                CommManage_OriginReturnParameter parameter = new CommManage_OriginReturnParameter()
                {
                    OriginReturnMethod = 2,
                    Speed = _paramManage.ChangeMachinerySpeed_ToInside(20, AxisSelected),
                    OverDistance = 360,
                    CurrentLimitRatio = 50,
                    DetectedTime = 10,
                    DetectedRange = 10
                };
                // The return value is treated as the send result. The outcome of the origin
                // setting itself arrives in OriginReturnCallback.
                var ret = _commManage.CommandActionOriginReturn(AxisSelected, parameter, OriginReturnCallback);
                // コマンド送信失敗
                if (ret != CommManage_Result.Success)
                {
                    OriginReturnMsg = GetOriginReturnMsg(OriginReturnStatus.Error);
                    OriginReturnRunning = false;
                    AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                    return;
                }
            }
        }
        /// <summary>
        /// For every result, this first clears the flag and cancels custom errors. A Cancel shows
        /// failure and runs the after-action check. Any other non-success shows failure and runs
        /// the comm error sequence. Success runs the after-action check, then shows failure for a
        /// negative location and completion otherwise: Success with -0.5 ends as failure, with 0 as
        /// completed. It uses AxisSelected as it is when the callback runs.
        /// </summary>
        private void OriginReturnCallback(CommManage_Result result, double location)
        {
            // アラーム系チェック
            OriginReturnRunning = false;
            //  カスタムエラーの場合は強制でカスタムエラー解除
            AlarmManage.GetInstance().CustomErrorCancel(AxisSelected, 1);

            // コマンド実行結果確認
            if (result == CommManage_Result.Cancel)
            {
                // 原点設定解除
                OriginReturnMsg = GetOriginReturnMsg(OriginReturnStatus.Error);

                // 動作停止後確認
                AlarmManage.GetInstance().Check_ActionAfter();
                return;
            }
            else if (result != CommManage_Result.Success)
            {
                // 原点設定解除
                OriginReturnMsg = GetOriginReturnMsg(OriginReturnStatus.Error);

                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                return;
            }

            // 動作停止後確認
            AlarmManage.GetInstance().Check_ActionAfter();

            // エラーチェック（臨時）
            if (location < 0) // ワーク原点
            {
                // Reached only after a successful command and the after-action check, so a
                // negative location is the only reason left for failure here.
                OriginReturnMsg = GetOriginReturnMsg(OriginReturnStatus.Error);
                return;
            }

            // 正常処理
            OriginReturnMsg = GetOriginReturnMsg(OriginReturnStatus.Finish);
        }

        // 位置指令動作
        private void RunPtp()
        {
            // 実行中の場合は、実行中のコマンド強制中止
            if (PtpTestRunning)
            {
                // Pressing the button during a move sends a cancel and clears the running flag.
                // The status text is not changed here.
                _commManage.CommandActionCancel();
                PtpTestRunning = false;
            }
            else
            {
                // 通信開始前チェック
                bool rt = AlarmManage.GetInstance().Check_ActionBefore(
                                                     AxisSelected,
                                                     AlarmManage_CheckBasic.Ready,
                                                     AlarmManage_CheckMode.Position,
                                                     AlarmManage_CheckServo.ServoOn);
                // Unlike SetOrigin, a failed check here shows the failure text.
                if (!rt)
                {
                    PtpTestMsg = GetPtpTestMsg(PtpTestStatus.Error);
                    PtpTestRunning = false;
                    return;
                }

                var ret = new CommManage_Result();

                // 指定位置まで動作
                // 外部単位から内部単位へ変換
                double operationMaxSpeed = _paramManage.ChangeMachinerySpeed_ToInside(OperationMaxSpeed, AxisSelected);
                // Speed and acceleration time are written before the move command. A failed write
                // stops here with the failure text and the comm error sequence.
                ret = _commManage.WritePtpConfig(AxisSelected, operationMaxSpeed, OperationAccelerationTime);
                if (ret != CommManage_Result.Success)
                {
                    PtpTestMsg = GetPtpTestMsg(PtpTestStatus.Error);
                    PtpTestRunning = false;
                    AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                    return;
                }

                // The start location is read after the config write. It feeds StartLocation and,
                // for a relative designation, the target.
                ret = _commManage.ReadLocation(AxisSelected, out double startLocation);
                // コマンド送信失敗
                if (ret != CommManage_Result.Success)
                {
                    // Zeroed so that the field no longer shows a previous move's start.
                    StartLocation = 0;
                    PtpTestMsg = GetPtpTestMsg(PtpTestStatus.Error);
                    PtpTestRunning = false;
                    AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                    return;
                }
                StartLocation = startLocation;

                // 絶対移動位置が指定された座標を考慮
                //  「絶対量」選択の場合
                double targetDistance;
                // Example: a start of 12.5 and a distance of 30 give a target of 30 when absolute
                // (0) is selected, and 42.5 otherwise.
                if (DistanceDesignationSelected == 0)
                {
                    targetDistance = OperationDistance;
                }
                else // 相対量
                {
                    targetDistance = startLocation + OperationDistance;
                }

                // The running text and flag are set only now, so failures in the config write or
                // the start read never show as running.
                PtpTestMsg = GetPtpTestMsg(PtpTestStatus.Start);
                PtpTestRunning = true;

                // A send failure reverts the running state. The move's outcome arrives in
                // PtpTestCallback.
                ret = _commManage.CommandActionPtp(AxisSelected, targetDistance, PtpTestCallback);
                // コマンド送信失敗
                if (ret != CommManage_Result.Success)
                {
                    PtpTestMsg = GetPtpTestMsg(PtpTestStatus.Error);
                    PtpTestRunning = false;
                    AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                    return;
                }
            }
        }
        /// <summary>
        /// Handles the move outcome. A Cancel shows stopped and runs the after-action check. Other
        /// failures show failure and run the comm error sequence. Success reads the end location,
        /// and only if that read succeeds does it show completion and run the after-action check.
        /// Every path clears the running flag.
        /// </summary>
        private void PtpTestCallback(CommManage_Result result)
        {
            // コマンド実行結果確認
            if (result == CommManage_Result.Cancel)
            {
                // 位置指令動作停止
                EndLocation = 0;
                PtpTestMsg = GetPtpTestMsg(PtpTestStatus.Stop);
                PtpTestRunning = false;

                // 動作停止後確認
                AlarmManage.GetInstance().Check_ActionAfter();
                return;
            }
            else if (result != CommManage_Result.Success)
            {
                EndLocation = 0;
                PtpTestMsg = GetPtpTestMsg(PtpTestStatus.Error);
                PtpTestRunning = false;
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                return;
            }

            // The result parameter is reused to hold the status of the end read.
            result = _commManage.ReadLocation(AxisSelected, out double endLocation);
            // コマンド送信失敗
            if (result != CommManage_Result.Success)
            {
                EndLocation = 0;
                PtpTestMsg = GetPtpTestMsg(PtpTestStatus.Error);
                PtpTestRunning = false;
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                return;
            }
            EndLocation = endLocation;

            PtpTestMsg = GetPtpTestMsg(PtpTestStatus.Finish);
            PtpTestRunning = false;

            // 動作停止後確認
            AlarmManage.GetInstance().Check_ActionAfter();
        }

        // 保存停止
        private void WriteStop()
        {
            // 初期化
            WriteStopMsg = GetWriteStopMsg(AbsoWriteStopStatus.Init);

            // 通信開始前チェック
            bool rt = AlarmManage.GetInstance().Check_ActionBefore(
                                                 AxisSelected,
                                                 AlarmManage_CheckBasic.Non,
                                                 AlarmManage_CheckMode.Position,
                                                 AlarmManage_CheckServo.Non);
            // This check covers only the mode (Position), with the basic and servo checks set to
            // Non. A failure shows the write-error text.
            if (!rt)
            {
                WriteStopMsg = GetWriteStopMsg(AbsoWriteStopStatus.WriteError);
                return;
            }

            // One request writes both entries: address 2106 gets SaveStopWaitTime and address 4
            // gets 0.
            var writeParam = new CommManage_RwParameter[]
            {
                new CommManage_RwParameter()
                {
                    Axis = AxisSelected,
                    Address = 2106,  //  保存停止待ち時間
                    Data = SaveStopWaitTime,
                },
                new CommManage_RwParameter()
                {
                    Axis = AxisSelected,
                    Address = 4,  //  偏心量
                    Data = 0,
                },
            };
            // A send failure runs the error sequence and shows the write-error text. Otherwise the
            // status stays at its reset text until WriteStopCallback runs.
            CommManage_Result ret = _commManage.CommandWrite(
                writeParam,
                WriteStopCallback,
                false);

            // コマンド送信失敗
            if (ret != CommManage_Result.Success)
            {
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                WriteStopMsg = GetWriteStopMsg(AbsoWriteStopStatus.WriteError);
                return;
            }
        }
        /// <summary>
        /// After a successful write, reads the work position and stores it in CalcLocationBefore. A
        /// failed write shows the write-error text and a failed read shows the read-error text,
        /// leaving CalcLocationBefore unchanged. The message from ReadLocation is discarded here.
        /// </summary>
        private void WriteStopCallback(CommManage_Result result)
        {
            // アラーム系チェック
            if (result != CommManage_Result.Success)
            {
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                WriteStopMsg = GetWriteStopMsg(AbsoWriteStopStatus.WriteError);
                return;
            }

            // 位置情報読み出し
            if (ReadLocation(out double location, out string msg) != AbsoReadLocation_Result.Success)
            {
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                WriteStopMsg = GetWriteStopMsg(AbsoWriteStopStatus.ReadError);
                return;
            }

            // 計算結果格納
            CalcLocationBefore = location;
            // 完了表示
            WriteStopMsg = GetWriteStopMsg(AbsoWriteStopStatus.Finish);
        }

        // 位置情報読み出し
        private void ReadLocationAfter()
        {
            // 位置情報読み出し
            ReadLocation(out double location, out string msg);
            // 計算結果格納
            CalcLocationAfter = location;
            // 計算結果格納
            ReadLocationAfterMsg = msg;
        }
        /// <summary>
        /// Reads the work position for the selected axis in three steps: the pre-check, a write of
        /// 1 to address 2067, then one read of four addresses. Both out values are set first, so
        /// every early return yields location 0 with the error text.
        /// </summary>
        private AbsoReadLocation_Result ReadLocation(out double location, out string msg)
        {
            // 初期化
            msg = GetReadLocationMsg(AbsoReadLocationStatus.Init);
            location = 0;

            // 通信開始前チェック
            bool rt = AlarmManage.GetInstance().Check_ActionBefore(
                                                 AxisSelected,
                                                 AlarmManage_CheckBasic.Non,
                                                 AlarmManage_CheckMode.Non,
                                                 AlarmManage_CheckServo.Non);
            if (!rt)
            {
                msg = GetReadLocationMsg(AbsoReadLocationStatus.Error);
                return AbsoReadLocation_Result.Error;
            }
            // コマンドライブラリにて、監視データの取込を実行
            CommManage_Result ret = _commManage.CommandWrite(new CommManage_RwParameter[]
            {
                new CommManage_RwParameter()
                {
                    Axis = AxisSelected,
                    Address = 2067, //  監視取込
                    Data = 1
                }
            }, null, true);

            // コマンド送信失敗
            if (ret != CommManage_Result.Success)
            {
                msg = GetReadLocationMsg(AbsoReadLocationStatus.Error);
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                return AbsoReadLocation_Result.Error;
            }

            // コマンドライブラリにてパラメータ内容を読み出す
            var readParam = new CommManage_RwParameter[]
            {
                new CommManage_RwParameter()
                {
                    Axis = AxisSelected,
                    Address = 2210,  //  PPU/Rev
                },
                new CommManage_RwParameter()
                {
                    Axis = AxisSelected,
                    Address = 3214,  //  プリカウンタ
                },
                new CommManage_RwParameter()
                {
                    Axis = AxisSelected,
                    Address = 3216,  //  プリオフセット
                },
                new CommManage_RwParameter()
                {
                    Axis = AxisSelected,
                    Address = 2,  //  現在位置
                },
            };
            // The formula below reads Data back from this same array, so the entry order must
            // match its indexes: (readParam[1] − readParam[2]) × 360 ÷ (2π × readParam[0]). For
            // example, a difference of 6283.19 with readParam[0] = 1000 gives about 360.
            ret = _commManage.CommandRead(readParam, null, true);

            // コマンド送信失敗
            if (ret != CommManage_Result.Success)
            {
                msg = GetReadLocationMsg(AbsoReadLocationStatus.Error);
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                return AbsoReadLocation_Result.Error;
            }

            // ワーク位置計算
            location = ((readParam[1].Data - readParam[2].Data) * 360 / (2 * Math.PI * readParam[0].Data));

            // ServoMsg is refreshed only when the read succeeds.
            ServoMsg = _commManage.GetServoMsg(AxisSelected);

            // 位置読出し完了
            msg = GetReadLocationMsg(AbsoReadLocationStatus.Finish);
            return AbsoReadLocation_Result.Success;
        }

        // 原点設定のメッセージ
        private string GetOriginReturnMsg(OriginReturnStatus status)
        {
            // Finish has no case of its own and falls to the default completed text.
            string ret;
            switch (status)
            {
                case OriginReturnStatus.Init:
                    ret = "ステータス :  -";
                    break;

                case OriginReturnStatus.Start:
                    ret = "ステータス :  原点設定 実行中";
                    break;

                case OriginReturnStatus.Error:
                    ret = "ステータス :  原点設定 失敗";
                    break;

                default:
                    ret = "ステータス :  原点設定 完了";
                    break;
            }
            return ret;
        }

        // 位置指令動作のメッセージ
        private string GetPtpTestMsg(PtpTestStatus status)
        {
            // Finish falls to the default completed text; Stop has its own text for a cancelled
            // move.
            string ret;
            switch (status)
            {
                case PtpTestStatus.Init:
                    ret = "ステータス :  -";
                    break;

                case PtpTestStatus.Start:
                    ret = "ステータス :  位置指令動作 実行中";
                    break;

                case PtpTestStatus.Stop:
                    ret = "ステータス :  位置指令動作 停止";
                    break;

                case PtpTestStatus.Error:
                    ret = "ステータス :  位置指令動作 失敗";
                    break;

                default:
                    ret = "ステータス :  位置指令動作 完了";
                    break;
            }
            return ret;
        }

        // 保存停止のメッセージ
        private string GetWriteStopMsg(AbsoWriteStopStatus status)
        {
            // Finish falls to the default, whose completed text does not name a step.
            string ret;
            switch (status)
            {
                case AbsoWriteStopStatus.Init:
                    ret = "ステータス :  -";
                    break;

                case AbsoWriteStopStatus.WriteError:
                    ret = "ステータス :  保存停止の送付 失敗";
                    break;

                case AbsoWriteStopStatus.ReadError:
                    ret = "ステータス :  位置情報の読み出し 失敗";
                    break;

                default:
                    ret = "ステータス :  完了";
                    break;
            }
            return ret;
        }

        // 位置情報読み出しのメッセージ
        private string GetReadLocationMsg(AbsoReadLocationStatus status)
        {
            // Finish falls to the default completed text.
            string ret;
            switch (status)
            {
                case AbsoReadLocationStatus.Init:
                    ret = "ステータス :  -";
                    break;

                case AbsoReadLocationStatus.Error:
                    ret = "ステータス :  位置情報の読み出し 失敗";
                    break;

                default:
                    ret = "ステータス :  位置情報の読み出し 完了";
                    break;
            }
            return ret;
        }
    }
}
