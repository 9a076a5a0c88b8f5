/*
 * Backs a dialog that adds one motor axis. The window creates its view model, which fills the type
 * list from the lineup's brief motor entries and the mechanism list from the parameter store, then
 * preselects the first of each with slave address 1 and a default display name. Add closes the
 * other managed windows, registers the motor, refreshes the main window's axis view and closes
 * with DialogResult true. Cancel closes with false.
 */
using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.ViewModel;
using MotorSupport.Param;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace MotorSupport.Menu
{
    /// <summary>
    /// AxisAdd.xaml の相互作用ロジック
    /// </summary>
    public partial class AxisAdd : Window
    {
        public AxisAdd()
        {
            InitializeComponent();
            // The view model keeps this window so its commands can set DialogResult and close it.
            this.DataContext = new AxisAddVM(this);
        }
    }

    public class AxisAddVM : ViewModelBase
    {
        /// <summary>
        /// コマンドイベント
        /// </summary>
        public System.Windows.Input.ICommand Button_Add { get; private set; }
        public System.Windows.Input.ICommand Button_Cancel { get; private set; }

        /// <summary>
        /// 軸種類
        /// </summary>
        public ObservableCollection<ComboBoxBase> TypeSource { get; set; }

        private int _typeSelected;
        public int TypeSelected
        {
            get { return _typeSelected; }
            set
            {
                SetProperty(ref _typeSelected, value);
            }
        }

        /// <summary>
        /// 機構情報プルダウン
        /// </summary>
        public ObservableCollection<MachineryParam> MachinerySource { get; set; }

        private MachineryParam _machinerySelected;
        public MachineryParam MachinerySelected
        {
            get { return _machinerySelected; }
            set
            {
                SetProperty(ref _machinerySelected, value);
            }
        }

        /// <summary>
        /// スレーブアドレス
        /// </summary>
        private int _slaveAddress;
        public int SlaveAddress
        {
            get { return _slaveAddress; }
            set
            {
                SetProperty(ref _slaveAddress, value);
            }
        }

        /// <summary>
        /// 軸表示名称
        /// </summary>
        private string _axisShowName;
        public string AxisShowName
        {
            get { return _axisShowName; }
            set
            {
                SetProperty(ref _axisShowName, value);
            }
        }

        /// <summary>
        /// 画面
        /// </summary>
        private Window _thisWindow;

        /// <summary>
        /// 軸追加処理
        /// </summary>
        public AxisAddVM(Window window)
        {
            _thisWindow = window;

            // Link buttons to actions
            Button_Add = CreateCommand((v) => ButtonAddAxis());
            Button_Cancel = CreateCommand((v) => ButtonCancel());

            // 初期値設定
            ParamManage paramMng = ParamManage.GetInstance();

            ObservableCollection<ComboBoxBase> comboBoxList = new ObservableCollection<ComboBoxBase>();
            List<BriefMotorInfo> briefMotors = paramMng.LineupMotor.BriefMotors;
            // Each Id equals its list index, so TypeSelected later doubles as an index into
            // TypeSource.
            for (int i = 0; i < briefMotors.Count; i++)
            {
                string name = briefMotors[i].ShowName;
                comboBoxList.Add(new ComboBoxBase() { Id = i, Description = name });
            }

            TypeSource = comboBoxList;
            // Both preselections read element 0, so an empty motor lineup or an empty mechanism
            // list throws here.
            TypeSelected = TypeSource[0].Id;

            MachinerySource = paramMng.GetMachineryItems();
            MachinerySelected = MachinerySource[0];

            SlaveAddress = 1;

            AxisShowName = "A軸";
        }

        /// <summary>
        /// モータ情報を追加する処理と、画面を閉じる処理
        /// </summary>
        public void ButtonAddAxis()
        {
            WindowManage winMng = WindowManage.GetInstance();
            // The other managed windows are closed before the axis list changes and before the
            // main window is refreshed.
            winMng.CloseAll();

            ParamManage paramMng = ParamManage.GetInstance();
            // TypeSelected is an Id used as an index, which holds only because the Ids were
            // assigned 0 to Count-1 in order.
            string typeSelected = TypeSource[TypeSelected].Description;
            // The board is always the lineup's default name. Only the type name, address, display
            // name and mechanism type come from this dialog.
            paramMng.AddMotor(typeSelected, paramMng.LineupBoardDefaultName, SlaveAddress, AxisShowName, MachinerySelected.Type);

            winMng.MainWindow_UpdateAxis();       // 軸追加情報の更新

            // Setting DialogResult is valid only for a window opened with ShowDialog. It also
            // makes ShowDialog return true.
            _thisWindow.DialogResult = true;
            _thisWindow.Close();
        }

        // 軸追加画面を閉じる
        public void ButtonCancel()
        {
            _thisWindow.DialogResult = false;
            _thisWindow.Close();
        }
    }
}
