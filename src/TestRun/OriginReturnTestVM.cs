/*
 * Drives the origin-return test screen: the user picks an axis, a return method, a direction and
 * limits, then toggles the servo, starts or stops an origin return and saves settings. Selecting
 * an axis pulls its servo state, description and units from the shared ParamManage and CommManage
 * instances. Selecting a method switches which input groups are enabled and which location label
 * is shown. Starting a return sends the parameters with OriginReturnCallback and sets
 * OriginReturnRunning; the callback, a failed send or a stop press clears it. While it is set, the
 * start and servo buttons act as stop buttons.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using MotorSupport.Param;
using MotorSupport.Common;
using MotorSupport.Comm;
using MotorSupport.ViewModel;

namespace MotorSupport.TestRun
{
    /// <summary>
    /// 原点復帰試験のViewModel
    /// </summary>
    public class OriginReturnTestVM : ViewModelBase
    {
        #region 列挙型
        /// <summary>
        /// 原点復帰の実行状態
        /// </summary>
        private enum OriginReturnStatus
        {
            /// <summary>
            /// Init is only used for the constructor's message; Start, Error and Finish each map to
            /// one status text in GetOriginReturnMsg.
            /// </summary>
            Init,
            Start,
            Finish,
            Error
        }

        /// <summary>
        /// 原点復帰方向 符号
        /// </summary>
        private static class OriginSpeedSign
        {
            private const int _plus = 1;
            private const int _minus = -1;

            /// <summary>
            /// Plus and Minus are also the Ids of the direction combo items, so the selected Id is
            /// already a sign.
            /// </summary>
            public static int Plus
            {
                get { return _plus; }
            }

            public static int Minus
            {
                get { return _minus; }
            }

            /// <summary>
            /// 速度の符号を返す
            /// </summary>
            public static int GetSign(int num)
            {
                // Zero and every positive value map to Plus, so a selection of 0 still drives in
                // the positive direction; for example -1 gives -1, and 1 or 0 give 1.
                return num < 0 ? Minus : Plus;
            }
        }
        #endregion

        #region パッケージプロパティ
        /// <summary>
        /// Starting at -1 makes the constructor's first assignment differ from the field, so the
        /// setter runs and loads that axis's data, unless that Id is itself -1.
        /// </summary>
        private int _axisSelected = -1;
        private string _machineryName;

        private int _originReturnSelected;
        private bool _pushMethodEnable = false;
        private double _operationSpeed = 20.0;
        /// <summary>
        /// Replaced by the axis's speed unit whenever AxisSelected changes; the two unit fields
        /// below are handled the same way.
        /// </summary>
        private string _operationSpeed_Unit = "[-]";
        private int _operationDirectionSelected;
        private double _operationOverDistance = 360.0;
        private string _operationOverDistance_Unit = "[-]";
        /// <summary>
        /// These push-method defaults are sent with every return, whatever method is selected.
        /// </summary>
        private double _currentLimitRatio = 50.0;
        private double _detectedTime = 1.0;
        private double _detectedRange = 10.0;
        private string _detectedRange_Unit = "[-]";
        private bool _detectedRangeEnable = false;

        private MotorParam _servoOnParam;
        private string _servoMsg;
        /// <summary>
        /// True from a successful start request until the callback, a failed send or a stop press;
        /// both buttons read it to decide between acting and cancelling.
        /// </summary>
        private bool _originReturnRunning = false;
        private string _originReturnMsg;

        private double _locationInfo = 0.0;
        private string _locationName;
        private string _locationExposition;

        private string _saveMsg;
        #endregion

        #region プロパティ
        /// <summary>
        /// ボタン
        /// </summary>
        public ICommand Buttom_Servo { get; private set; }
        public ICommand Buttom_OriginReturnTest { get; private set; }
        public ICommand Buttom_Save { get; private set; }

        /// <summary>
        /// 軸選択
        /// </summary>
        public ObservableCollection<ParamManage_AxisItem> AxisSource { get; private set; }
        public int AxisSelected
        {
            get { return _axisSelected; }
            set
            {
                // Reassigning the same axis returns here, so the servo, description and unit data
                // are not reloaded.
                if (_axisSelected == value) { return; }
                _axisSelected = value;
                OnPropertyChanged("AxisSelected");

                // ※軸を変えたら連動で他の情報が更新される
                ServoOnParam = _paramManage.GetServoOnParam(AxisSelected);    // サーボオンのパラメータ
                ServoMsg = _commManage.GetServoMsg(AxisSelected);
                MachineryParam info = _paramManage.GetMachineryInfo(AxisSelected);
                MachineryName = info.Description;   // 選択軸の説明を更新

                // The detection range uses a separate unit from the over-distance, both taken from
                // the same MachineryParam.
                OperationSpeed_Unit = info.SpeedUnit;   // 単位
                OperationOverDistance_Unit = info.DistanceUnit;   // 単位
                DetectedRange_Unit = info.DistanceUnit_Div1000;   // 単位
            }
        }

        /// <summary>
        /// 軸の説明（GUI上に表示）
        /// </summary>
        public string MachineryName
        {
            get { return _machineryName; }
            private set { SetProperty(ref _machineryName, value); }
        }

        /// <summary>
        /// 原点復帰方法
        /// </summary>
        public ObservableCollection<ComboBoxBase> OriginReturnSource { get; private set; }
        public int OriginReturnSelected
        {
            get { return _originReturnSelected; }
            set
            {
                // If the new Id equals the stored one, the enable flags and labels are left as
                // they are; the constructor calls SetLocationExposition itself for this reason.
                if (_originReturnSelected == value) { return; }
                _originReturnSelected = value;
                OnPropertyChanged("OriginReturnSelected");

                // ※押当動作設定を
                if (value == (int)OrgInsideParameter.OrgMethod.StopperPush)
                {   // 押当動作
                    // Push mode enables both the push settings and the range; 3-sensor mode
                    // enables only the range; every other method disables both.
                    PushMethodEnable = true;
                    DetectedRangeEnable = true;
                }
                else if (value == (int)OrgInsideParameter.OrgMethod.LimitSensor3)
                {   // リミット3センサ方式
                    PushMethodEnable = false;
                    DetectedRangeEnable = true;
                }
                else
                {   // それ以外
                    PushMethodEnable = false;
                    DetectedRangeEnable = false;
                }

                // ※この行を最後に。選択値変更連動で色々制限させるため。
                SetLocationExposition(value);
            }
        }

        /// <summary>
            /// 押当動作設定
            /// </summary>
        public bool PushMethodEnable
        {
            get { return _pushMethodEnable; }
            private set { SetProperty(ref _pushMethodEnable, value); }
        }
        /// <summary>
        /// 動作速度
        /// </summary>
        public double OperationSpeed
        {
            get { return _operationSpeed; }
            set { SetProperty(ref _operationSpeed, value); }
        }
        /// <summary>
        /// 動作速度の単位
        /// </summary>
        public string OperationSpeed_Unit
        {
            get { return _operationSpeed_Unit; }
            private set { SetProperty(ref _operationSpeed_Unit, value); }
        }

        /// <summary>
        /// 動作向き
        /// </summary>
        public ObservableCollection<ComboBoxBase> OperationDirectionSource { get; private set; }
        public int OperationDirectionSelected
        {
            get { return _operationDirectionSelected; }
            set
            {
                if (_operationDirectionSelected == value) { return; }
                // Only stores the Id (Plus or Minus); OriginReturn turns it into a sign when the
                // command is built.
                _operationDirectionSelected = value;
                OnPropertyChanged("OperationDirectionSelected");
            }
        }
        /// <summary>
        /// 動作超過距離
        /// </summary>
        public double OperationOverDistance
        {
            get { return _operationOverDistance; }
            set { SetProperty(ref _operationOverDistance, value); }
        }
        /// <summary>
        /// 動作超過距離の単位
        /// </summary>
        public string OperationOverDistance_Unit
        {
            get { return _operationOverDistance_Unit; }
            private set { SetProperty(ref _operationOverDistance_Unit, value); }
        }
        /// <summary>
        /// 電流制限率
        /// </summary>
        public double CurrentLimitRatio
        {
            get { return _currentLimitRatio; }
            set { SetProperty(ref _currentLimitRatio, value); }
        }
        /// <summary>
        /// 検出時間
        /// </summary>
        public double DetectedTime
        {
            get { return _detectedTime; }
            set { SetProperty(ref _detectedTime, value); }
        }
        /// <summary>
        /// リミット３センサ方式時に使用するセンサ検出範囲
        /// </summary>
        public double DetectedRange
        {
            get { return _detectedRange; }
            set { SetProperty(ref _detectedRange, value); }
        }
        /// <summary>
        /// 検出範囲の単位
        /// </summary>
        public string DetectedRange_Unit
        {
            get { return _detectedRange_Unit; }
            private set { SetProperty(ref _detectedRange_Unit, value); }
        }
        /// <summary>
        /// リミット３センサ方式の使用・未使用設定
        /// </summary>
        public bool DetectedRangeEnable
        {
            get { return _detectedRangeEnable; }
            private set { SetProperty(ref _detectedRangeEnable, value); }
        }

        /// <summary>
        /// サーボオンパラメータ
        /// </summary>
        public MotorParam ServoOnParam
        {
            get { return _servoOnParam; }
            private set { SetProperty(ref _servoOnParam, value); }
        }
        /// <summary>
        /// 表示のオンオフ
        /// </summary>
        public string ServoMsg
        {
            get { return _servoMsg; }
            private set { SetProperty(ref _servoMsg, value); }
        }
        /// <summary>
        /// 原点復帰の最中
        /// </summary>
        public bool OriginReturnRunning
        {
            get { return _originReturnRunning; }
            private set { SetProperty(ref _originReturnRunning, value); }
        }


        /// <summary>
        /// 原点復帰の実行結果
        /// </summary>
        public string OriginReturnMsg
        {
            get { return _originReturnMsg; }
            private set { SetProperty(ref _originReturnMsg, value); }
        }

        /// <summary>
        /// 原点情報
        /// </summary>
        public double LocationInfo
        {
            get { return _locationInfo; }
            private set { SetProperty(ref _locationInfo, value); }
        }
        /// <summary>
        /// センサ設定項目名
        /// </summary>
        public string LocationName
        {
            get { return _locationName; }
            private set { SetProperty(ref _locationName, value); }
        }
        /// <summary>
        /// センサ設定項目の説明
        /// </summary>
        public string LocationExposition
        {
            get { return _locationExposition; }
            private set { SetProperty(ref _locationExposition, value); }
        }

        /// <summary>
        /// 保存メッセージ
        /// </summary>
        public string SaveMsg
        {
            get { return _saveMsg; }
            private set { SetProperty(ref _saveMsg, value); }
        }
        #endregion


        /// <summary>
        /// Both are process-wide instances, so servo state, messages and saves are shared with
        /// other screens using them.
        /// </summary>
        private readonly CommManage _commManage = CommManage.GetInstance();
        private readonly ParamManage _paramManage = ParamManage.GetInstance();

        /// <summary>
        /// Constracter
        /// </summary>
        public OriginReturnTestVM()
        {
            // ボタン
            Buttom_Servo = CreateCommand(new Action<object>(v => SetServo()));
            // Each button runs its action synchronously on the thread that executes the command.
            Buttom_OriginReturnTest = CreateCommand(new Action<object>(v => OriginReturn()));
            Buttom_Save = CreateCommand(new Action<object>(v => ActionSave()));

            // 軸選択
            AxisSource = _paramManage.GetAxisItems();
            // Assumes GetAxisItems returns at least one item; an empty list throws here.
            AxisSelected = AxisSource[0].Id;

            // 原点復帰の方法選択
            OriginReturnSource = new ObservableCollection<ComboBoxBase>
            {
                new ComboBoxBase { Id = (int)OrgInsideParameter.OrgMethod.LimitSensor1, Description = "1センサ方式" },
                new ComboBoxBase { Id = (int)OrgInsideParameter.OrgMethod.LimitSensor2, Description = "2センサ方式" },
                new ComboBoxBase { Id = (int)OrgInsideParameter.OrgMethod.LimitSensor3, Description = "3センサ方式" },
                new ComboBoxBase { Id = (int)OrgInsideParameter.OrgMethod.StopperPush, Description = "押し当て方式" }
            };
            // Uses the setter so the enable flags follow the first method.
            OriginReturnSelected = OriginReturnSource[0].Id;

            // 動作向き選択
            OperationDirectionSource = new ObservableCollection<ComboBoxBase>
            {
                new ComboBoxBase { Id = OriginSpeedSign.Plus, Description = "正転" },
                new ComboBoxBase { Id = OriginSpeedSign.Minus, Description = "逆転" }
            };
            // Starts in the positive direction.
            OperationDirectionSelected = OperationDirectionSource[0].Id;

            // サーボオン情報
            ServoOnParam = _paramManage.GetServoOnParam(AxisSelected);
            ServoMsg = _commManage.GetServoMsg(AxisSelected);

            // 原点復帰情報
            OriginReturnMsg = GetOriginReturnMsg(OriginReturnStatus.Init);

            // 保存メッセージ
            SaveMsg = _commManage.ActionSave_MsgInit();

            // 初期化
            SetLocationExposition(OriginReturnSelected);    // ラベルテキスト指定
            // Makes sure the buttons start in their start mode rather than their stop mode.
            OriginReturnRunning = false;
        }

        /// <summary>
        /// サーボオンの切り替え
        /// </summary>
        private void SetServo()
        {
            SaveMsg = _commManage.ActionSave_MsgInit();

            CommManage_Result commResult;
            // When a return is in progress, the servo button cancels it first and then toggles the
            // servo without the pre-action check.
            if (OriginReturnRunning)
            {   // 原点復帰中にストップが実行されたため
                _commManage.CommandActionCancel();
                OriginReturnRunning = false;
                // This blocks the calling thread for 300 ms before the servo toggle is sent.
                Thread.Sleep(300);  //キャンセルとサーボオフの間の短い動作指令であふれないように
            }
            else
            {
                // 動作前確認
                bool checkStatus = AlarmManage.GetInstance().Check_ActionBefore(AxisSelected, AlarmManage_CheckBasic.Servo, AlarmManage_CheckMode.Non,
                                                            AlarmManage_CheckServo.Non);
                // A failed check leaves the servo state and message unchanged.
                if (!checkStatus) { return; }
            }

            // On failure ServoMsg is not refreshed and the shared communication-error sequence
            // runs.
            commResult = _commManage.ToggleServo(AxisSelected);
            if (commResult != CommManage_Result.Success)
            {
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                return;
            }
            ServoMsg = _commManage.GetServoMsg(AxisSelected);
        }

        /// <summary>
        /// 全設定更新ボタン
        /// </summary>
        private void ActionSave()
        {
            // Saves the current axis and shows whatever message CommManage returns.
            SaveMsg = _commManage.ActionSave(AxisSelected);
        }

        /// <summary>
        /// 原点復帰
        /// </summary>
        private void OriginReturn()
        {
            // Pressing the start button again during a return acts as a stop: it cancels the
            // command and clears the flag without waiting for the callback.
            if (OriginReturnRunning)
            {   // 原点復帰中にストップが実行されたため
                _commManage.CommandActionCancel();
                OriginReturnRunning = false;
                return;
            }

            // 動作前確認
            bool checkStatus = AlarmManage.GetInstance().Check_ActionBefore(AxisSelected, AlarmManage_CheckBasic.Ready, AlarmManage_CheckMode.Position,
                                                        AlarmManage_CheckServo.ServoOn);
            // The return needs the Ready, Position-mode and servo-on checks to pass; otherwise
            // nothing is sent and the status text is unchanged.
            if (!checkStatus) { return; }

            OriginReturnMsg = GetOriginReturnMsg(OriginReturnStatus.Start);
            // Set before sending so the button turns into a stop button; every failure path below
            // or in the callback clears it again.
            OriginReturnRunning = true;

            // Cleared first so a failed or cancelled return leaves 0.0 rather than the previous
            // result.
            LocationInfo = 0.0;
            int sign = OriginSpeedSign.GetSign(OperationDirectionSelected); // 方向を符号に取得

            // Speed is the converted magnitude times the sign, so with OperationSpeed 20 and the
            // reverse item selected the axis gets the negative of the converted value of 20.
            CommManage_OriginReturnParameter param = new CommManage_OriginReturnParameter
            {
                OriginReturnMethod = OriginReturnSelected,
                Speed = sign * _paramManage.ChangeMachinerySpeed_ToInside(OperationSpeed, AxisSelected),
                OverDistance = OperationOverDistance,
                CurrentLimitRatio = CurrentLimitRatio,
                DetectedTime = DetectedTime * 10.0,
                DetectedRange = DetectedRange
            };
            // The callback is passed with the request; only a failed request is handled here, and
            // the outcome of an accepted one arrives in OriginReturnCallback.
            CommManage_Result commResult = _commManage.CommandActionOriginReturn(AxisSelected, param, OriginReturnCallback);
            if (commResult != CommManage_Result.Success)
            {
                OriginReturnMsg = GetOriginReturnMsg(OriginReturnStatus.Error);
                OriginReturnRunning = false;
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
            }
        }

        /// <summary>
        /// 原点復帰実行結果をもらう（呼出し先）
        /// </summary>
        private void OriginReturnCallback(CommManage_Result result, double location)
        {
            // Cleared first, so every result, including a cancel, returns the button to its start
            // mode.
            OriginReturnRunning = false;
            AlarmManage.GetInstance().CustomErrorCancel(AxisSelected, 1);   // 前動作エラー解除（エンコーダエラーの可能性）

            // 通信エラー
            if (result == CommManage_Result.Cancel)
            {
                OriginReturnMsg = GetOriginReturnMsg(OriginReturnStatus.Error);
                AlarmManage.GetInstance().Check_ActionAfter();
                return;
            }
            else if (result != CommManage_Result.Success)
            {
                OriginReturnMsg = GetOriginReturnMsg(OriginReturnStatus.Error);
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
                return;
            }

            // 正常処理
            AlarmManage.GetInstance().Check_ActionAfter();
            // A negative location from a successful exchange is treated as a failed return, and
            // LocationInfo keeps the 0.0 set at the start.
            if (location < 0)
            {
                OriginReturnMsg = GetOriginReturnMsg(OriginReturnStatus.Error);   // 原点復帰失敗
            }
            else
            {
                OriginReturnMsg = GetOriginReturnMsg(OriginReturnStatus.Finish);   // 原点復帰成功
                // The received value is divided by 10, the reverse of the DetectedTime scaling, so
                // 1234 is shown as 123.4.
                LocationInfo = location / 10.0;          // 原点情報（パルス単位系に戻す）
            }
        }

        /// <summary>
        /// 原点復帰結果のメッセージ生成
        /// </summary>
        private string GetOriginReturnMsg(OriginReturnStatus status)
        {
            // Any status other than Init, Start or Error falls through to the completed message.
            if (status == OriginReturnStatus.Init)
            {
                return "ステータス :  -";
            }
            else if (status == OriginReturnStatus.Start)
            {
                return "ステータス :  原点復帰 実行中";
            }
            else if (status == OriginReturnStatus.Error)
            {
                return "ステータス :  原点復帰 失敗";
            }
            else
            {   // OriginReturnStatus.Finish
                return "ステータス :  原点復帰 完了";
            }

        }

        /// <summary>
        /// ラベルテキスト
        /// </summary>
        private void SetLocationExposition(int methodId)
        {
            // Only the push method gets the stopper label; every sensor method, 1, 2 or 3, shares
            // the sensor-position label and the 20% to 80% hint.
            if (methodId == (int)OrgInsideParameter.OrgMethod.StopperPush)  // 押当方式
            {
                LocationName = "ストッパ位置";
                LocationExposition = "※ 原点復帰を数回行い、位置の再現性を確認してください。";
            }
            else
            {
                LocationName = "センサ取り付け位置";
                LocationExposition = "※ 位置が20%～80%になるように調整してください。";
            }
        }

    }
}
