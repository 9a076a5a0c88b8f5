/*
 * Runs the inertia estimation screen for one selected axis. It reads axis data through
 * ParamManage, talks to the drive through CommManage and makes each action depend on AlarmManage
 * checks. InertiaEstimation writes the observer frequency, then starts the estimation with
 * InertiaEstimationCallback as the completion handler. The callback turns the returned inertia
 * into a rotor inertia ratio and stores the inertia in _estimatedInertia, which
 * UpdateRotorInertiaRatio later writes to the drive, so an update depends on a finished
 * estimation. SetServo and InertiaEstimation both cancel a running estimation when pressed during
 * one.
 */
using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.Param;
using MotorSupport.ViewModel;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace MotorSupport.Adjustment
{
    public class InertiaEstimationVM : ViewModelBase
    {
        #region commnad

        /// <summary>
        /// サーボ ボタンコマンド
        /// </summary>
        public ICommand Buttom_Servo { get; private set; }

        /// <summary>
        /// イナーシャ推定 ボタンコマンド
        /// </summary>
        public ICommand Buttom_InertiaEstimation { get; private set; }

        /// <summary>
        /// イナーシャ更新 ボタンコマンド
        /// </summary>
        public ICommand Buttom_InertiaUpdate { get; private set; }

        /// <summary>
        /// ドライブ情報保存 ボタンコマンド
        /// </summary>
        public ICommand Buttom_Save { get; private set; }

        #endregion

        /// <summary>
        /// 軸No ソース
        /// </summary>
        public ObservableCollection<ParamManage_AxisItem> AxisSource { get; private set; }

        /// <summary>
        /// 軸No 選択
        /// </summary>
        private int _axisSelected = -1;
        public int AxisSelected
        {
            get { return _axisSelected; }
            set
            {
                // Returning early when the same axis is set again keeps a finished estimate from
                // being wiped by a repeated set.
                if (_axisSelected == value) return;

                _axisSelected = value;
                OnPropertyChanged("AxisSelected");

                // An estimate belongs to the axis it was made on, so it is dropped on axis change.
                EstimatedRotorInertiaRatio = 0.0;
                UpdateInertiaEnable = false;

                // Servo parameter and message are reloaded so the servo area follows the new axis
                // and not the previous one.
                ServoOnParam = _paramManage.GetServoOnParam(AxisSelected);
                ServoMsg = _commManage.GetServoMsg(AxisSelected);

                // The distance depends on the axis's 2210 value, so it is recomputed here as well
                // as whenever MotorDistance changes.
                OperationDistance = CalcOperationDistance(AxisSelected, MotorDistance, true);

                // Name and unit come from one lookup, so the two stay paired to the same axis.
                var machineryInfo = _paramManage.GetMachineryInfo(AxisSelected);
                MachineryName = machineryInfo.Description;
                OperationDistance_Unit = machineryInfo.DistanceUnit;
            }
        }

        /// <summary>
        /// 機械名
        /// </summary>
        private string _machineryName;
        public string MachineryName
        {
            get { return _machineryName; }
            private set { SetProperty(ref _machineryName, value); }
        }

        /// <summary>
        /// ロータイナーシャ比[%]
        /// </summary>
        private double _rotorInertiaRatio = 300;
        /// <summary>
        /// Sent as RotorInertiaRatio with each estimation run, and overwritten with the estimated
        /// ratio after a successful update write; it starts at 300.
        /// </summary>
        public double RotorInertiaRatio
        {
            get { return _rotorInertiaRatio; }
            set { SetProperty(ref _rotorInertiaRatio, value); }
        }

        /// <summary>
        /// モータ動作量[rev]
        /// </summary>
        private double _motorDistance = 360;
        public double MotorDistance
        {
            get { return _motorDistance; }
            set
            {
                // Unlike the SetProperty setters, this one recomputes OperationDistance on every
                // real change; e.g. 360 with a 2210 value of 10 gives 36.
                if (_motorDistance == value) return;

                _motorDistance = value;
                OnPropertyChanged("MotorDistance");

                OperationDistance = CalcOperationDistance(AxisSelected, MotorDistance, true);
            }
        }

        /// <summary>
        /// 作業者が指定する単位の動作量
        /// </summary>
        private double _operationDistance = -1;
        /// <summary>
        /// Derived only: -1 is its starting value until the constructor or a setter computes it
        /// through CalcOperationDistance.
        /// </summary>
        public double OperationDistance
        {
            get { return _operationDistance; }
            private set { SetProperty(ref _operationDistance, value); }
        }

        /// <summary>
        /// 動作量を指定する単位 ([mm] or [deg], etc...)
        /// </summary>
        private string _operationDistance_Unit = "[-]";
        public string OperationDistance_Unit
        {
            get { return _operationDistance_Unit; }
            private set { SetProperty(ref _operationDistance_Unit, value); }
        }

        /// <summary>
        /// モータ最高速度[r/min]
        /// </summary>
        private double _motorMaxSpeed = 500;
        public double MotorMaxSpeed
        {
            get { return _motorMaxSpeed; }
            set { SetProperty(ref _motorMaxSpeed, value); }
        }

        /// <summary>
        /// 動作加減速度 [r/min/s] or [r/s/s]
        /// </summary>
        private double _operationAcceleration = 10000;
        public double OperationAcceleration
        {
            get { return _operationAcceleration; }
            set { SetProperty(ref _operationAcceleration, value); }
        }

        /// <summary>
        /// 位置制御周波数[Hz]
        /// </summary>
        private double _positionControlFrequency = 20.0;
        /// <summary>
        /// The value entered here is multiplied by 10 before it goes into the estimation parameter,
        /// so 20 is sent as 200.
        /// </summary>
        public double PositionControlFrequency
        {
            get { return _positionControlFrequency; }
            set { SetProperty(ref _positionControlFrequency, value); }
        }

        /// <summary>
        /// 速度制御周波数[Hz]
        /// </summary>
        private double _speedControlFrequency = 40.0;
        public double SpeedControlFrequency
        {
            get { return _speedControlFrequency; }
            set { SetProperty(ref _speedControlFrequency, value); }
        }

        /// <summary>
        /// オブザーバ設定周波数[Hz]
        /// </summary>
        private double _observerFrequency = 80.0;
        /// <summary>
        /// Written to address 2006 at the start of each estimation run, before the estimation
        /// command itself is issued.
        /// </summary>
        public double ObserverFrequency
        {
            get { return _observerFrequency; }
            set { SetProperty(ref _observerFrequency, value); }
        }

        #region サーボ

        /// <summary>
        /// パラメータ設定
        /// </summary>
        private MotorParam _servoOnParam;
        public MotorParam ServoOnParam
        {
            get { return _servoOnParam; }
            private set { SetProperty(ref _servoOnParam, value); }
        }

        /// <summary>
        /// コマンド結果
        /// </summary>
        private string _servoMsg;
        public string ServoMsg
        {
            get { return _servoMsg; }
            private set { SetProperty(ref _servoMsg, value); }
        }

        #endregion

        #region イナーシャ推定実行

        /// <summary>
        /// イナーシャ推定実行中フラグ
        /// </summary>
        private bool _inertiaEstimationRunning = false;
        /// <summary>
        /// True from a passed precheck in InertiaEstimation until the callback, a failed write or a
        /// cancel clears it; SetServo and InertiaEstimation check it to cancel instead of starting.
        /// </summary>
        public bool InertiaEstimationRunning
        {
            get { return _inertiaEstimationRunning; }
            private set { SetProperty(ref _inertiaEstimationRunning, value); }
        }

        /// <summary>
        /// コマンド結果
        /// </summary>
        private string _inertiaEstimationMsg;
        public string InertiaEstimationMsg
        {
            get { return _inertiaEstimationMsg; }
            private set { SetProperty(ref _inertiaEstimationMsg, value); }
        }

        /// <summary>
        /// 推定されたロータイナーシャ比[%]
        /// </summary>
        private double _estimatedRotorInertiaRatio = 0.0;
        /// <summary>
        /// Reset to 0 on axis change and at each run start; set only by the callback on success,
        /// already clamped to at least 100.
        /// </summary>
        public double EstimatedRotorInertiaRatio
        {
            get { return _estimatedRotorInertiaRatio; }
            private set { SetProperty(ref _estimatedRotorInertiaRatio, value); }
        }

        /// <summary>
        /// 推定されたイナーシャ
        /// </summary>
        double _estimatedInertia = 0.0;

        #endregion

        #region イナーシャ更新

        /// <summary>
        /// コマンド結果
        /// </summary>
        private string _updateInertiaMsg;
        public string UpdateInertiaMsg
        {
            get { return _updateInertiaMsg; }
            private set { SetProperty(ref _updateInertiaMsg, value); }
        }

        /// <summary>
        /// ロータイナーシャ比更新ボタン活性/非活性切替用
        /// </summary>
        private bool _updateInertiaEnable = false;
        /// <summary>
        /// Set true only by a successful estimation callback; cleared on axis change, at each new
        /// run, and after every update attempt whatever its outcome.
        /// </summary>
        public bool UpdateInertiaEnable
        {
            get { return _updateInertiaEnable; }
            private set { SetProperty(ref _updateInertiaEnable, value); }
        }

        #endregion

        #region ドライブ情報保存

        /// <summary>
        /// コマンド結果
        /// </summary>
        private string _saveMsg;
        public string SaveMsg
        {
            get { return _saveMsg; }
            private set { SetProperty(ref _saveMsg, value); }
        }

        #endregion


        // instance
        readonly CommManage _commManage = CommManage.GetInstance();
        /// <summary>
        /// Both managers are fetched once at construction and used by every handler below.
        /// </summary>
        readonly ParamManage _paramManage = ParamManage.GetInstance();

        /// <summary>
        /// 初期化
        /// </summary>
        public InertiaEstimationVM()
        {
            // commnad
            Buttom_Servo = CreateCommand((v) => { SetServo(); });
            Buttom_InertiaEstimation = CreateCommand((v) => { InertiaEstimation(); });
            Buttom_InertiaUpdate = CreateCommand((v) => { UpdateRotorInertiaRatio(); });
            Buttom_Save = CreateCommand((v) => { ActionSave(); });

            // 情報取得
            AxisSource = _paramManage.GetAxisItems();
            // Throws if GetAxisItems returns an empty collection. Because the field starts at -1,
            // selecting the first Id runs the full AxisSelected setter unless that Id is itself
            // -1.
            AxisSelected = AxisSource[0].Id;

            // These repeat the setter's work, so the fields are filled even when the first Id is
            // -1 and the setter returned early.
            OperationDistance = CalcOperationDistance(AxisSelected, MotorDistance, true);
            ServoOnParam = _paramManage.GetServoOnParam(AxisSelected);
            ServoMsg = _commManage.GetServoMsg(AxisSelected);
            // SaveMsg is not touched by the axis setter, so it gets its initial text here.
            SaveMsg = _commManage.ActionSave_MsgInit();

            // Both status texts start in the Init state.
            InertiaEstimationMsg = GetInertiaEstimationStatusMsg(InertiaEstimationStatus.Init);
            UpdateInertiaMsg = GetUpdateMsg(InertiaEstimationStatus.Init);
        }

        #region Driver control

        /// <summary>
        /// サーボ ボタン押下時 処理
        /// </summary>
        private void SetServo()
        {
            // メッセージ初期化
            SaveMsg = _commManage.ActionSave_MsgInit();

            CommManage_Result result;
            // During a run the button cancels and then toggles the servo without the alarm
            // precheck; otherwise the precheck must pass before toggling. The 300 ms sleep blocks
            // the calling thread before ToggleServo.
            if (InertiaEstimationRunning == true)
            {
                // Do cancel
                _commManage.CommandActionCancel();

                // フラグ処理
                InertiaEstimationRunning = false;

                // 中断からサーボオン状態になるまで少し時間がかかるため、待たせます
                System.Threading.Thread.Sleep(300);
            }
            else
            {
                // サーボONとなる前の処理
                bool commonCheck = AlarmManage.GetInstance().Check_ActionBefore(AxisSelected,
                                                                                AlarmManage_CheckBasic.Servo,
                                                                                AlarmManage_CheckMode.Non,
                                                                                AlarmManage_CheckServo.Non);
                // A failed precheck returns with SaveMsg already reset and ServoMsg unchanged.
                if (!commonCheck) return;
            }

            // サーボON/OFF 切り替え
            result = _commManage.ToggleServo(AxisSelected);

            // 結果
            if (result != CommManage_Result.Success)
            {
                // On failure ServoMsg keeps its old text and error handling is passed to
                // AlarmManage.
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
            }
            else
            {
                // ServoMsg is re-read from CommManage instead of being derived here, so it shows
                // what CommManage reports after the toggle.
                ServoMsg = _commManage.GetServoMsg(AxisSelected);
            }
        }

        /// <summary>
        /// ドライブ情報保存 ボタン押下時 処理
        /// </summary>
        private void ActionSave()
        {
            // ActionSave returns the text to display, and SaveMsg is replaced with it.
            SaveMsg = _commManage.ActionSave(AxisSelected);
        }

        /// <summary>
        /// イナーシャ推定実行 ボタン押下時 処理
        /// </summary>
        private void InertiaEstimation()
        {
            // イナーシャ推定実行中の場合はキャンセル、そうでない場合は新規にイナーシャ推定実行
            if(InertiaEstimationRunning == true)
            {
                // キャンセル(処理終了待たずして非同期で処理実施)
                _commManage.CommandActionCancel();

                // フラグ処理
                InertiaEstimationRunning = false;
            }
            else
            {
                // イナーシャ推定実行前の処理
                var commonCheck = AlarmManage.GetInstance().Check_ActionBefore(AxisSelected,
                                                                               AlarmManage_CheckBasic.Ready,
                                                                               AlarmManage_CheckMode.Position,
                                                                               AlarmManage_CheckServo.ServoOn);
                // A failed precheck (Ready, position mode and servo on are required here) marks
                // the run as failed without clearing the previous estimate.
                if(!commonCheck)
                {
                    // 実行結果更新
                    InertiaEstimationMsg = GetInertiaEstimationStatusMsg(InertiaEstimationStatus.Error);
                    InertiaEstimationRunning = false;

                }
                else
                {
                    // 実行結果更新
                    InertiaEstimationMsg = GetInertiaEstimationStatusMsg(InertiaEstimationStatus.Start);

                    // フラグ制御
                    InertiaEstimationRunning = true;
                    // The previous estimate and update state are cleared before any write, so a
                    // run that fails later leaves nothing to update.
                    EstimatedRotorInertiaRatio = 0.0;
                    UpdateInertiaEnable = false;
                    UpdateInertiaMsg = GetUpdateMsg(InertiaEstimationStatus.Init);

                    // オブザーバ設定周波数を書き込み
                    // 書き込み条件：非制御状態なので、即時書込み
                    var result = WriteObserverFrequency(AxisSelected, ObserverFrequency);
                    // The estimation is started only after the observer frequency write succeeds.
                    if (result != CommManage_Result.Success)
                    {
                        // 実行結果更新
                        InertiaEstimationMsg = GetInertiaEstimationStatusMsg(InertiaEstimationStatus.Error);

                        // フラグ制御
                        InertiaEstimationRunning = false;

                        // アラーム処理
                        AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                    }
                    else
                    {
                        // イナーシャ推定実行
                        var parameter = new CommManage_InertiaEstimationParameter()
                        {
                            PositionControl = 0,
                            GearRatio = _paramManage.GetMotorData(AxisSelected, 2210),
                            RotorInertiaRatio = RotorInertiaRatio,
                            Distance = MotorDistance,
                            MaxSpeed = MotorMaxSpeed,
                            Acceleration = OperationAcceleration,
                            PositionControlFrequency = PositionControlFrequency * 10.0,
                            SpeedControlFrequency = SpeedControlFrequency
                        };
                        // PositionControl is fixed at 0 and GearRatio comes from the axis's 2210
                        // value. A non-success return is handled here, apart from the result that
                        // InertiaEstimationCallback receives.
                        result = _commManage.CommandActionInertiaEstimation(AxisSelected, parameter, InertiaEstimationCallback);
                        if (result != CommManage_Result.Success)
                        {
                            // 実行結果更新
                            InertiaEstimationMsg = GetInertiaEstimationStatusMsg(InertiaEstimationStatus.Error);

                            // フラグ制御
                            InertiaEstimationRunning = false;

                            // アラーム処理
                            AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// イナーシャ推定実行完了時 結果処理
        /// </summary>
        private void InertiaEstimationCallback(CommManage_Result result, double estimatedInertia)
        {
            // Clearing the flag first ends the running state on every outcome, cancel included.
            InertiaEstimationRunning = false;

            // Cancel時は特別処理
            if(result == CommManage_Result.Cancel)
            {
                // 実行結果更新
                InertiaEstimationMsg = GetInertiaEstimationStatusMsg(InertiaEstimationStatus.Error);

                // フラグ制御
                InertiaEstimationRunning = false;

                // Alarm情報取得
                AlarmManage.GetInstance().Check_ActionAfter();

                // A cancel only refreshes alarm information and returns, leaving the estimate and
                // update state as they were cleared at the start of the run.
                return;
            }

            // 結果判定
            if(result != CommManage_Result.Success)
            {
                // 実行結果更新
                InertiaEstimationMsg = GetInertiaEstimationStatusMsg(InertiaEstimationStatus.Error);

                // フラグ制御
                InertiaEstimationRunning = false;

                // アラーム処理
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
            }
            else if(estimatedInertia < 0)
            {
                // 推定イナーシャが0未満となった場合はエラー扱い

                // 実行結果更新
                InertiaEstimationMsg = GetInertiaEstimationStatusMsg(InertiaEstimationStatus.Error);

                // フラグ制御
                InertiaEstimationRunning = false;

                // Alarm情報取得
                AlarmManage.GetInstance().Check_ActionAfter();
            }
            else
            {
                // 推定イナーシャからロータイナーシャ比を算出
                var currentInertia = _paramManage.GetMotorData(AxisSelected, 2222);
                // Ratio = estimated inertia / value at 2222 × 100, rounded; e.g. 0.5 against 0.2
                // gives 250. Math.Round by default rounds halves to even, so 102.5 becomes 102.
                var curRotorInertiaRatio = CalcRotorInertiaRatio(estimatedInertia, currentInertia);

                // 下限以下の場合は下限で打ち止め
                // ロータイナーシャ比を100%に設定し、2220と2222を等しくする
                if(curRotorInertiaRatio < 100.0)
                {
                    // Below 100 the ratio is pinned to 100 and the inertia to write becomes the
                    // 2222 value itself; e.g. 0.15 against 0.2 gives 75, so 100 is shown and 0.2
                    // is stored.
                    curRotorInertiaRatio = 100.0;
                    estimatedInertia = currentInertia;
                }
                // UpdateRotorInertiaRatio writes this field later, so it must hold the clamped
                // value.
                _estimatedInertia = estimatedInertia;

                // 結果反映
                UpdateInertiaEnable = true;
                // Enabling the update only here ties the update step to a successful, non-negative
                // estimate.
                EstimatedRotorInertiaRatio = curRotorInertiaRatio;
                InertiaEstimationMsg = GetInertiaEstimationStatusMsg(InertiaEstimationStatus.Finish);
                InertiaEstimationRunning = false;

                // アラーム情報取得
                AlarmManage.GetInstance().Check_ActionAfter();
            }
        }

        /// <summary>
        /// イナーシャ推定実行状態のメッセージを取得
        /// </summary>
        private string GetInertiaEstimationStatusMsg(InertiaEstimationStatus status)
        {
            // Finish, and any status not matched above, falls to the last branch and yields the
            // completion text.
            if (status == InertiaEstimationStatus.Init)
            {
                return "ステータス :  -";
            }
            else if(status == InertiaEstimationStatus.Start)
            {
                return "ステータス :  イナーシャ推定 実行中";
            }
            else if (status == InertiaEstimationStatus.Error)
            {
                return "ステータス :  イナーシャ推定 失敗";
            }
            else
            {
                return "ステータス :  イナーシャ推定 完了";
            }
        }

        /// <summary>
        /// イナーシャ推定状態
        /// </summary>
        private enum InertiaEstimationStatus
        {
            /// <summary>
            /// 初期状態
            /// </summary>
            Init,
            
            /// <summary>
            /// 実行中
            /// </summary>
            Start,

            /// <summary>
            /// 実行完了
            /// </summary>
            Finish,
            
            /// <summary>
            /// 実行失敗
            /// </summary>
            Error
        }

        /// <summary>
        /// イナーシャを更新 ボタン押下時 処理
        /// </summary>
        private void UpdateRotorInertiaRatio()
        {
            // 共通動作前チェック (通信系)
            var commonCheck = AlarmManage.GetInstance().Check_CommBefore(AxisSelected);
            // Only a communication precheck is done here, not the Ready/mode/servo check used
            // before estimation.
            if (!commonCheck)
            {
                // 実行結果更新
                UpdateInertiaMsg = GetUpdateMsg(InertiaEstimationStatus.Error);

                // ボタン非活性化
                UpdateInertiaEnable = false;
            }
            else
            {
                // 状態更新
                UpdateInertiaMsg = GetUpdateMsg(InertiaEstimationStatus.Start);

                // 軸イナーシャを書き込み
                var result = WriteInertia(AxisSelected, _estimatedInertia);
                // A failed write clears UpdateInertiaEnable, which only a new successful
                // estimation sets again.
                if (result != CommManage_Result.Success)
                {
                    // 実行結果更新
                    UpdateInertiaMsg = GetUpdateMsg(InertiaEstimationStatus.Error);

                    // ボタン非活性化
                    UpdateInertiaEnable = false;

                    // アラーム処理
                    AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                }
                else
                {
                    // 書き込みに成功したら、書き込んだ値をロータイナ比Gridに反映して更新完了
                    RotorInertiaRatio = EstimatedRotorInertiaRatio;
                    // RotorInertiaRatio takes the estimated ratio so the next run is sent the new
                    // value; the update state is then cleared because the stored inertia has been
                    // written.
                    UpdateInertiaMsg = GetUpdateMsg(InertiaEstimationStatus.Finish);
                    UpdateInertiaEnable = false;
                }
            }
        }

        /// <summary>
        /// イナーシャを更新実行状態のメッセージを取得
        /// </summary>
        private string GetUpdateMsg(InertiaEstimationStatus status)
        {
            // Same mapping as the estimation messages but with update texts; Finish falls to the
            // last branch.
            if (status == InertiaEstimationStatus.Init)
            {
                return "ステータス :  -";
            }
            else if(status == InertiaEstimationStatus.Start)
            {
                return "ステータス :  ロータイナーシャ比 更新中";
            }
            else if (status == InertiaEstimationStatus.Error)
            {
                return "ステータス :  ロータイナーシャ比 更新失敗";
            }
            else
            {
                return "ステータス :  ロータイナーシャ比 更新完了";
            }
        }

        /// <summary>
        /// 軸動作量から作業者単位の動作量を取得
        /// </summary>
        private double CalcOperationDistance(int axis, double motorDistance, bool abs)
        {
            // Divides by the 2210 value; e.g. 360 with -10 gives -36 and abs makes it 36. Every
            // caller here passes abs as true. A 2210 value of 0 yields infinity or NaN under
            // double division.
            var gearRatio = _paramManage.GetMotorData(axis, 2210);
            var operationDistance = motorDistance / gearRatio;
            if (abs)
            {
                operationDistance = System.Math.Abs(operationDistance);
            }
            return operationDistance;
        }

        /// <summary>
        /// 軸イナーシャからロータイナーシャ比を求める
        /// </summary>
        private double CalcRotorInertiaRatio(double axisInertia, double rotorInertia)
        {
            // Returns a whole-number percentage; a rotorInertia of 0 gives infinity or NaN, not an
            // exception, since this is double division.
            return System.Math.Round(axisInertia / rotorInertia * 100);
        }

        /// <summary>
        /// 軸イナーシャの書き込み
        /// </summary>
        private CommManage_Result WriteInertia(int axis, double inertia)
        {
            // A single-entry write of the inertia to address 2220 on the given axis; no callback
            // is passed, so the returned result is the only outcome the caller sees.
            var writeParam = new CommManage_RwParameter[]{
                new CommManage_RwParameter()
                {
                    Axis = axis,
                    Address = 2220,
                    Data = inertia
                }
            };

            // 書込実行
            // 書込み条件：Ready時のみで即時書込み
            return _commManage.CommandWrite(writeParam, null, true);
        }

        /// <summary>
        /// オブザーバ設定周波数の書き込み
        /// </summary>
        private CommManage_Result WriteObserverFrequency(int axis, double observerFrequency)
        {
            // Same single-entry write as WriteInertia, aimed at address 2006.
            var writeParam = new CommManage_RwParameter[]{
                new CommManage_RwParameter()
                {
                    Axis = axis,
                    Address = 2006,
                    Data = observerFrequency
                }
            };

            // 書込実行
            // 書込み条件：Ready時のみで即時書込み
            return _commManage.CommandWrite(writeParam, null, true);

        }

        #endregion
    }
}
