/*
 * Window code-behind that loads its XAML and closes itself from a button click handler.
 */
using System.Windows;

namespace MotorSupport.Adjustment
{
	/// <summary>
	/// 慣性モーメント算出画面
	/// </summary>
	public partial class InertiaEstimation : Window
	{
		public InertiaEstimation()
		{
			InitializeComponent();
		}

		private void ButtonClick_Close(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
