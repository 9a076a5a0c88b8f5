/*
 * Window code-behind that loads its XAML layout and closes from a button click handler.
 */
using System.Windows;

namespace MotorSupport.Adjustment
{
	/// <summary>
	/// モード設定画面
	/// </summary>
	public partial class ModeConfig : Window
	{
		public ModeConfig()
		{
			InitializeComponent();
		}

		private void ButtonClick_Close(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
