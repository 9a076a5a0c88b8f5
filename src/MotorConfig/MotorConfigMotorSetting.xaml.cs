/*
 * Code-behind for the motor selection page; besides loading its XAML, it opens a torque-speed
 * reference from a button.
 */
using log4net;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace MotorSupport.MotorConfig
{
    /// <summary>
    /// MotorConfigMotorSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class MotorConfigMotorSetting : Page
    {
        public MotorConfigMotorSetting()
        {
            InitializeComponent();
        }

        private void HyperlinkClick_TorqueSpeed(object sender, RoutedEventArgs e)
        {
            try
            {
                Button Button = (Button)sender;

                // Tag holds the target string, and shell execution lets the operating system open
                // either a URL or a local file with its default handler. Failures are logged and
                // not rethrown.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Button.Tag.ToString()) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(ex.Message);
                log.Error(ex.StackTrace);
            }
        }
    }
}
