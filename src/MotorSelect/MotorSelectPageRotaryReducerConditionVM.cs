/*
 * View model for the rotary-reducer condition page. It copies six values from the model's
 * rotary-reducer data into bindable properties, and each setter writes straight back into that
 * data object. Prev and Next store the data in the model and then navigate. The instance publishes
 * itself through MotorSelectPageManage, and SetLoadInertia and SetLoadTorque update only what is
 * displayed.
 */
using MotorSupport.ViewModel;
using System.Windows.Input;

namespace MotorSupport.MotorSelect
{
	/// <summary>
	/// MotorSelectPageRotaryReducerConditionVM
	/// </summary>
	class MotorSelectPageRotaryReducerConditionVM : ViewModelBase
	{
		/// <summary>
		/// 表示判定用モデル
		/// </summary>
		private MotorSelectModel _model = MotorSelectModel.GetInstance();
		/// <summary>
		/// Data object from the singleton model. The property setters mutate it in place, and it is
		/// handed back to the model on navigation.
		/// </summary>
		private MotorSelectDataRotaryReducer data;

		public ICommand Prev { get; private set; }
		public ICommand Next { get; private set; }

		private double _loadInertia;
		public double LoadInertia
		{
			get { return _loadInertia; }
			set
			{
				// The data object is written first, then the backing field is set and change is
				// raised, so the two stay equal for edits made through the binding.
				data.rotaryReducer.loadInertia.loadInertia = value;
				SetProperty(ref _loadInertia, value);
			}
		}

		private double _loadTorque;
		public double LoadTorque
		{
			get { return _loadTorque; }
			set
			{
				data.rotaryReducer.loadTorque.loadTorque = value;
				SetProperty(ref _loadTorque, value);
			}
		}

		private double _gearRatio;
		public double GearRatio
		{
			get { return _gearRatio; }
			set
			{
				data.rotaryReducer.gearRatio = value;
				SetProperty(ref _gearRatio, value);
			}
		}

		private double _reducerEfficiency;
		public double ReducerEfficiency
		{
			get { return _reducerEfficiency; }
			set
			{
				data.rotaryReducer.reducerEfficiency = value;
				SetProperty(ref _reducerEfficiency, value);
			}
		}

		private double _reducerInertia;
		public double ReducerInertia
		{
			get { return _reducerInertia; }
			set
			{
				data.rotaryReducer.reducerInertia = value;
				SetProperty(ref _reducerInertia, value);
			}
		}

		private double _roterInertia;
		public double RoterInertia
		{
			get { return _roterInertia; }
			set
			{
				data.rotaryReducer.roterInertia = value;
				SetProperty(ref _roterInertia, value);
			}
		}

		public MotorSelectPageRotaryReducerConditionVM()
		{
			// Stores this instance in a static field, so the most recently constructed page view
			// model replaces any earlier one.
			MotorSelectPageManage.motorSelectPageRotaryReducerConditionVM = this;
			data = _model.GetMotorSelectDataRotaryReducer();
			// Backing fields are loaded directly, so construction raises no notifications and
			// writes nothing back.
			_loadInertia = data.rotaryReducer.loadInertia.loadInertia;
			_loadTorque = data.rotaryReducer.loadTorque.loadTorque;
			_gearRatio = data.rotaryReducer.gearRatio;
			_reducerInertia = data.rotaryReducer.reducerInertia;
			_reducerEfficiency = data.rotaryReducer.reducerEfficiency;
			_roterInertia = data.rotaryReducer.roterInertia;

			Prev = CreateCommand(v =>
			{
				ActionPrev();
			});
			Next = CreateCommand(v =>
			{
				ActionNext();
			});
		}

		/// <summary>
		/// Unlike the LoadInertia setter, this updates the displayed value only and leaves
		/// data.rotaryReducer untouched.
		/// </summary>
		public void SetLoadInertia(double value)
        {
			SetProperty(ref _loadInertia, value);
		}

		/// <summary>
		/// Likewise, this changes the displayed torque without writing to the data object.
		/// </summary>
		public void SetLoadTorque(double value)
		{
			SetProperty(ref _loadTorque, value);
		}

		public void ActionPrev()
		{
			// Stores the data in the model before navigating back to the Mechanism page.
			_model.SetMotorSelectData_RotaryReducer(data);
			MotorSelectPageManage.mainWin.NavigationService.Navigate(MotorSelectPageManage.PageList[(int)MotorSelectPageNum.Mechanism]);
		}

		public void ActionNext()
		{
			_model.SetMotorSelectData_RotaryReducer(data);
			// Stores the data first so the operation-condition page, which reads from the model,
			// sees the current values.
			MotorSelectPageManage.mainWin.NavigationService.Navigate(MotorSelectPageManage.PageList[(int)MotorSelectPageNum.OperationCondition]);
		}
	}
}
