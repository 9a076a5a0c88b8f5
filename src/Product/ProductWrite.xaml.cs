/*
 * Code-behind for a window that loads its XAML layout and closes when its close button is clicked.
 */
using System.Windows;

namespace MotorSupport.Product
{
	/// <summary>
	/// ProductWrite.xaml の相互作用ロジック
	/// </summary>
	public partial class ProductWrite : Window
	{
		public ProductWrite()
		{
			InitializeComponent();
		}

		private void ButtonClick_Close(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
