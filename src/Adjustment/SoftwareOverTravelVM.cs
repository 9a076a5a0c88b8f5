/*
 * Lets the user pick an axis, an enable choice and forward and reverse thresholds, then writes all
 * three to the selected axis in one asynchronous command. Choosing an axis also loads the
 * machinery description and distance unit from ParamManage for display. Editing the axis, the
 * enable choice or either threshold resets the save status, clearing a result that no longer
 * matches the inputs. On a successful write, the callback takes the status text from
 * CommManage.ActionSave.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MotorSupport.Common;
using MotorSupport.Comm;
using MotorSupport.Param;
using MotorSupport.ViewModel;

namespace MotorSupport.Adjustment
{
	public class SoftwareOverTravelVM : ViewModelBase
	{
		public ICommand Button_Save { get; private set; }

		public ObservableCollection<ParamManage_AxisItem> AxisSource { get; private set; }
		private int _axisSelected = -1;
		public int AxisSelected
		{
			get { return _axisSelected; }
			set
			{
				// An unchanged value returns early, so the description, unit and status are
				// reloaded only on a real axis change.
				if (_axisSelected == value) return;
				_axisSelected = value;
				OnPropertyChanged();
				MachineryParam machinery = _paramManage.GetMachineryInfo(AxisSelected);
				MachineryName = machinery.Description;
				// The unit replaces the "[-]" placeholder once an axis is chosen. GetMachineryInfo
				// is queried a second time here for the same axis.
				Threshold_Unit = _paramManage.GetMachineryInfo(AxisSelected).DistanceUnit;
				SoftwareOverTravel_MsgInit();
			}
		}

		private string _machineryName;
		public string MachineryName
		{
			get { return _machineryName; }
			private set { SetProperty(ref _machineryName, value); }
		}

		public ObservableCollection<ComboBoxBase> SoftwareOverTravelSource { get; private set; }
		private int _softwareOverTravelSelected = -1;
		public int SoftwareOverTravelSelected
		{
			get { return _softwareOverTravelSelected; }
			set
			{
				// Like both thresholds, a changed choice clears the save status.
				if (!SetProperty(ref _softwareOverTravelSelected, value)) return;
				SoftwareOverTravel_MsgInit();
			}
		}

		/// <summary>
		/// The defaults of 90 and -90 are what gets written if the user never edits the thresholds.
		/// </summary>
		private double _forwardThreshold = 90;
		public double ForwardThreshold
		{
			get { return _forwardThreshold; }
			set
			{
				if (!SetProperty(ref _forwardThreshold, value)) return;
				SoftwareOverTravel_MsgInit();
			}
		}

		private double _reverseThreshold = -90;
		public double ReverseThreshold
		{
			get { return _reverseThreshold; }
			set
			{
				if (!SetProperty(ref _reverseThreshold, value)) return;
				SoftwareOverTravel_MsgInit();
			}
		}

		private string _threshold_Unit = "[-]";
		public string Threshold_Unit
		{
			get { return _threshold_Unit; }
			private set { SetProperty(ref _threshold_Unit, value); }
		}

		private string _saveMsg;
		public string SaveMsg
		{
			get { return _saveMsg; }
			private set { SetProperty(ref _saveMsg, value); }
		}

		/// <summary>
		/// CommManageシングルトン変数
		/// </summary>
		private readonly CommManage _commManage = CommManage.GetInstance();

		/// <summary>
		/// ParamManageシングルトン変数
		/// </summary>
		private readonly ParamManage _paramManage = ParamManage.GetInstance();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SoftwareOverTravelVM()
		{
			Button_Save = CreateCommand(v => { SoftwareOverTravel_Write(); }, null);
			
			AxisSource = _paramManage.GetAxisItems();
			// Requires at least one axis item. Setting it here loads the description and unit
			// before the enable list exists.
			AxisSelected = AxisSource[0].Id;
			
			// Id is the value written to the device: 1 for the first entry, 0 for the second. List
			// order decides the default below.
			SoftwareOverTravelSource = new ObservableCollection<ComboBoxBase>
			{
				new ComboBoxBase() {Id = 1, Description = "使用する"},
				new ComboBoxBase() {Id = 0, Description = "使用しない"},
			};

			// Selects Id 1, the first entry. Because the field starts at -1, this is a real change
			// and also clears the status.
			SoftwareOverTravelSelected = SoftwareOverTravelSource[0].Id;
			
			SoftwareOverTravel_MsgInit();
		}

		/// <summary>
		/// ソフトウェアオーバートラベル書き込み
		/// </summary>
		private void SoftwareOverTravel_Write()
		{
			SoftwareOverTravel_MsgInit();
			
			// This pre-check passes Position and ServoOff, unlike the Non checks in the emulation
			// window. A false result returns without touching the status, which stays at the reset
			// text.
			bool result = AlarmManage.GetInstance().Check_ActionBefore(AxisSelected, AlarmManage_CheckBasic.Non, AlarmManage_CheckMode.Position, AlarmManage_CheckServo.ServoOff);
			if (!result) return;

			// The enable Id goes to the first address and the thresholds to the next two, all for
			// the same axis, in a single command.
			CommManage_RwParameter[] rwParams = new[]
			{
				new CommManage_RwParameter() { Axis = AxisSelected, Address = 2088, Data = SoftwareOverTravelSelected },
				new CommManage_RwParameter() { Axis = AxisSelected, Address = 2236, Data = ForwardThreshold },
				new CommManage_RwParameter() { Axis = AxisSelected, Address = 2238, Data = ReverseThreshold },
			};

			// The result here only says whether the command was issued; success continues in
			// SoftwareOverTravel_Callback.
			CommManage_Result writeResult = _commManage.CommandWrite(rwParams, SoftwareOverTravel_Callback, false);
			if (writeResult != CommManage_Result.Success)
			{
				AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
			}
		}

		/// <summary>
		/// Runs when the write finishes. On success the status comes from ActionSave for the axis
		/// selected at that moment; on failure the status is left unchanged and the comm error
		/// sequence runs.
		/// </summary>
		private void SoftwareOverTravel_Callback(CommManage_Result result)
		{
			if (result != CommManage_Result.Success)
			{
				AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
			}
			else
			{
				SaveMsg = _commManage.ActionSave(AxisSelected);
			}
		}

		/// <summary>
		/// Shared reset used by every input setter, the constructor and the start of each write.
		/// </summary>
		private void SoftwareOverTravel_MsgInit()
		{
			SaveMsg = "ステータス :  -";
		}
	}
}
