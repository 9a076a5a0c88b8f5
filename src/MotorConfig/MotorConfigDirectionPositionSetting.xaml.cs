/*
 * Code-behind for a WPF page that screens each typed character in its numeric text boxes before it
 * reaches the box.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MotorSupport.MotorConfig
{
    /// <summary>
    /// MotorConfigDirectionPositionSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class MotorConfigDirectionPositionSetting : Page
    {
        public MotorConfigDirectionPositionSetting()
        {
            InitializeComponent();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            var textBox = (TextBox)sender;
            var regex = new Regex("[^0-9.eE-]+");
            // The input is refused when the box already holds text and the character is '-', so a
            // minus can only start an empty box. Otherwise the current text plus the typed text is
            // rejected if it contains any character other than digits, '.', 'e', 'E' or '-'.
            if (textBox.Text.Length > 0 && e.Text == "-")
            {
                e.Handled = true;
            }

            else
            {
                var proposedText = textBox.Text + e.Text;
                e.Handled = regex.IsMatch(proposedText);
            }
        }

    }
}
