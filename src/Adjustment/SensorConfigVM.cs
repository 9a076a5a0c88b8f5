/*
 * Lets the user pick an axis and four sensor-wiring options, then writes them to the drive in two
 * steps. SensorConfig_Write_Sequence1 runs an AlarmManage servo-off precheck and sends one batched
 * write of the four selected Ids to addresses 2087, 2075, 2076 and 2077. It passes
 * SensorConfig_Write_Sequence2 as the completion callback, and on success that callback saves and
 * shows the save message. Every selection change and each button press resets the status message
 * to its initial text.
 */
using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.Param;
using MotorSupport.ViewModel;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace MotorSupport.Adjustment
{
    public class SensorConfigVM : ViewModelBase
    {
        #region commnad

        /// <summary>
        /// 設定書込 ボタンコマンド
        /// </summary>
        public ICommand Buttom_SensorConfig { get; private set; }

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
                // SetProperty returns false when the value is unchanged, so the message is reset
                // only on a real change.
                if (!SetProperty(ref _axisSelected, value)) return;
                SensorConfig_MsgInit();
            }
        }

        /// <summary>
        /// ハード過走行検出有効設定 コンボボックスソース
        /// </summary>
        public ObservableCollection<ComboBoxBase> HardwareOverTravelSource { get; private set; }

        /// <summary>
        /// ハード過走行検出有効設定 選択状態
        /// </summary>
        private int _hardwareOverTravelSelected = -1;
        public int HardwareOverTravelSelected
        {
            get { return _hardwareOverTravelSelected; }
            set
            {
                // Holds 1 or 0, the Ids of HardwareOverTravelSource, and defaults to 1, its first
                // entry.
                if (!SetProperty(ref _hardwareOverTravelSelected, value)) return;
                SensorConfig_MsgInit();
            }
        }

        /// <summary>
        /// 位置決め正方向限界入力論理 コンボボックスソース
        /// </summary>
        public ObservableCollection<ComboBoxBase> FlsSensorSource { get; private set; }

        /// <summary>
        /// 位置決め正方向限界入力論理 選択状態
        /// </summary>
        private int _flsSensorSelected = -1;
        public int FlsSensorSelected
        {
            get { return _flsSensorSelected; }
            set
            {
                // Holds an Id from FlsSensorSource (3 or 4), not a list index.
                if (!SetProperty(ref _flsSensorSelected, value)) return;
                SensorConfig_MsgInit();
            }
        }

        /// <summary>
        /// 位置決め負方向限界入力論理 コンボボックスソース
        /// </summary>
        public ObservableCollection<ComboBoxBase> RlsSensorSource { get; private set; }

        /// <summary>
        /// 位置決め負方向限界入力論理 選択状態
        /// </summary>
        private int _rlsSensorSelected = -1;
        public int RlsSensorSelected
        {
            get { return _rlsSensorSelected; }
            set
            {
                // Holds 5 or 6, the Ids of RlsSensorSource.
                if (!SetProperty(ref _rlsSensorSelected, value)) return;
                SensorConfig_MsgInit();
            }
        }

        /// <summary>
        /// 原点復帰近点入力論理 コンボボックスソース
        /// </summary>
        public ObservableCollection<ComboBoxBase> DogSensorSource { get; private set; }

        /// <summary>
        /// 原点復帰近点入力論理 選択状態
        /// </summary>
        private int _dogSensorSelected = -1;
        public int DogSensorSelected
        {
            get { return _dogSensorSelected; }
            set
            {
                // Holds 1 or 2 from DogSensorSource; these overlap the over-travel Ids 1 and 0 but
                // are written to a different address.
                if (!SetProperty(ref _dogSensorSelected, value)) return;
                SensorConfig_MsgInit();
            }
        }

        /// <summary>
        /// コマンド結果
        /// </summary>
        private string _sensorConfigMsg;
        public string SensorConfigMsg
        {
            get { return _sensorConfigMsg; }
            private set { SetProperty(ref _sensorConfigMsg, value); }
        }

        // instance
        readonly CommManage _commManage = CommManage.GetInstance();
        readonly ParamManage _paramManage = ParamManage.GetInstance();

        /// <summary>
        /// 初期化
        /// </summary>
        public SensorConfigVM()
        {
            // commnad
            Buttom_SensorConfig = CreateCommand((v) => { SensorConfig_Write_Sequence1(); });

            // 情報取得
            AxisSource = _paramManage.GetAxisItems();
            // Throws on an empty axis list; with the field starting at -1, this is a real change
            // and the setter resets the message.
            AxisSelected = AxisSource[0].Id;

            // ハード過走行検出有効設定
            HardwareOverTravelSource = new ObservableCollection<ComboBoxBase>()
            {
                new ComboBoxBase() { Id = 1, Description = "使用する" },
                new ComboBoxBase() { Id = 0, Description = "使用しない" }
            };
            // Each selection starts at its source's first Id, and the selected Ids are what gets
            // written, unchanged, as data.
            HardwareOverTravelSelected = HardwareOverTravelSource[0].Id;

            // 位置決め正方向限界入力論理
            FlsSensorSource = new ObservableCollection<ComboBoxBase>()
            {
                new ComboBoxBase() { Id = 3, Description = "A接点" },
                new ComboBoxBase() { Id = 4, Description = "B接点" }
            };
            FlsSensorSelected = FlsSensorSource[0].Id;

            // 位置決め負方向限界入力論理
            RlsSensorSource = new ObservableCollection<ComboBoxBase>()
            {
                new ComboBoxBase() { Id = 5, Description = "A接点" },
                new ComboBoxBase() { Id = 6, Description = "B接点" }
            };
            RlsSensorSelected = RlsSensorSource[0].Id;

            // 原点復帰近点入力論理
            DogSensorSource = new ObservableCollection<ComboBoxBase>()
            {
                new ComboBoxBase() { Id = 1, Description = "A接点" },
                new ComboBoxBase() { Id = 2, Description = "B接点" }
            };
            DogSensorSelected = DogSensorSource[0].Id;

            // Set explicitly so the message has its initial text even if every setter above saw an
            // unchanged value.
            SensorConfig_MsgInit();
        }

        /// <summary>
        /// センサ配線設定 ボタン押下時 処理
        /// </summary>
        private void SensorConfig_Write_Sequence1()
        {
            // メッセージ初期化
            SensorConfig_MsgInit();

            // センサ配線設定前の処理
            var commonCheck = AlarmManage.GetInstance().Check_ActionBefore(AxisSelected,
                                                                           AlarmManage_CheckBasic.Non,
                                                                           AlarmManage_CheckMode.Non,
                                                                           AlarmManage_CheckServo.ServoOff);
            // On a failed precheck nothing is written and the message keeps its reset text.
            if (!commonCheck)
            {
                return;
            }

            // (1)センサ配線情報の書込み
            var sensorConfigWriteParam = new CommManage_RwParameter[]{
                new CommManage_RwParameter()
                {
                    // Data is the selected Id itself; all four entries go out in one CommandWrite
                    // call.
                    Axis = AxisSelected,
                    Address = 2087,
                    Data = HardwareOverTravelSelected
                },
                new CommManage_RwParameter()
                {
                    Axis = AxisSelected,
                    Address = 2075,
                    Data = DogSensorSelected
                },
                new CommManage_RwParameter()
                {
                    Axis = AxisSelected,
                    Address = 2076,
                    Data = FlsSensorSelected
                },
                new CommManage_RwParameter()
                {
                    Axis = AxisSelected,
                    Address = 2077,
                    Data = RlsSensorSelected
                }
            };

            // 書込実行
            // 書込み条件(ServoOff)
            var result = _commManage.CommandWrite(sensorConfigWriteParam, SensorConfig_Write_Sequence2, false);
            // This checks the call's own return value; saving depends on the result handed to
            // SensorConfig_Write_Sequence2.
            if(result != CommManage_Result.Success)
            {
                // アラーム処理
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
            }
        }

        /// <summary>
        /// 設定書込 2nd 処理
        /// </summary>
        private void SensorConfig_Write_Sequence2(CommManage_Result result)
        {
            // A failure goes to AlarmManage and leaves the message as reset; on success ActionSave
            // runs and its returned text is shown.
            if (result != CommManage_Result.Success)
            {
                // アラーム処理
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
            }
            else
            {
                // <ドライブ情報保存>
                // データ確認
                SensorConfigMsg = _commManage.ActionSave(AxisSelected);
            }
        }

        /// <summary>
        /// 設定書込 ボタン押下時 初期化処理
        /// </summary>
        private void SensorConfig_MsgInit()
        {
            // Same initial text as the status messages of the inertia estimation screen.
            SensorConfigMsg = "ステータス :  -";
        }
    }
}
