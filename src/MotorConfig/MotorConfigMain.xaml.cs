/*
 * Navigation window that hosts the configuration pages. Its view model receives the window so it
 * can act as the shared navigation host.
 */
using MotorSupport.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace MotorSupport.MotorConfig
{
    /// <summary>
    /// MotorConfigMain.xaml の相互作用ロジック
    /// </summary>
    public partial class MotorConfigMain : NavigationWindow
	{
		public MotorConfigMain()
		{
			InitializeComponent();
			// Passing this window lets the view model store it as the navigation target used by
			// every page's Prev and Next.
			this.DataContext = new MotorConfigMainVM(this);
		}
	}
}
