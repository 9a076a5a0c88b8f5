/*
 * Code-behind for the ball-screw condition page: it keeps typed input to number characters and
 * opens the ball-screw inertia calculator as a modal dialog owned by the shared main window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace MotorSupport.MotorSelect
{
  /// <summary>
  /// MotorSelectPageBallScrewCondition.xaml の相互作用ロジック
  /// </summary>
  public partial class MotorSelectPageBallScrewCondition : Page
  {
    public MotorSelectPageBallScrewCondition()
    {
      InitializeComponent();
    }

    private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      TextBox tb = (TextBox)sender;
      Regex re = new Regex("[^0-9.eE-]+");
      // A minus is refused whenever the box already holds text, so it can only go in as the first
      // character.
      if (tb.Text.Length > 0 && e.Text == "-")
      {
        e.Handled = true;
        return;
      }
      string strProcessed = tb.Text + e.Text;
      // The existing text plus the new input is tested, and any character other than a digit, '.',
      // 'e', 'E' or '-' marks the input handled, which drops it.
      e.Handled = re.IsMatch(strProcessed);
      return;
    }

    private void ButtonClick_CalcBallScrewInertia(object sender, RoutedEventArgs e)
    {
      var BallScrewInertiaWin = new CalcBallScrewInertia();
      BallScrewInertiaWin.Owner = MotorSelectPageManage.mainWin;
      BallScrewInertiaWin.ShowDialog();
    }

    private void ButtonClick_ShowHelp(object sender, RoutedEventArgs e)
    {

    }
  }
}
