/*
 * Code-behind for a window with two buttons: one asks the WindowManage instance to open the
 * Waveform window, and the other closes this window.
 */
using MotorSupport.Common;
using System.Windows;

namespace MotorSupport.Adjustment
{
    /// <summary>
    /// ServoAdjustment.xaml の相互作用ロジック
    /// </summary>
    public partial class ServoAdjustment : Window
    {
        public ServoAdjustment()
        {
            InitializeComponent();
        }

        #region Event

        private void ButtonClick_ShowWaveform(object sender, RoutedEventArgs e)
        {
            var windowManage = WindowManage.GetInstance();
            // The window is opened through WindowManage and not constructed here.
            windowManage.Open(WindowManageType.Waveform);
        }

        private void ButtonClick_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
