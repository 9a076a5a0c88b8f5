/*
 * Code-behind for the motor choice page: a button click opens the address stored in the button's
 * Tag through the shell, which starts the default handler for a URL or a file path.
 */
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MotorSupport.MotorSelect
{
  /// <summary>
  /// MotorSelectPageMotorChoice.xaml の相互作用ロジック
  /// </summary>
  public partial class MotorSelectPageMotorChoice : Page
  {
    public MotorSelectPageMotorChoice()
    {
      InitializeComponent();
    }

    private void ButtonClick_ShowHelp(object sender, RoutedEventArgs e)
    {

    }

    private void HyperlinkClick_TorqueSpeed(object sender, RoutedEventArgs e)
    {
      try
      {
        Button bt = (Button)sender;
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(bt.Tag.ToString()) { UseShellExecute = true });
      }
      catch (Exception ex)
      {
        // Any failure is logged with its message and stack trace and not rethrown, so the page
        // stays open.
        ILog _log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        _log.Error(ex.Message);
        _log.Error(ex.StackTrace);
      }
    }
  }
}
