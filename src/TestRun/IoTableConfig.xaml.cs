/*
 * Code-behind for a WPF window that only loads its XAML layout and closes itself when its close
 * button handler runs.
 */
using System.Windows;

namespace MotorSupport.TestRun
{
    /// <summary>
    /// IoTableConfig.xaml の相互作用ロジック
    /// </summary>
    public partial class IoTableConfig : Window
    {

        public IoTableConfig()
        {
            InitializeComponent();
        }

        private void ButtonClick_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
