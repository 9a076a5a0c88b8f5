/*
 * Code-behind for the rotary-reducer condition page. It filters typed characters in numeric boxes
 * and opens the two calculation windows as modal dialogs owned by the navigation window.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MotorSupport.MotorSelect
{
	/// <summary>
	/// MotorSelectPageRotaryReducerCondition.xaml の相互作用ロジック
	/// </summary>
	public partial class MotorSelectPageRotaryReducerCondition : Page
	{
		public MotorSelectPageRotaryReducerCondition()
		{
			InitializeComponent();
		}

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            var textBox = (TextBox)sender;
            // Same rule as the other pages: '-' only into an empty box, and otherwise only digits,
            // '.', 'e', 'E' and '-'.
            var regex = new Regex("[^0-9.eE-]+");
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

        private void ButtonClick_CalcRotaryReducerLoadInertia(object sender, RoutedEventArgs e)
        {
            // Setting Owner keeps the dialog tied to the navigation window.
            Window window = new CalcRotaryReducerLoadInertia
            {
                Owner = MotorSelectPageManage.mainWin
            };
            // ShowDialog blocks this handler until the inertia window closes.
            window.ShowDialog();
        }

		/// <summary>
		/// Works the same way as the inertia button, but opens the load-torque calculator.
		/// </summary>
		private void ButtonClick_CalcRotaryReducerLoadTorque(object sender, RoutedEventArgs e)
		{
			Window window = new CalcRotaryReducerLoadTorque
			{
				Owner = MotorSelectPageManage.mainWin
			};
			window.ShowDialog();
		}

		/// <summary>
		/// ヘルプボタン押下後処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButtonClick_ShowHelp(object sender, RoutedEventArgs e)
        {

        }
    }
}
