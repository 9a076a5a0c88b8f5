/*
 * Window code-behind for the speed command test: one button opens the waveform window through
 * WindowManage, and the other closes this window.
 */
using System.Windows;

using MotorSupport.Common;
using MotorSupport.ViewModel;
using MotorSupport.Param;

namespace MotorSupport.TestRun
{
	/// <summary>
	/// 速度指令動作
	/// </summary>
	public partial class SpeedTest : Window
	{
		public SpeedTest()
		{
			InitializeComponent();
		}
		
		private void ButtonClick_ShowWaveform(object sender, RoutedEventArgs e)
		{
			WindowManage windowManage = WindowManage.GetInstance();
			windowManage.Open(WindowManageType.Waveform);
		}

		private void ButtonClick_Close(object sender, RoutedEventArgs e)
		{
			Close();
		}

	}
}
