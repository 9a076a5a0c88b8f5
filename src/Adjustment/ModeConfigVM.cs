/*
 * Backs the mode configuration window: the user picks an axis, an operating mode and, for
 * pulse-train mode, the pulse method, ratio and filter, and then one command writes a
 * mode-specific parameter table to the drive. The write runs in two stages. The first stage asks
 * the alarm manager whether the axis is in servo-off state, builds the table and starts a write
 * whose completion callback, the second stage, saves the parameters and resets the driver. Every
 * property setter resets the status message, so a result shown after a write is cleared as soon as
 * any input changes.
 */
using log4net;
using MotorSupport.Common;
using MotorSupport.Comm;
using MotorSupport.Param;
using MotorSupport.ViewModel;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Input;

namespace MotorSupport.Adjustment
{
	/// <summary>
	/// モード設定の中間クラス
	/// </summary>
	internal class ModeConfigVM : ViewModelBase
   {
		#region プロパティ

		/// <summary>
		/// Mode identifiers used both as ComboBoxBase ids and as the switch cases of the write
		/// sequence; ModbusTorque is defined here but not offered in ModeSource, so that value
		/// would reach the default branch.
		/// </summary>
		private static class ModeConfigSelect
		{
			public const int ModbusPosition	= 0;
			public const int ModbusSpeed	= 1;
			public const int ModbusTorque	= 2;
			public const int Pulse			= 3;
			public const int IoTable		= 4;
		}

		private readonly CommManage _commManage = CommManage.GetInstance();
		private readonly ParamManage _paramManage = ParamManage.GetInstance();

		/// <summary>
		/// 軸一覧の取得元
		/// </summary>
		public ObservableCollection<ParamManage_AxisItem> AxisSource { get; private set; }

		/// <summary>
		/// Holds the Id of the chosen ParamManage_AxisItem, not a list index; it starts at -1 so
		/// the constructor's first assignment passes the inequality check unless the first Id is
		/// itself -1.
		/// </summary>
		private int _axisSelected = -1;
		/// <summary>
		/// 軸選択
		/// </summary>
		public int AxisSelected
		{
			get
			{
				return _axisSelected;
			}
			set
			{
				if (_axisSelected != value)
				{
					_axisSelected = value;
					OnPropertyChanged(nameof(AxisSelected));

					// Any change invalidates a previously shown write result, so the status text
					// is reset.
					ModeConfig_MsgInit();
				}
			}
		}

		/// <summary>
		/// モード一覧の取得元
		/// </summary>
		public ObservableCollection<ComboBoxBase> ModeSource { get; private set; }

		private int _modeSelected = -1;
		/// <summary>
		/// モード選択
		/// </summary>
		public int ModeSelected
		{
			get
			{
				return _modeSelected;
			}
			set
			{
				if (_modeSelected != value)
				{
					_modeSelected = value;
					OnPropertyChanged(nameof(ModeSelected));

					ModeConfig_MsgInit();

					// Only pulse-train mode turns the flag on; for example, selecting Id 3 sets it
					// true, while Id 0, 1 or 4 sets it false.
					if( ModeSelected == ModeConfigSelect.Pulse )
					{
						PulseModeEnable = true;
					}
					else
					{
						PulseModeEnable = false;
					}
				}
			}
		}

		private bool _pulseModeEnable = false;
		/// <summary>
		/// パルスモードの操作フラグ
		/// </summary>
		public bool PulseModeEnable
		{
			get
			{
				return _pulseModeEnable;
			}
			// The setter is private because the flag only follows ModeSelected and cannot be set
			// from the view.
			private set
			{
				if (_pulseModeEnable != value)
				{
					_pulseModeEnable = value;
					OnPropertyChanged(nameof(PulseModeEnable));

					ModeConfig_MsgInit();
				}
			}
		}


		/// <summary>
		/// パルスモード一覧の取得元
		/// </summary>
		public ObservableCollection<ComboBoxBase> PulseMethodSource { get; private set; }

		/// <summary>
		/// Stores the method code that is written, which is the ComboBoxBase Id and not the list
		/// position; with the list order 0, 2, 1, 3, the second entry writes 2.
		/// </summary>
		private int _pulseMethodSelected = 0;
		/// <summary>
		/// パルスモード選択
		/// </summary>
		public int PulseMethodSelected
		{
			get
			{
				return _pulseMethodSelected;
			}
			set
			{
				if (_pulseMethodSelected != value)
				{
					_pulseMethodSelected = value;
					OnPropertyChanged(nameof(PulseMethodSelected));

					ModeConfig_MsgInit();
				}
			}
		}

