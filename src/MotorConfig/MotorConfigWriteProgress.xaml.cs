/*
 * Progress window for writing a configuration; closing it passes the view model's WriteSuccess
 * back as DialogResult, so a caller using ShowDialog learns the outcome.
 */
using System.Windows;

namespace MotorSupport.MotorConfig
{
    /// <summary>
    /// MotorConfigWriteProgress.xaml の相互作用ロジック
    /// </summary>
    public partial class MotorConfigWriteProgress : Window
    {
        public MotorConfigWriteProgress()
        {
            InitializeComponent();
        }

        public void ButtonClick_Close(object sender, RoutedEventArgs e)
        {
            MotorConfigWriteProgressVM vm = (MotorConfigWriteProgressVM)DataContext;

            DialogResult = vm.WriteSuccess;
            Close();
        }
    }
}
