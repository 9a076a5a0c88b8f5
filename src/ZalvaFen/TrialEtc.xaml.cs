/*
 * Code-behind for a launcher window in which each button handler opens one test or tool window as
 * a modeless child. Setting Owner keeps each child above this window and closes it when this
 * window closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotorSupport.ZalvaFen
{
    /// <summary>
    /// TrialEtc.xaml の相互作用ロジック
    /// </summary>
    public partial class TrialEtc : Window
    {
        public TrialEtc()
        {
            InitializeComponent();
        }

        private void Button_Click_ParamList(object sender, RoutedEventArgs e)
        {
            // Show returns at once without blocking, so each further click opens another copy of
            // the window.
            PreParamList window = new PreParamList { Owner = this };
            window.Show();
        }

        private void Button_Click_Modbust(object sender, RoutedEventArgs e)
        {
            CommModbusTest window = new CommModbusTest { Owner = this };
            window.Show();
        }

        private void Button_Click_CommManageTest(object sender, RoutedEventArgs e)
        {
            CommManageTest window = new CommManageTest { Owner = this };
            window.Show();
        }

        private void Button_Click_DataUpdate(object sender, RoutedEventArgs e)
        {
            ParamUpdate window = new ParamUpdate { Owner = this };
            window.Show();
        }

        private void Button_Click_StyleTrial(object sender, RoutedEventArgs e)
        {
            StyleTrial window = new StyleTrial { Owner = this };
            window.Show();
        }
    }
}