		/// <summary>
		/// Written unchanged to address 2083 in pulse mode; the default is 1.
		/// </summary>
		private int _pulseRatio = 1;
		/// <summary>
		/// モータ側の1回転あたりのパルス指令数
		/// </summary>
		public int PulseRatio
		{
			get
			{
				return _pulseRatio;
			}
			set
			{
				if (_pulseRatio != value)
				{
					_pulseRatio = value;
					OnPropertyChanged(nameof(PulseRatio));

					ModeConfig_MsgInit();
				}
			}
		}

		/// <summary>
		/// Reaches address 2082 only while PulseFilterEnable is true; for example, enabled with 100
		/// writes 100, and disabled writes 0 whatever this holds.
		/// </summary>
		private double _pulseFilter = 100;
		/// <summary>
		/// フィルター時間
		/// </summary>
		public double PulseFilter
		{
			get
			{
				return _pulseFilter;
			}
			set
			{
				if (_pulseFilter != value)
				{
					_pulseFilter = value;
					OnPropertyChanged(nameof(PulseFilter));

					ModeConfig_MsgInit();
				}
			}
		}

		/// <summary>
		/// Chooses whether PulseFilter or zero goes to address 2082 in pulse mode.
		/// </summary>
		private bool _pulseFilterEnable = false;
		/// <summary>
		/// フィルター設定の有効化
		/// </summary>
		public bool PulseFilterEnable
		{
			get
			{
				return _pulseFilterEnable;
			}
			set
			{
				if (_pulseFilterEnable != value)
				{
					_pulseFilterEnable = value;
					OnPropertyChanged(nameof(PulseFilterEnable));

					ModeConfig_MsgInit();
				}
			}
		}

		/// <summary>
		/// モード設定パルス設定、モード設定I/O設定のボタン
		/// </summary>
		public ICommand Buttom_ModeConfig { get; private set; }

		/// <summary>
		/// Status text bound to the view; ModeConfig_MsgInit sets it to the placeholder, and a
		/// successful write sets it to the save result string.
		/// </summary>
		private string _modeConfigMsg;
		/// <summary>
		/// メッセージ
		/// </summary>
		public string ModeConfigMsg
		{
			get =>
				_modeConfigMsg;
			private set =>
				SetProperty(ref _modeConfigMsg, value);
		}


		#endregion プロパティ


		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ModeConfigVM()
		{
			// 軸情報の取得
			AxisSource = _paramManage.GetAxisItems();
			// Requires GetAxisItems to return at least one item; the first axis is selected by
			// default.
			AxisSelected = AxisSource[0].Id;

			// モード一覧を取得
			ModeSource = new ObservableCollection<ComboBoxBase>
			{
				new ComboBoxBase { Id = ModeConfigSelect.ModbusPosition,	Description = "Modbus指令 / 位置制御" },
				new ComboBoxBase { Id = ModeConfigSelect.ModbusSpeed,		Description = "Modbus指令 / 速度制御" },
				new ComboBoxBase { Id = ModeConfigSelect.Pulse,				Description = "パルス列指令 / 位置制御" },
				new ComboBoxBase { Id = ModeConfigSelect.IoTable,			Description = "I/O指令 / 位置制御" },
			};
			// Selects Modbus position control; the setter's mode check leaves PulseModeEnable
			// false.
			ModeSelected = ModeSource[0].Id;

			// パルスモード一覧を取得
			PulseMethodSource = new ObservableCollection<ComboBoxBase>
			{
				new ComboBoxBase { Id = 0,	Description = "パルス列＋方向 (正論理)" },
				new ComboBoxBase { Id = 2,	Description = "パルス列＋方向 (負論理)" },
				new ComboBoxBase { Id = 1,	Description = "CW＋CCW (正論理)" },
				new ComboBoxBase { Id = 3,	Description = "CW＋CCW (負論理)" },
			};
			// Selects method code 0; the field already starts at 0, so the setter changes nothing
			// here.
			PulseMethodSelected = PulseMethodSource[0].Id;

			// モード設定パルス設定、モード設定I/O設定のボタンコマンドを登録
			Buttom_ModeConfig = CreateCommand(v =>
			{
				// The command parameter is ignored; each click runs the full write sequence for
				// the current selections.
				ModeConfig_Write_Sequence1();
			});

			// 表示メッセージの初期化
			ModeConfig_MsgInit();
		}

