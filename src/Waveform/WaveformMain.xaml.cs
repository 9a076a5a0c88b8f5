/*
 * Waveform window: it opens the setup dialog modally, and when it closes it calls the static
 * WaveformModel.ActionDestoryComm.
 */
using System.Windows;

namespace MotorSupport.Waveform
{
	/// <summary>
	/// WaveformMain.xaml の相互作用ロジック
	/// </summary>
	public partial class WaveformMain : Window
	{
		private readonly WaveformModel _waveformModel = WaveformModel.GetInstance();
		public WaveformMain()
		{
			InitializeComponent();
		}
		private void Button_Click_Waveform_Setup(object sender, RoutedEventArgs e)
		{
			var win = new WaveformSetup
			{
				Owner = this
			};
			win.ShowDialog();
		}

		private void ButtonClick_Close(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
		protected virtual void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Runs on every close, including the close button's this.Close().
			WaveformModel.ActionDestoryComm();
		}
	}
}
