/*
 * View model bound to the main window. It holds the CommManage and ParamManage singletons and
 * builds commands that map menu and button actions onto its methods. Creating, loading and saving
 * a project go through ParamManage, and each time UpdateAxis rebuilds the axis rows shown in the
 * list. The open/closed communication state is mirrored into ParamAutoSync, and the alarm list is
 * taken from AlarmManage on request. If a waveform trace JSON file is present at startup,
 * developer mode is turned on.
 */
using Microsoft.Win32;
using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.Param;
using MotorSupport.ZalvaFen;
using MotorSupport.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace MotorSupport
{
	public class MainWindowVM : ViewModelBase
	{
		/// <summary>
		/// Used as Owner for the modal axis add and delete dialogs.
		/// </summary>
		private readonly MainWindow _thisWindow;
		//
		private readonly CommManage _commManage = CommManage.GetInstance();
		private readonly ParamManage _paramManage = ParamManage.GetInstance();
		//
		private ObservableCollection<MainWindowVM_AxisInfo> _axisSource;
		private int _axisSelected;
		/// <summary>
		/// Stays Hidden unless the constructor finds the developer trace file.
		/// </summary>
		private Visibility _developerVisibility = Visibility.Hidden;
		//
		private bool _enableProject;
		private bool _commOpen;
		//
		private ObservableCollection<AlarmManage_Msg> _alarmItemsSource;
		private readonly AlermManage alermManage = AlermManage.GetInstance();
		public ICommand Menu_InitProject { get; private set; }
		public ICommand Menu_LoadProject { get; private set; }
		public ICommand Menu_SaveProject { get; private set; }
		public ICommand Button_DeleteAxis { get; private set; }
		public ICommand Button_AddAxis { get; private set; }
		public ICommand Button_AlarmCheck { get; private set; }
		public ICommand Button_ShowAlermHelp { get; private set; }
		public ICommand AddDeleteExec { get; private set; }
		public ICommand Button_Adjustment { get; private set; }
		public ICommand Button_TestRun { get; private set; }
		public ICommand Button_Factory { get; private set; }
		//
		private bool _isActive = false;
		private int _tabSelected = 0;
		//
		private static readonly OpenFileDialog _projectLoadDialog = new OpenFileDialog
		{
			Title = "プロジェクトを開く",
			FileName = "project.json",
			Filter = "すべてのファイル|*.*|JSON ファイル|*.json",
			FilterIndex = 2
		};
		/// <summary>
		/// Both file dialogs are static and reused, so after one use the next opening starts from
		/// the file name chosen last time.
		/// </summary>
		private static readonly SaveFileDialog _projectSaveDialog = new SaveFileDialog
		{
			Title = "プロジェクトの保存",
			FileName = "project.json",
			Filter = "すべてのファイル|*.*|JSON ファイル|*.json",
			FilterIndex = 2
		};
		//
		public MainWindowVM(MainWindow window)
		{
			_thisWindow = window;
			//
			Menu_InitProject = CreateCommand((v) => { InitProject(); }, null);
			Menu_LoadProject = CreateCommand((v) => { LoadProject(); }, null);
			Menu_SaveProject = CreateCommand((v) => { SaveProject(); }, null);
			Button_DeleteAxis = CreateCommand((v) => { DeleteAxis(); }, null);
			Button_AddAxis = CreateCommand((v) => { AddAxis(); }, null);
			Button_AlarmCheck = CreateCommand((v) => { AlarmCheck(); }, null);
			AddDeleteExec = CreateCommand((v) => { AddDeleteExecution(); }, null);
			// Tabs 1 to 3 are selected by these commands. Tab 0 is chosen by the main window
			// handlers and by resets in this class.
			Button_Adjustment = CreateCommand((v) => { ChangeTab(1); }, null);
			Button_TestRun = CreateCommand((v) => { ChangeTab(2); }, null);
			Button_Factory = CreateCommand((v) => { ChangeTab(3); }, null);
			//
			WindowManage.GetInstance().MainWindow_Set(window, this);
			//
			UpdateAxis();
			// Done after UpdateAxis so that at startup both IsActive and CommOpen match the
			// current project and connection.
			UpdateCommOpen();
			//
			string waveformJsonFile = "./_WaveformTrace.json";
			// The relative path is resolved against the current working directory. The file's
			// presence alone turns on developer mode, and its path is also passed to the waveform
			// trace setup.
			if (File.Exists(waveformJsonFile))
			{
				_paramManage.DeveloperModeEnable();
				DeveloperVisibility = Visibility.Visible;
				_commManage.WaveformInit_AddTrace(waveformJsonFile);
			}
			TabSelected = 0;
		}
		//
		/** @brief  DeveloperVisibility
		 * @param   -none-
		 * @retval  -none-
		 */
		public Visibility DeveloperVisibility
		{
			get => _developerVisibility;
			private set => SetProperty(ref _developerVisibility, value, nameof(DeveloperVisibility));
		}
		/** @brief  プロジェクトの新規作成
		 * @param   -none-
		 * @retval  -none-
		 */
		public void InitProject()
		{
			string title = "新規プロジェクトの開始";
			string message = "新規プロジェクトを開始します。" + Environment.NewLine + "既存プロジェクトは破棄されますのでご注意ください。";
			// OK is the default button. Any other result, including closing the box, returns with
			// no change.
			var result = MessageBox.Show(message, title, MessageBoxButton.OKCancel, MessageBoxImage.Information, MessageBoxResult.OK);
			if (result != MessageBoxResult.OK)
			{
				return;
			}
			// Open windows are closed before the reset so none keeps showing data from the
			// discarded project.
			WindowManage.GetInstance().CloseAll();
			_paramManage.InitProject();
			UpdateAxis();
		}
		/** @brief  プロジェクトのロード
		 * @param   -none-
		 * @retval  -none-
		 */
		public void LoadProject()
		{
			bool result;
			// ShowDialog returns bool?, so "!= true" treats both a cancel (false) and null as not
			// chosen.
			if (_projectLoadDialog.ShowDialog() != true)
			{
				return;
			}
			WindowManage.GetInstance().CloseAll();
			result = _paramManage.LoadProject(_projectLoadDialog.FileName);
			// On failure an error is shown, but UpdateAxis still runs and rebuilds the list from
			// whatever ParamManage now holds.
			if (result == false)
			{
				string title = "エラー";
				string message = "指定ファイルが開けませんでした。";
				MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			UpdateAxis();
		}
		/** @brief  プロジェクトのセーブ
		 * @param   -none-
		 * @retval  -none-
		 */
		public void SaveProject()
		{
			bool result;
			if (_projectSaveDialog.ShowDialog() != true)
			{
				return;
			}
			result = _paramManage.SaveProject(_projectSaveDialog.FileName);
			if (result == false)
			{
				string title = "エラー";
				string message = "プロジェクトの保存に失敗しました。";
				MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			// FixMotorInfo is called once per axis index, and only after a successful save; the
			// return above skips it on failure.
			for (int i = 0; i < _paramManage.AxisInfo.Count; i++)
			{
				_paramManage.FixMotorInfo(i);
			}
		}
		/** @brief  タブ切り替え
		 * @param   id  : タブ番号
		 * @retval  -none-
		 */
		public void ChangeTab(int id)
		{
			TabSelected = id;
		}
		/** @brief  アクティブの判断
		 * @param   -none-
		 * @retval  -none-
		 */
		public bool IsActive
		{
			get => _isActive;
			private set => SetProperty(ref _isActive, value, nameof(IsActive));
		}
		//
		/** @brief  軸情報リスト
		 * @param   -none-
		 * @retval  -none-
		 */
		public ObservableCollection<MainWindowVM_AxisInfo> AxisSource
		{
			get => _axisSource;
			private set => SetProperty(ref _axisSource, value, nameof(AxisSource));
		}
		/** @brief  軸選択番号
		 * @param   -none-
		 * @retval  -none-
		 */
		public int AxisSelected
		{
			get => _axisSelected;
			set => SetProperty(ref _axisSelected, value, nameof(AxisSelected));
		}
		public int TabSelected
		{
			get => _tabSelected;
			set => SetProperty(ref _tabSelected, value, nameof(TabSelected));
		}
		/** @brief  軸リスト更新
		 * @param   -none-
		 * @retval  -none-
		 */
		public void UpdateAxis()
		{
			// IsActive is true only when at least one axis exists. With none, the tab is also
			// forced back to 0.
			if (_paramManage.AxisInfo.Count > 0)
			{
				IsActive = true;
			}
			else
			{
				IsActive = false;
				TabSelected = 0;
			}
			//
			var tmpSrc = new ObservableCollection<MainWindowVM_AxisInfo>();
			// One row per axis, in AxisInfo order. For example, slave address 3 is shown as "#3",
			// and the machinery column shows the description looked up by machinery type.
			foreach (var info in _paramManage.AxisInfo)
			{
				tmpSrc.Add(new MainWindowVM_AxisInfo()
				{
					AddDelete = "Delete",
					ShowName = info.ShowName,
					SlaveAddress = "#" + info.SlaveAddress,
					MachineryName = _paramManage.GetMachineryInfo(info.MachineryType).Description,
					MotorName = info.MotorName,
					//
					AddDeleteMark = "✖",
					AddDeleteMarkColor = "Red",
				});
			}
			// With no axes a single blank row is still shown, for AddDeleteExecution to treat as
			// "add".
			if (tmpSrc.Count == 0)
			{
				tmpSrc.Add(new MainWindowVM_AxisInfo()
				{
					AddDelete = "",
					ShowName = "",
					SlaveAddress = "",
					MachineryName = "",
					MotorName = "",
					//
					AddDeleteMark = "",
					AddDeleteMarkColor = "",
				});
			}
			//
			AxisSource = tmpSrc;
			// The selection is cleared after every rebuild, so AddDeleteExecution does nothing
			// until the user picks a row.
			AxisSelected = -1;
		}
		/// <summary>
		/// Every axis row deletes its axis; only the blank row of a project with no axis adds.
		/// </summary>
		public void AddDeleteExecution()
		{
			if (AxisSelected == -1)
			{
				// 何もしない
				return;
			}
			if (AxisSelected >= AxisSource.Count)
			{
				return;
			}
			// Past the two checks above, the index is in the range 0 to Count-1. Whether to add or
			// delete depends on the axis count, not on which row was clicked.
			if (AxisSelected < AxisSource.Count)
			{
				//
				if (_paramManage.AxisInfo.Count == 0)
				{
					//追加
					AddAxis();
				}
				else
				{
					//削除
					DeleteAxis();
				}
			}
		}
		public void AddAxis()
		{
			Menu.AxisAdd win = new Menu.AxisAdd
			{
				Owner = _thisWindow
			};
			win.ShowDialog();

		}
		/** @brief  軸削除
		 * @param   -none-
		 * @retval  -none-
		 */
		public void DeleteAxis()
		{
			if (_paramManage.AxisInfo.Count == 0)
			{
				return;
			}
			// The row index is passed as the axis index. This works because the rows were built in
			// the same order as ParamManage.AxisInfo.
			Menu.AxisDelete win = new Menu.AxisDelete(AxisSelected)
			{
				Owner = _thisWindow
			};
			win.ShowDialog();
		}
		/** @brief  プロジェクト初期化許可
		 * @param   -none-
		 * @retval  -none-
		 */
		public bool EnableProject
		{
			get => _enableProject;
			set => SetProperty(ref _enableProject, value, nameof(EnableProject));
		}
		/** @brief  プロジェクト初期化許可可否更新
		 * @param   -none-
		 * @retval  -none-
		 */
		public void UpdateProject()
		{
			EnableProject = _paramManage.CheckProject();
		}
		//
		/** @brief  通信状態
		 * @param   -none-
		 * @retval  -none-
		 */
		public bool CommOpen
		{
			get => _commOpen;
			set => SetProperty(ref _commOpen, value, nameof(CommOpen));
		}
		/** @brief  通信状態更新
		 * @param   -none-
		 * @retval  -none-
		 */
		public void UpdateCommOpen()
		{
			// CommOpen and ParamAutoSync always receive the same value, so the two cannot disagree
			// after this call.
			if (_commManage.IsOpen() == false)
			{
				CommOpen = false;
				ParamAutoSync.GetInstance().CommOpen(false);
			}
			else
			{
				CommOpen = true;
				ParamAutoSync.GetInstance().CommOpen(true);
			}
		}
		//
		/** @brief  alarm表示
		 * @param   -none-
		 * @retval  -none-
		 */
		public ObservableCollection<AlarmManage_Msg> AlarmItemsSource
		{
			get => _alarmItemsSource;
			set => SetProperty(ref _alarmItemsSource, value, nameof(AlarmItemsSource));
		}
		public void AlarmCheck()
		{
			// Runs the basic alarm check for index 0, with the mode and servo checks set to Non.
			AlarmManage.GetInstance().Check_ActionBefore(0, AlarmManage_CheckBasic.Alarm, AlarmManage_CheckMode.Non, AlarmManage_CheckServo.Non);
		}
		public void UpdateAlarm()
		{
			// Replaces the whole collection rather than editing it, so the binding is notified
			// through SetProperty.
			AlarmItemsSource = AlarmManage.GetInstance().Make_AlarmMsg();
		}
	}
	/// <summary>
	/// Display strings for one row of the axis list. AddDelete is "Delete" for an axis row and ""
	/// for the blank row.
	/// </summary>
	public class MainWindowVM_AxisInfo
	{
		public string AddDelete { get; set; }
		public string ShowName { get; set; }
		public string SlaveAddress { get; set; }
		public string MachineryName { get; set; }
		public string MotorName { get; set; }
		public string AddDeleteMark { get; set; }
		public string AddDeleteMarkColor { get; set; }
	}
}