		#endregion コンストラクタ


		#region 内部処理

		/// <summary>
		/// モード設定パルス設定、モード設定I/O設定
		/// </summary>
		private void ModeConfig_Write_Sequence1()
		{
			// 表示メッセージの初期化
			ModeConfig_MsgInit();

			// 書込み可能か確認
			bool ret = AlarmManage.GetInstance().Check_ActionBefore(AxisSelected, AlarmManage_CheckBasic.Non, AlarmManage_CheckMode.Non, AlarmManage_CheckServo.ServoOff);
			// A failed pre-check returns before any parameter is written, which leaves the status
			// at its reset text.
			if (ret == false) { return; }

			// モードによって書込み値を設定
			CommManage_RwParameter[] dataTable;
			// Every mode writes addresses 2001 and 2080: speed mode writes 2 to 2001 and the other
			// modes write 3, while 2080 gets 0 for both Modbus modes, 1 for pulse and 2 for the
			// I/O table.
			switch(ModeSelected)
			{
				case ModeConfigSelect.ModbusPosition:
					dataTable = new CommManage_RwParameter[]
					{
						new CommManage_RwParameter { Axis = AxisSelected,	Address = 2001,		Data = 3 },
						new CommManage_RwParameter { Axis = AxisSelected,	Address = 2080,		Data = 0 },
					};
					break;

				case ModeConfigSelect.ModbusSpeed:
					dataTable = new CommManage_RwParameter[]
					{
						new CommManage_RwParameter { Axis = AxisSelected,	Address = 2001,		Data = 2 },
						new CommManage_RwParameter { Axis = AxisSelected,	Address = 2080,		Data = 0 },
					};
					break;

				case ModeConfigSelect.Pulse:
					// Pulse mode also appends the method code, the filter value and the ratio at
					// addresses 2081 to 2083.
					dataTable = new CommManage_RwParameter[]
					{
						new CommManage_RwParameter { Axis = AxisSelected,	Address = 2001,		Data = 3 },
						new CommManage_RwParameter { Axis = AxisSelected,	Address = 2080,		Data = 1 },
						new CommManage_RwParameter { Axis = AxisSelected,	Address = 2081,		Data = PulseMethodSelected },
						new CommManage_RwParameter { Axis = AxisSelected,	Address = 2082,		Data = (PulseFilterEnable)? PulseFilter : 0 },
						new CommManage_RwParameter { Axis = AxisSelected,	Address = 2083,		Data = PulseRatio },
					};
					break;

				case ModeConfigSelect.IoTable:
					dataTable = new CommManage_RwParameter[]
					{
						new CommManage_RwParameter { Axis = AxisSelected,	Address = 2001,		Data = 3 },
						new CommManage_RwParameter { Axis = AxisSelected,	Address = 2080,		Data = 2 },
					}; 
					break;

				default:
					// Any ModeSelected value without a case, including -1, is logged, and nothing
					// is written.
					ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
					logger.Error("case文の異常");
					return;
			}

			// 書込み
			var result = _commManage.CommandWrite(dataTable, ModeConfig_Write_Sequence2, false);
			if (result != CommManage_Result.Success)
			{
				AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
			}
		}
		/// <summary>
		/// Completion callback of the write; it reads AxisSelected when it runs, so it uses
		/// whichever axis is selected at that moment. On failure it raises the communication error
		/// and stops.
		/// </summary>
		private void ModeConfig_Write_Sequence2(CommManage_Result result)
		{
			if (result != CommManage_Result.Success)
			{
				AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
				return;
			}

			// 保存 & リセット
			var ret = _commManage.ActionSave(AxisSelected);
			// The driver is reset after saving, whatever string the save returned.
			_commManage.DriverReset(AxisSelected);

			ModeConfigMsg = ret;
		}

		/// <summary>
		/// モード設定パルス設定、モード設定I/O設定のメッセージの初期化
		/// </summary>
		private void ModeConfig_MsgInit()
		{
			// Placeholder text shown while there is no write result.
			ModeConfigMsg = "ステータス :  -";
		}

		#endregion 内部処理
	}
}
