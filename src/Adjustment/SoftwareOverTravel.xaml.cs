/*
 * Window code-behind that builds its XAML content and closes the window when the close button
 * handler runs.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotorSupport.Adjustment
{
    /// <summary>
    /// SoftwareOverTravel.xaml の相互作用ロジック
    /// </summary>
    public partial class SoftwareOverTravel : Window
    {
        public SoftwareOverTravel()
        {
            InitializeComponent();
        }

        private void ButtonClick_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
