/*
 * Window code-behind that loads its XAML content and closes itself from a button click handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotorSupport.AbsoEmulation
{
	public partial class AbsoEmuEvaluation : Window
	{
		public AbsoEmuEvaluation()
		{
			InitializeComponent();
		}

		private void ButtonClick_Close(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
