/*
 * View model for the motor-selection top page. It offers two entry paths. A new setting goes to
 * the mechanism page. Opening a file asks the model to read saved data and then jumps to the
 * condition page that matches the mechanism type the model reports.
 */
using MotorSupport.ViewModel;
using System.Windows.Input;

namespace MotorSupport.MotorSelect
{
    /// <summary>
    /// MotorSelectPageTopVM
    /// </summary>
    class MotorSelectPageTopVM : ViewModelBase
	{
		/// <summary>
		/// 表示判定用モデル
		/// </summary>
		private MotorSelectModel _model = MotorSelectModel.GetInstance();

		public ICommand NewSetting { get; private set; }
		public ICommand FileOpen { get; private set; }

		public MotorSelectPageTopVM()
        {
			NewSetting = CreateCommand(v =>
			{
				ActionNewSetting();
			});
			FileOpen = CreateCommand(v =>
			{
				ActionFileOpen();
			});
		}

		public void ActionNewSetting()
        {
			// A new setting starts at the Mechanism page.
			MotorSelectPageManage.mainWin.NavigationService.Navigate(MotorSelectPageManage.PageList[(int)MotorSelectPageNum.Mechanism]);
		}

		public void ActionFileOpen()
        {
			// -1 means the read was cancelled. A value equal to (int)MechanismType.RotaryReducer
			// opens the rotary-reducer page, and every other value opens the ball-screw page.
			int ret = _model.MotorSelectReadFile();
			if (ret == -1) return;	//キャンセルはここから抜ける
			else if(ret == (int)MechanismType.RotaryReducer) MotorSelectPageManage.mainWin.NavigationService.Navigate(MotorSelectPageManage.PageList[(int)MotorSelectPageNum.RotaryReducerCondition]); //回転モータ(減速機付き)
			else MotorSelectPageManage.mainWin.NavigationService.Navigate(MotorSelectPageManage.PageList[(int)MotorSelectPageNum.BallScrewCondition]); //ボールネジ
		}
	}
}
