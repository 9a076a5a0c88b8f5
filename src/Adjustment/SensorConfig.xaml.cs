/*
 * Code-behind for a window that loads its XAML and closes itself from the close button's click
 * handler.
 */
using System.Windows;

namespace MotorSupport.Adjustment
{
    /// <summary>
    /// SensorConfig.xaml の相互作用ロジック
    /// </summary>
    public partial class SensorConfig : Window
    {
        public SensorConfig()
        {
            InitializeComponent();
        }

        #region Event

        private void ButtonClick_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
