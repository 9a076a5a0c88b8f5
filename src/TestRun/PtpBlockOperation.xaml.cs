/*
 * Code-behind for a test-run window with two buttons: one asks the shared WindowManage instance to
 * open the waveform window, and the other closes this window.
 */
using System.Windows;
using MotorSupport.Common;
using MotorSupport.Comm;
using MotorSupport.Param;


namespace MotorSupport.TestRun
{
    /// <summary>
    /// PtpBlockOperation.xaml の相互作用ロジック
    /// </summary>
    public partial class PtpBlockOperation : Window
    {
        /// <summary>
        /// Constracter
        /// </summary>
        public PtpBlockOperation()
        {
            InitializeComponent();
        }

//--------------------------------------------------------------------------
		///<summary>
        ///動作波形表示ボタンイベントハンドラ
        ///</summary>
		///<param name="sender"></param>
		///<param name="e"></param>
        //--------------------------------------------------------------------------
        private void ButtonClick_ShowWaveform(object sender, RoutedEventArgs e)
        {
            WindowManage windowManage = WindowManage.GetInstance();
            // Opening goes through the shared manager rather than creating a window here, so the
            // manager decides how the waveform window is shown.
            windowManage.Open(WindowManageType.Waveform);
        }

//--------------------------------------------------------------------------
		///<summary>
		/// 閉じるボタンイベントハンドラ
		///</summary>
		///<param name="sender"></param>
		///<param name="e"></param>
		//--------------------------------------------------------------------------
        private void ButtonClick_Close(object sender, RoutedEventArgs e)
        {
            // Closes only this window; a waveform window opened from it is left to the manager.
            this.Close();
        }

    }
}
