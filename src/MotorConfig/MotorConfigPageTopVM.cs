/*
 * Backs the top page with a single command, NewSetting, which moves the shared main window to
 * PageList[1], the motor selection page, where a new configuration begins.
 */
using System.Windows.Input;
using System.Windows.Navigation;
using MotorSupport.Param;
using MotorSupport.ViewModel;
using System.Windows;

namespace MotorSupport.MotorConfig
{
    class MotorConfigPageTopVM : ViewModelBase
    {
        public ICommand NewSetting { get; private set; }

        public MotorConfigPageTopVM()
        {
            {
                NewSetting = CreateCommand(v => { ActionNewSetting(); }, null);
            }
        }

        public void ActionNewSetting()
        {
            MotorConfigPageManage.mainWin.NavigationService.Navigate(MotorConfigPageManage.PageList[1]);
        }
    }
}
