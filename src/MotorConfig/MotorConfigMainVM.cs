using MotorSupport.ViewModel;

namespace MotorSupport.MotorConfig
{
	/// <summary>
	/// モータ設定メイン画面 ViewModel クラス
	/// </summary>
	class MotorConfigMainVM : ViewModelBase
    {
		/// <summary>
		/// 表示判定用モデル
		/// </summary>
		private MotorConfigModel _model = MotorConfigModel.GetInstance();

		public MotorConfigMainVM(MotorConfigMain mainWin)
		{
			// This must run before pages navigate through MotorConfigPageManage.mainWin. The model
			// data is also reset here.
			MotorConfigPageManage.mainWin = mainWin;
			_model.InitMotorConfigData();
		}
	}
}
