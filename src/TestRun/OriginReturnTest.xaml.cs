/*
 * Code-behind for a window whose buttons either open the sensor configuration window through the
 * shared WindowManage instance or close this window.
 */
using System.Windows;
using System.Windows.Controls;
using MotorSupport.Common;


namespace MotorSupport.TestRun {
    public partial class OriginReturnTest : Window {
        public OriginReturnTest() {
            InitializeComponent();
        }

        private void ButtonClick_SensorConfig(object sender, RoutedEventArgs e)
        {
            WindowManage control = WindowManage.GetInstance();
            control.Open(WindowManageType.SensorConfig);
        }

        private void ButtonClick_Close(object sender, RoutedEventArgs e) {
            this.Close();
        }

    }
}
