/*
 * Code-behind for the operation-condition page. Its input filter works like the ball-screw page's:
 * a minus only in an empty box, and otherwise only digits, '.', 'e', 'E' and '-'. The help handler
 * is empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace MotorSupport.MotorSelect
{
  /// <summary>
  /// MotorSelectPageOperationCondition.xaml の相互作用ロジック
  /// </summary>
  public partial class MotorSelectPageOperationCondition : Page
  {
    public MotorSelectPageOperationCondition()
    {
      InitializeComponent();
    }


    private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      TextBox tb = (TextBox)sender;
      Regex re = new Regex("[^0-9.eE-]+");
      if (tb.Text.Length > 0 && e.Text == "-")
      {
        e.Handled = true;
        return;
      }
      string strProcessed = tb.Text + e.Text;
      e.Handled = re.IsMatch(strProcessed);
      return;
    }

    private void ButtonClick_ShowHelp(object sender, RoutedEventArgs e)
    {

    }
  }
}
