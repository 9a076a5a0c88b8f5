/*
 * Keeps one shared registry of tool windows, with at most one live window per WindowManageType
 * held in an array slot indexed by the enum value. Open either brings an existing window forward
 * through the dispatcher, or it creates the matching window, hooks its Closed event to clear the
 * slot and shows it. The CloseAll methods close and clear slots in bulk. The main window and its
 * view model must be registered through MainWindow_Set before the MainWindow_ methods are called,
 * since those methods use the references directly.
 */
using log4net;
using MotorSupport.Adjustment;
using MotorSupport.CalcMotor;
using MotorSupport.Display;
using MotorSupport.MotorConfig;
using MotorSupport.MotorSelect;
using MotorSupport.Param;
using MotorSupport.Product;
using MotorSupport.ResolverTest;
using MotorSupport.TestRun;
using MotorSupport.Waveform;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace MotorSupport.Common
{
	/// <summary>
	/// ウィンドウを統括する
	/// </summary>
	public class WindowManage
	{
		/// <summary>
		/// 単一の場合にインスタンスにする
		/// </summary>
		private static readonly WindowManage _instance = new WindowManage();
		/// <summary>
		/// Every caller shares the single instance created at type initialisation, so all callers
		/// see the same slot array.
		/// </summary>
		public static WindowManage GetInstance()
		{
			return _instance;
		}

		// ウィンドウの表示フラグ
		private readonly Window[] _multiWindow;

		//MainWindowへポインタ
		private Window _mainWindow = null;
		/// <summary>
		/// Both references stay null until MainWindow_Set runs.
		/// </summary>
		private MainWindowVM _mainWindowVM = null;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private WindowManage()
		{
			// One slot per enum member; indexing by (int)type relies on the enum values running
			// from 0 without gaps.
			_multiWindow = new Window[Enum.GetValues(typeof(WindowManageType)).Length];
			// Array elements already default to null; the loop only makes the empty state
			// explicit.
			for (int i = 0; i < _multiWindow.Length; i++)
			{
				_multiWindow[i] = null;
			}
		}

		/// <summary>
		/// ウィンドウ表示
		/// </summary>
		/// <param name="type"></param>
		public void Open(WindowManageType type)
		{
			int index = (int)type;

			// 既に表示されている場合
			if (_multiWindow[index] != null)
			{
				// A repeat Open never creates a second window of the same type; it only restores
				// and activates the existing one.
				Active(_multiWindow[index]);
			}
			else
			{
				switch (type)
				{
					case WindowManageType.MotorSelect:
						_multiWindow[index] = new MotorSelectMain();
						break;

					case WindowManageType.MotorConfig:
						_multiWindow[index] = new MotorConfigMain();
						break;

					case WindowManageType.InertiaEstimation:
						_multiWindow[index] = new InertiaEstimation();
						break;

					case WindowManageType.ServoAdjustmen:
						_multiWindow[index] = new ServoAdjustment();
						break;

					case WindowManageType.SensorConfig:
						_multiWindow[index] = new SensorConfig();
						break;

					case WindowManageType.ModeConfig:
						_multiWindow[index] = new ModeConfig();
						break;

					case WindowManageType.OriginReturnTest:
						_multiWindow[index] = new OriginReturnTest();
						break;

					case WindowManageType.PtpTestOperation:
						_multiWindow[index] = new PtpTestOperation();
						break;

					case WindowManageType.PtpBlockOperation:
						_multiWindow[index] = new PtpBlockOperation();
						break;

					case WindowManageType.SpeedTest:
						_multiWindow[index] = new SpeedTest();
						break;

					case WindowManageType.IoTableConfig:
						_multiWindow[index] = new IoTableConfig();
						break;

					case WindowManageType.ProductBackup:
						_multiWindow[index] = new ProductBackup();
						break;

					case WindowManageType.ParameterList:
						_multiWindow[index] = new ParamList();
						break;

					case WindowManageType.Waveform:
						_multiWindow[index] = new WaveformMain();
						break;

					case WindowManageType.FreqAnalyze:
						_multiWindow[index] = new FrequencyAnalyze();
						break;

					case WindowManageType.SpecialDataRw:
						_multiWindow[index] = new MotorSupport.Menu.SpecialDataRw();
						break;

					case WindowManageType.CsigAdjust:
						_multiWindow[index] = new CsigAdjust();
						break;

					case WindowManageType.CsigConfig:
						_multiWindow[index] = new CsigConfig();
						break;

					case WindowManageType.AngleErrorTest:
						_multiWindow[index] = new AngleErrorTest();
						break;

					case WindowManageType.MntoutWatch:
						_multiWindow[index] = new MntoutWatch();
						break;

					default:
						ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
						logger.Error("case文の異常");
						break;
				}

				// 初回の場合
				_multiWindow[index].Closed += (obj, args) => Close(type);
				// Show is non-modal, so Open returns at once; the Closed handler subscribed just
				// before this clears the slot when the user closes the window.
				_multiWindow[index].Show();
			}
		}

		/// <summary>
		/// アクティブにする
		/// </summary>
		/// <param name="window"></param>
		private void Active(Window window)
		{
			// Activation is queued with BeginInvoke on the window's own dispatcher, so this call
			// returns immediately and the work runs on that window's UI thread.
			window.Dispatcher.BeginInvoke(new Action(() => ActiveDispatcher(window)));
		}
		private void ActiveDispatcher(Window window)
		{
			// バグ対策、削除禁止
			if (window.WindowState == WindowState.Minimized)
			{
				// A minimized window is first restored to Normal, so the window that Activate
				// brings forward is shown at its normal size.
				window.WindowState = WindowState.Normal;
			}

			window.Activate();
		}

		/// <summary>
		/// ウィンドウを消す
		/// </summary>
		/// <param name="type"></param>
		private void Close(WindowManageType type)
		{
			// Called from each window's Closed handler; clearing the slot lets the next Open build
			// a new window.
			_multiWindow[(int)type] = null;
		}

		/// <summary>
		/// 全てのウィンドウを消す
		/// </summary>
		public void CloseAll()
		{
			for (int i = 0; i < _multiWindow.Length; i++)
			{
				if (_multiWindow[i] != null)
				{
					// Close raises Closed, which already nulls the slot through Close(type); the
					// explicit null on the next line leaves the same result.
					_multiWindow[i].Close();
					_multiWindow[i] = null;
				}
			}
		}

		/// <summary>
		/// モータエディタ以外のウィンドウを全て消す
		/// </summary>
		public void CloseAll_forMotorConfig()
		{
			for (int i = 0; i < _multiWindow.Length; i++)
			{
				// The MotorConfig slot is skipped, so that window and its registration survive
				// while every other window closes.
				if ( (_multiWindow[i] != null) && (i != (int)WindowManageType.MotorConfig) )
				{
					_multiWindow[i].Close();
					_multiWindow[i] = null;
				}
			}
		}


		/// <summary>
		/// メインウィンドウへポインタを登録
		/// </summary>
		/// <param name="mainWindow"></param>
		public void MainWindow_Set(MainWindow mainWindow, MainWindowVM mainWindowVM)
		{
			// Stores the references that the MainWindow_ methods use; a later call replaces the
			// earlier ones.
			_mainWindow = mainWindow;
			_mainWindowVM = mainWindowVM;
		}

		/// <summary>
		/// 軸情報を描画
		/// </summary>
		public void MainWindow_UpdateAxis()
		{
			// Delegates directly to the registered view model.
			_mainWindowVM.UpdateAxis();
		}

		/// <summary>
		/// アラーム情報を一括表示
		/// </summary>
		public void MainWindow_ShowAlerm()
		{
			AlermManage alermManage = AlermManage.GetInstance();
			var alerms = alermManage.GetCurrentAlermList();
			// With nothing pending, no dialog appears and nothing is cleared.
			if (alerms == null || alerms.Count == 0)
			{
				return;
			}
			// 一行に発生箇所と内容。表示した行は消して、次の通知で繰り返さない
			string message = string.Join(Environment.NewLine, alerms.Select(a => a.Occur + " : " + a.Contents));
			// Clearing happens before the dialog is queued; the message string already holds the
			// text, so it no longer depends on the list.
			alermManage.ClearAllCurrentAlerm();
			// 通信のコールバック（別スレッド）からも呼ばれるため、メインウィンドウのディスパッチャで表示する
			_mainWindow.Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(_mainWindow, message, "アラーム", MessageBoxButton.OK, MessageBoxImage.Error)));
		}

		/// <summary>
		/// アラーム情報をウィンドウに描画
		/// </summary>
		/// <param name="active"></param>
		public void MainWindow_UpdateAlarm(bool active)
		{
			// The view model refresh runs on the caller's thread; only the activation step goes
			// through the dispatcher.
			_mainWindowVM.UpdateAlarm();

			if( active )
			{
				// Uses the same restore-and-activate path as Open, bringing the main window
				// forward only when active is true.
				Active(_mainWindow);
			}
		}

	}
}
