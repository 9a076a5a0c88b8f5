/*
 * Backs a dialog that removes one motor axis. The view model lists every AxisInfo entry, labelled
 * with its zero-padded index before the display name, and preselects the index passed to the
 * window. Delete closes the other managed windows, removes the axis at the selected index,
 * refreshes the main window's axis view and closes. Cancel just closes. Neither path sets
 * DialogResult.
 */
using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.ViewModel;
using MotorSupport.Param;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace MotorSupport.Menu
{
    /// <summary>
    /// AxisDelete.xaml の相互作用ロジック
    /// </summary>
    public partial class AxisDelete : Window
    {
        public AxisDelete(int defaultSelected)
        {
            InitializeComponent();
            // defaultSelected is passed through unchanged as the initially selected AxisInfo
            // index.
            this.DataContext = new AxisDeleteVM(this, defaultSelected);
        }
    }

    // 軸削除のview Model
    public class AxisDeleteVM : ViewModelBase
    {
        public System.Windows.Input.ICommand Button_Delete { get; private set; }
        public System.Windows.Input.ICommand Button_Cancel { get; private set; }

        private ObservableCollection<ComboBoxBase> _axisShowNameSource;
        public ObservableCollection<ComboBoxBase> AxisShowNameSource
        {
            get { return _axisShowNameSource; }
            set
            {
                SetProperty(ref _axisShowNameSource, value);
            }
        }

        private int _axisShowNameSelected;
        public int AxisShowNameSelected
        {
            get { return _axisShowNameSelected; }
            set
            {
                SetProperty(ref _axisShowNameSelected, value);
            }
        }

        private string _slaveAddress;
        public string SlaveAddress
        {
            get { return _slaveAddress; }
            set
            {
                SetProperty(ref _slaveAddress, value);
            }
        }
        /// <summary>
        /// 画面
        /// </summary>
        private Window _thisWindow;

        /// <summary>
        /// The list is built once here, so it reflects AxisInfo as it stood when the dialog was
        /// created.
        /// </summary>
        public AxisDeleteVM(Window window, int selectedAxis)
        {
            _thisWindow = window;

            // Link buttons and actions
            Button_Delete = CreateCommand((v) => ButtonDeleteAxis());
            Button_Cancel = CreateCommand((v) => ButtonCancel());

            // プルダウンに表示する値を作成(表示名称にIDをつけて出力する)
            ParamManage paramMng = ParamManage.GetInstance();

            ObservableCollection<ComboBoxBase> comboBoxList = new ObservableCollection<ComboBoxBase>();
            // Each Id is the AxisInfo index, shown as three digits, for example "003：".
            for (int i = 0; i < paramMng.AxisInfo.Count; i++)
            {
                string id = string.Format("{0:D3}", i) + "：";
                comboBoxList.Add(new ComboBoxBase() { Id = i, Description = id + paramMng.AxisInfo[i].ShowName });
            }
            AxisShowNameSource = comboBoxList;
            // An AxisInfo index, so the combo box finds a matching Id. A value with no match leaves
            // nothing shown as selected.
            AxisShowNameSelected = selectedAxis;

            // スレーブアドレスの表示
            SlaveAddress = "--";
        }

        /// <summary>
        /// モータ情報を削除する処理と、画面を閉じる処理
        /// </summary>
        public void ButtonDeleteAxis()
        {
            // 閉じる動作で起こる挙動を関連画面の裏側で起こさないための準備
            WindowManage winMng = WindowManage.GetInstance();
            winMng.CloseAll();

            ParamManage paramMng = ParamManage.GetInstance();
            // Because each Id equals its AxisInfo index, the selected Id can be handed to
            // DeleteMotor as the axis position.
            paramMng.DeleteMotor(AxisShowNameSelected);

            winMng.MainWindow_UpdateAxis();       // 軸削除情報の更新

            // DialogResult is never set, so a ShowDialog caller receives false even after a
            // delete.
            _thisWindow.Close();
        }

        // 軸削除画面を閉じる
        public void ButtonCancel()
        {
            _thisWindow.Close();
        }
    }
}
