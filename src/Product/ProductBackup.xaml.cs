/*
 * Code-behind for the backup window: it loads the XAML-defined layout and closes the window when
 * its close button is clicked.
 */
using System.Windows;

namespace MotorSupport.Product
{
    /// <summary>
    /// ProductBackup.xaml の相互作用ロジック
    /// </summary>
    public partial class ProductBackup : Window
    {
        public ProductBackup()
        {
            InitializeComponent();
        }

        private void ButtonClick_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
