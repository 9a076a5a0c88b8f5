/*
 * Code-behind for the rotary reducer load torque window. It registers itself in
 * MotorSelectPageManage so its view model can close it, and it restricts typed characters in its
 * numeric boxes.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

using System.Windows;

namespace MotorSupport.MotorSelect
{
    /// <summary>
    /// CalcRotaryReducerLoadTorque.xaml の相互作用ロジック
    /// </summary>
    public partial class CalcRotaryReducerLoadTorque : Window
    {
        public CalcRotaryReducerLoadTorque()
        {

            InitializeComponent();
            MotorSelectPageManage.CalcRotaryReducerLoadTorque = this;
        }
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var box = (TextBox)sender;
            Regex reg = new Regex(@"[^0-9.eE-]+");
            //入力されたテキスト
            if(box.Text.Length > 0 && e.Text == "-")
            {
                // A minus is accepted only while the box is still empty, so it can only lead the
                // number.
                e.Handled = true;
                return;
            }
            string str = box.Text + e.Text;

            // The check covers existing text plus the new input, so any character other than
            // digits, '.', 'e', 'E' or '-' blocks the keystroke.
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
