/*
 * View model for the rotation-direction page. It loads the shared motor configuration once, shows
 * the direction as two opposite flags, and saves the normal-rotation flag back to the model before
 * each navigation step.
 */
using MotorSupport.ViewModel;
using System.Windows.Input;

namespace MotorSupport.MotorConfig
{
	/// <summary>
	/// MotorConfigDirectionPositionSettingVM
	/// </summary>
	class MotorConfigDirectionPositionSettingVM : ViewModelBase
	{
		/// <summary>
		/// Snapshot taken from the singleton model at construction. Only its direction flag is read
		/// here.
		/// </summary>
		private MotorConfigData data;

		private bool _normalyRotate;
		public bool NormalyRotate
		{
			get { return _normalyRotate; }
			set
			{
				SetProperty(ref _normalyRotate, value);
			}
		}

		private bool _reverseRotate;
		public bool ReverseRotate
		{
			get { return _reverseRotate; }
			set
			{
				SetProperty(ref _reverseRotate, value);
			}
		}

		public ICommand Prev { get; private set; }
		public ICommand Next { get; private set; }

		private MotorConfigModel _model = MotorConfigModel.GetInstance();
		public MotorConfigDirectionPositionSettingVM()
		{
			data = _model.GetMotorConfigData();
			_normalyRotate = data.DirectionPosition.NormalyRotate;
			// The two flags start as exact opposites. Only _normalyRotate is written back to the
			// model.
			_reverseRotate = !_normalyRotate;

			Prev = CreateCommand(v =>
			{
				ActionPrev();
			});
			Next = CreateCommand(v =>
			{
				ActionNext();
			});

		}

		public void ActionPrev()
		{
			// Saving before navigating keeps the model current when the user moves back, not only
			// forward.
			_model.SetMotorConfigDirectionPosition(_normalyRotate);
			// Goes to entry 2 of the shared page list. ActionNext uses entry 4.
			MotorConfigPageManage.mainWin.NavigationService.Navigate(MotorConfigPageManage.PageList[2]);
		}

		public void ActionNext()
		{
			_model.SetMotorConfigDirectionPosition(_normalyRotate);
			MotorConfigPageManage.mainWin.NavigationService.Navigate(MotorConfigPageManage.PageList[4]);
		}
	}
}
