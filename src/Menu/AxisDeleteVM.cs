/*
 * Backs a dialog that deletes one axis. It lists the axes from the ParamManage singleton and
 * preselects one. Delete closes every managed window, removes the chosen axis's motor, refreshes
 * the main window's axis display and closes the dialog with DialogResult true. Cancel closes it
 * with false.
 */
using MotorSupport.Common;
using MotorSupport.Param;
using MotorSupport.ViewModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;


namespace MotorSupport.Menu
{
    public class AxisDeleteVM : ViewModelBase
    {
        public ICommand Button_Delete { get; private set; }
        public ICommand Button_Cancel { get; private set; }

        public ObservableCollection<ParamManage_AxisItem> AxisSource { get; private set; }
        public int AxisSelected
        {
            get => _axisSelected;
            set => SetProperty(ref _axisSelected, value);
        }
        private int _axisSelected;

        private Window _thisWindow;


        public AxisDeleteVM(Window window, int defaultSelected)
        {
            _thisWindow = window;

            this.Button_Delete = this.CreateCommand(v => { this.ButtonDeleteAxis(); });
            this.Button_Cancel = this.CreateCommand(v => { this.ButtonCancel(); });

            ParamManage paramManage = ParamManage.GetInstance();
            this.AxisSource = paramManage.GetAxisItems();

            // defaultSelected is a position in AxisSource, while AxisSelected stores that item's
            // Id; a negative value falls back to the first item. Both branches need AxisSource to
            // be non-empty and defaultSelected to be below its count.
            if (defaultSelected >= 0)
            {
                this.AxisSelected = this.AxisSource[defaultSelected].Id;
            }
            else
            {
                this.AxisSelected = this.AxisSource[0].Id;
            }
        }

        public void ButtonDeleteAxis()
        {
            WindowManage windowManage = WindowManage.GetInstance();
            // The order matters: windows are closed before DeleteMotor, and the main window is
            // refreshed only after it, so the list it shows already lacks the deleted axis.
            windowManage.CloseAll();
            ParamManage paramManage = ParamManage.GetInstance();
            paramManage.DeleteMotor(this.AxisSelected);
            windowManage.MainWindow_UpdateAxis();
            _thisWindow.DialogResult = true;
            _thisWindow.Close();
        }

        public void ButtonCancel()
        {
            _thisWindow.DialogResult = false;
            _thisWindow.Close();
        }
    }
}
