/*
 * Code-behind for the ball screw inertia window. Construction stores the window in
 * MotorSelectPageManage so its view model can close it later. A preview-text filter limits what
 * can be typed into its numeric boxes.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

using System.Windows;
namespace MotorSupport.MotorSelect
{
    /// <summary>
    /// CalcBallScrewInertia.xaml の相互作用ロジック
    /// </summary>
    public partial class CalcBallScrewInertia : Window
    {
        public CalcBallScrewInertia()
        {

            InitializeComponent();
            MotorSelectPageManage.CalcBallScrewInertia = this;
        }
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var box = (TextBox)sender;
            Regex reg = new Regex(@"[^0-9.eE-]+");
            //入力されたテキスト
            if(box.Text.Length > 0 && e.Text == "-")
            {
                // A minus typed while the box already holds any text is swallowed, so '-' can only
                // be the first character.
                e.Handled = true;
                return;
            }
            string str = box.Text + e.Text;

            // The regex checks the existing text plus the new input, so a keystroke is refused if
            // either contains a character other than a digit, '.', 'e', 'E' or '-'.
            if (reg.IsMatch(str))
            {

                e.Handled = true;

            }
            else
            {
                e.Handled = false;
            }
        }
        private void ButtonClick_ShowHelp(object sender, RoutedEventArgs e)
        {

        }
    }
}
