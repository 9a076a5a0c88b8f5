/*
 * Code-behind for the rotary reducer load inertia window. It registers itself in
 * MotorSelectPageManage so its view model can close it. It filters typed characters in the numeric
 * boxes and has a Cancel method that closes the window directly.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

using System.Windows;

namespace MotorSupport.MotorSelect
{
    /// <summary>
    /// CalcRotaryReducerLoadInertia.xaml の相互作用ロジック
    /// </summary>
    public partial class CalcRotaryReducerLoadInertia : Window
    {
        public CalcRotaryReducerLoadInertia()
        {
            InitializeComponent();
            MotorSelectPageManage.calcRotaryReducerLoadInertia = this;
        }
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var box = (TextBox)sender;
            Regex reg = new Regex(@"[^0-9.eE-]+");
            //入力されたテキスト
            if(box.Text.Length > 0 && e.Text == "-")
            {
                // A minus is rejected whenever the box already has text, so it can only start the
                // number.
                e.Handled = true;
                return;
            }
            string str = box.Text + e.Text;

            // Existing text and new input are tested together. One character outside digits, '.',
            // 'e', 'E' and '-' anywhere blocks the keystroke.
            if (reg.IsMatch(str))
            {

                e.Handled = true;

            }
            else
            {
                e.Handled = false;
            }
        }
        public void ButtonClick_Cancel()
        {
            // This closes the window itself rather than the registered reference the view model
            // uses.
            this.Close();
        }
        private void ButtonClick_ShowHelp(object sender, RoutedEventArgs e)
        {

        }
    }
}
