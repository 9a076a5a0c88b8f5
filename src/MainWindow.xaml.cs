/*
 * Code-behind for the main window. The constructor builds a MainWindowVM and makes it the
 * DataContext. Most buttons open a feature window through the shared WindowManage instance, keyed
 * by WindowManageType, and some of them then reset the view model to tab 0. The project, tool and
 * product-write dialogs are modal. After the project and tool dialogs, the view model is refreshed
 * and ParamAutoSync.CheckParamSync runs. Closing the main window asks WindowManage to close all of
 * its windows.
 */
using MotorSupport.Common;
using MotorSupport.Menu;
using MotorSupport.Product;
using MotorSupport.ZalvaFen;
using System;
using System.Diagnostics;
using System.Windows;

namespace MotorSupport
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Created in the constructor. The handlers below call into it after dialogs close, so the
		/// bound state follows changes made in those dialogs.
		/// </summary>
		public MainWindowVM mainWindowVM;
		private readonly WindowManage _windowManage = WindowManage.GetInstance();
		public MainWindow()
		{
			InitializeComponent();
			// The view model constructor registers this window and itself with WindowManage and
			// reads the current project and communication state. It needs the window built by
			// InitializeComponent, and it must exist before it is set as DataContext.
			mainWindowVM = new MainWindowVM(this);
			DataContext = mainWindowVM;
		}
		//
		private void ButtonClick_ProjectInfo(object sender, RoutedEventArgs e)
		{
			ProjectInfo win = new ProjectInfo
			{
				Owner = this
			};
			// ShowDialog blocks until the dialog closes, so UpdateProject and the sync check below
			// see the project as the dialog left it.
			win.ShowDialog();
			mainWindowVM.UpdateProject();
			//  一部のパラメータを強制設定
			ParamAutoSync.GetInstance().CheckParamSync();
		}
		private void MenuItem_Click_ToolConfig(object sender, RoutedEventArgs e)
		{
			ToolConfig win = new ToolConfig
			{
				Owner = this
			};
			win.ShowDialog();
			// Re-reads whether communication is open after the tool settings may have changed it.
			// That call also passes the state to ParamAutoSync before the forced parameter sync
			// runs.
			mainWindowVM.UpdateCommOpen();
			//  一部のパラメータを強制設定
			ParamAutoSync.GetInstance().CheckParamSync();
		}
		private void MenuItem_Click_SpecialDataRw(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.SpecialDataRw);
		}
		private void MenuItem_Click_ZalvaFen(object sender, RoutedEventArgs e)
		{
			// 共通ウィンド
			TrialEtc win = new TrialEtc
			{
				Owner = this,
			};
			// Created directly and shown modeless, not through WindowManage, so each click makes a
			// new instance and the main window stays usable.
			win.Show();
		}
		//
		private void ButtonClick_MotorSelect(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.MotorSelect);
			// After the window is opened, the main window goes back to tab 0. ChangeTab only sets
			// TabSelected.
			mainWindowVM.ChangeTab(0);
		}
		private void ButtonClick_MotorConfig(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.MotorConfig);
			mainWindowVM.ChangeTab(0);
		}
		private void Button_Click_InertiaEstimation(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.InertiaEstimation);
		}
		private void Button_Click_ServoAdjustment(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.ServoAdjustmen);
		}
		private void Button_Click_SensorConfig(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.SensorConfig);
		}
		private void Button_Click_ModeConfig(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.ModeConfig);
		}
		private void Button_Click_OriginReturnTest(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.OriginReturnTest);
		}
		private void Button_Click_PtpTestOperation(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.PtpTestOperation);
		}
		private void Button_Click_PtpBlockOperation(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.PtpBlockOperation);
		}
		private void Button_Click_SpeedTest(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.SpeedTest);
		}
		private void Button_Click_IoTableConfig(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.IoTableConfig);
		}
		private void Button_Click_ProductWrite(object sender, RoutedEventArgs e)
		{
			// Modal, and unlike the project and tool dialogs, nothing is refreshed after it
			// closes.
			ProductWrite win = new ProductWrite
			{
				Owner = this
			};
			win.ShowDialog();
		}
		private void Button_Click_ProductBackup(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.ProductBackup);
		}
		private void Button_Click_ParamList(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.ParameterList);
			mainWindowVM.ChangeTab(0);
		}
		private void Button_Click_WaveformMain(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.Waveform);
			mainWindowVM.ChangeTab(0);
		}
		private void Button_Click_FreqAnalyze(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.FreqAnalyze);
		}
		private void Button_Click_CsigAdjust(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.CsigAdjust);
		}
		private void Button_Click_CsigConfig(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.CsigConfig);
		}
		private void Button_Click_AngleErrorTest(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.AngleErrorTest);
		}
		private void Button_Click_MntoutWatch(object sender, RoutedEventArgs e)
		{
			_windowManage.Open(WindowManageType.MntoutWatch);
		}
		private void Button_Click_MessageList(object sender, RoutedEventArgs e)
		{
			// The PDF path is built from the application's base directory, not the current working
			// directory.
			string filePath = AppDomain.CurrentDomain.BaseDirectory + @"\Pdf\MessageList.pdf";
			//
			Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
		}

		//
		protected virtual void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Runs on any close of the main window, whether from the close button or the title
			// bar.
			_windowManage.CloseAll();
		}
		private void ButtonClick_Close(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
