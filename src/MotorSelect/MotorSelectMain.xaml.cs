/*
 * Shows the motor selection pages in a navigation window whose view model passes the window to
 * MotorSelectPageManage, and converts doubles to text for display and back for edits.
 */
using MotorSupport.ViewModel;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Navigation;

namespace MotorSupport.MotorSelect
{
	/// <summary>
	/// MotorSelectMain.xaml の相互作用ロジック
	/// </summary>
	public partial class MotorSelectMain : NavigationWindow
	{
		public MotorSelectMain()
		{
			InitializeComponent();
			DataContext = new MotorSelectMainVM(this);
		}
	}

	/// <summary>
	/// ViewModel
	/// </summary>
	class MotorSelectMainVM : ViewModelBase
	{
		public MotorSelectMainVM(MotorSelectMain win)
		{
			MotorSelectPageManage.mainWin = win;
		}
	}

	[ValueConversion(typeof(double), typeof(string))]
	public class DoubleConverter : IValueConverter
	{
		public Object Convert(Object value, Type targetType,
		Object parameter, CultureInfo culture)
		{
			var val = (double)value;
			// G5 keeps five significant digits: 1234.5678 shows as "1234.6", and 123456 shows as
			// "1.2346E+05".
			return string.Format("{0:G5}", val);
		}

		public Object ConvertBack(Object value, Type targetType,
		Object parameter, CultureInfo culture)
		{
			var val = value as string;
			try
			{
				return Double.Parse(val, NumberStyles.Float);
			}
			catch
			{
				// Null or unparsable text returns UnsetValue, so the binding leaves the source
				// value unchanged.
				return DependencyProperty.UnsetValue;
			}
		}
	}
}
