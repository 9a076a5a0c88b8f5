/*
 * Drives a single-axis speed command test. Choosing an axis loads its servo parameter, servo
 * message, machinery name and units. The speed button starts a speed action after alarm pre-checks
 * or, while one is running, rewrites the speed and acceleration parameters on the fly. Stop
 * cancels the action. During a run, the interval callback shows the detected speed and the
 * completion callback resets the state. OperationRunning is the shared flag that picks the start
 * path or the update path, and that makes SetServo stop a run before toggling the servo.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

using MotorSupport.Common;
using MotorSupport.ViewModel;
using MotorSupport.Param;
using MotorSupport.Comm;

namespace MotorSupport.TestRun
{
	/// <summary>
	/// 速度指令動作
	/// </summary>
	public class SpeedTestVM : ViewModelBase
	{
		/// <summary>
		/// コマンドボタン
		/// </summary>
		public ICommand Buttom_Servo { get; private set; }
		public ICommand Buttom_OperationSpeed { get; private set; }
		public ICommand Buttom_OperationStop { get; private set; }
		public ICommand Buttom_Save { get; private set; }

		// 軸選択
		private int _axisSelected = -1;
		public ObservableCollection<ParamManage_AxisItem> AxisSource { get; private set; }
		public int AxisSelected
		{
			get
			{
				return _axisSelected;
			}

			set
			{
				if (_axisSelected == value)
					return;

				_axisSelected = value;
				OnPropertyChanged("AxisSelected");

				// Every axis change reloads the servo parameter, servo message, machinery name and
				// unit labels for the new axis.
				ServoOnParam = _paramManage.GetServoOnParam(AxisSelected);
				ServoMsg = _commManage.GetServoMsg(AxisSelected);

				MachineryParam machineryParam = _paramManage.GetMachineryInfo(AxisSelected);
				MachineryName = machineryParam.Description;
				OperationSpeed_Unit = machineryParam.SpeedUnit;
				OperationAcceleration_Unit = machineryParam.AccelerationUnit;
			}
		}

		// 機械名表示
		private string _machineryName;
		public string MachineryName
		{
			get	{return _machineryName;	}
			private set {SetProperty(ref _machineryName, value);}
		}

		// 速度指令
		private double _operationSpeed = 100;
		public double OperationSpeed
		{
			get{ return _operationSpeed; }
			set {SetProperty(ref _operationSpeed, value);}
		}

		/// <summary>
		/// Shown until the AxisSelected setter replaces it with the machinery's speed unit.
		/// </summary>
		private string _operationSpeed_Unit = "[-]";
		public string OperationSpeed_Unit
		{
			get { return _operationSpeed_Unit; }
			private set { SetProperty(ref _operationSpeed_Unit, value); }
		}

		// 周波数書込み加減速遅れ時定数
		private double _operationAcceleration = 1000;
		public double OperationAcceleration
		{
			get { return _operationAcceleration; }
			set { SetProperty(ref _operationAcceleration, value); }
		}

		private string _operationAcceleration_Unit = "[-]";
		public string OperationAcceleration_Unit
		{
			get { return _operationAcceleration_Unit; }
			private set { SetProperty(ref _operationAcceleration_Unit, value); }
		}

		// int16単位取込み用パラメータ
		private MotorParam _servoOnParam;
		public MotorParam ServoOnParam
		{
			get { return _servoOnParam; }
			private set { SetProperty(ref _servoOnParam, value); }
		}

		// サーボon処理メッセージ
		private string _servoMsg;
		public string ServoMsg
		{
			get	{ return _servoMsg;	}
			private set	{ SetProperty(ref _servoMsg, value); }
		}

		private bool _operationRunning = false;
		public bool OperationRunning
		{
			get { return _operationRunning; }
			private set { SetProperty(ref _operationRunning, value); }
		}

		// 動作用メッセージ
		private string _operationMsg;
		public string OperationMsg
		{
			get { return _operationMsg; }
			private set { SetProperty(ref _operationMsg, value); }
		}

		/// <summary>
		/// Set by the interval callback during an action, and reset to 0 before a start and on
		/// completion.
		/// </summary>
		private double _detectionSpeed = 0;
		public double DetectionSpeed
		{
			get { return _detectionSpeed; }
			private set { SetProperty(ref _detectionSpeed, value); }
		}

		// 保存処理メッセージ
		private string _saveMsg;
		public string SaveMsg
		{
			get { return _saveMsg; }
			private set { SetProperty(ref _saveMsg, value); }
		}

		/// <summary>
		/// Maps to the status texts in GetSpeedTestMsg; Finish is served by the final else.
		/// </summary>
		enum SpeedTestStatus
		{
			Init,
			Start,
			Finish,
			Error,
		}
		
		private readonly CommManage _commManage = CommManage.GetInstance();
		private readonly ParamManage _paramManage = ParamManage.GetInstance();

		// コンストラクタ
		public SpeedTestVM()
		{
			Buttom_Servo = CreateCommand((v) =>
			{
				SetServo();
			});
			Buttom_OperationSpeed = CreateCommand((v) =>
			{
				SpeedTestOperation();
			});
			Buttom_OperationStop = CreateCommand((v) =>
			{
				SpeedTestOperation_Stop();
			});
			Buttom_Save = CreateCommand((v) =>
			{
				ActionSave();
			});

			AxisSource = _paramManage.GetAxisItems();
			// Needs a non-empty axis list. The setter also loads the name and units for this first
			// axis.
			AxisSelected = AxisSource[0].Id;

			// 画面初期化
			ServoOnParam = _paramManage.GetServoOnParam(AxisSelected);
			ServoMsg = _commManage.GetServoMsg(AxisSelected);
			OperationMsg	= GetSpeedTestMsg(SpeedTestStatus.Init);
			SaveMsg = _commManage.ActionSave_MsgInit();
		}
		

		// サーボ
		private void SetServo()
		{
			// Clears any earlier save result once the servo button is pressed.
			SaveMsg = _commManage.ActionSave_MsgInit();
			CommManage_Result rslt;
			// In both branches execution goes on to ToggleServo: a running action is cancelled and
			// given time to stop first, and otherwise the servo pre-check must pass.
			if( OperationRunning )
			{
				SpeedTestOperation_Stop();
				// アクション終了時、ファンクション止まるのを待つ
				System.Threading.Thread.Sleep(300);
			}
			else
			{
				// A false pre-check returns before any servo command is sent.
				bool ret = AlarmManage.GetInstance().Check_ActionBefore(AxisSelected,AlarmManage_CheckBasic.Servo ,AlarmManage_CheckMode.Non,AlarmManage_CheckServo.Non);
				if (ret == false)
				{
					return;
				}
			}
			
			rslt = _commManage.ToggleServo(AxisSelected);

			// On a communication failure the error sequence runs, and the servo message keeps its
			// old text.
			if (rslt != CommManage_Result.Success)
			{
				AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
				return;
			}

			ServoMsg = _commManage.GetServoMsg(AxisSelected);
		}

		// 保存処理
		private void ActionSave()
		{
			// CommManage performs the save for this axis and returns the text to display.
			SaveMsg = _commManage.ActionSave(AxisSelected);
		}



		// 速度指令
		private void SpeedTestOperation()
		{
			CommManage_Result retResult;
			double insideSpeed;

			// While running, a second press updates the live speed and acceleration instead of
			// starting again. The speed is converted from machinery units to internal units first.
			// A failed write stops the action and marks it as an error.
			if( OperationRunning )
			{
				insideSpeed = _paramManage.ChangeMachinerySpeed_ToInside(OperationSpeed, AxisSelected);
				retResult = SpeedTestOperation_ParamWrite(AxisSelected, insideSpeed, OperationAcceleration);
				if (retResult != CommManage_Result.Success)
				{
					SpeedTestOperation_Stop();
					OperationMsg = GetSpeedTestMsg(SpeedTestStatus.Error);
					AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
				}
			}
			else
			{
				// Checks readiness, speed mode and servo-on before starting. Any failure cancels,
				// shows the error text and runs the communication error sequence.
				bool ret = AlarmManage.GetInstance().Check_ActionBefore(AxisSelected,AlarmManage_CheckBasic.Ready ,AlarmManage_CheckMode.Speed ,AlarmManage_CheckServo.ServoOn);
				if (ret == false)
				{
					SpeedTestOperation_Stop();
					OperationMsg = GetSpeedTestMsg(SpeedTestStatus.Error);
					AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
					return;
				}

				// Clears the previous reading so that the interval callback's first value is the
				// only one shown.
				DetectionSpeed = 0;
				// The entered speed is in machinery units; the command takes the internal value.
				insideSpeed = _paramManage.ChangeMachinerySpeed_ToInside(OperationSpeed, AxisSelected);
				//↓がAction
				retResult = _commManage.CommandAction_Speed(AxisSelected, insideSpeed, OperationAcceleration, SpeedTestOperation_CallInterval, SpeedTestOperation_Callback);

				// A rejected start cancels, shows the error text and runs the communication error
				// sequence; the running flag stays false.
				if (retResult != CommManage_Result.Success)
				{
					SpeedTestOperation_Stop();
					OperationMsg = GetSpeedTestMsg(SpeedTestStatus.Error);
					AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
					return;
				}

				// The flag is raised only after the command is accepted, so a failed start never
				// leaves the view in the running state.
				OperationRunning = true;
				OperationMsg = GetSpeedTestMsg(SpeedTestStatus.Start);
			}
		}

		// アクション中に動く、途中処理
		private void SpeedTestOperation_CallInterval(double detectionSpeed)
        {
			// Called repeatedly during the action with the measured speed.
			DetectionSpeed = detectionSpeed;
		}
		
		// アクションのコールバック
		private void SpeedTestOperation_Callback(CommManage_Result result)
		{
			// Runs when the action ends. It clears the reading and the flag, shows the stopped
			// text, and then runs the post-action alarm check.
			DetectionSpeed = 0;
			OperationRunning = false;
			OperationMsg = GetSpeedTestMsg(SpeedTestStatus.Finish);
			AlarmManage.GetInstance().Check_ActionAfter();
		}

		// 速度テスト動作_パラメータ転送
		private CommManage_Result SpeedTestOperation_ParamWrite(int axis, double speed, double acceleration)
		{
			// Both values go to the same axis in one CommandWrite call, and speed must already be
			// in internal units. SpeedTestOperation does the conversion.
			CommManage_RwParameter[] speedTestOperation_ParamWrite = new CommManage_RwParameter[]
			{
				new CommManage_RwParameter
				{
					Axis   = axis,
					Address = 2206,// V1設定値,途中加速度の開始速度
					Data = speed
				},
				new CommManage_RwParameter
				{
					Axis   = axis, 
					Address =  2230,// ACCT1設定値,周波数書込み加減速遅れ時定数
					Data = acceleration
				}
			};

			// パラメータ書込み
			return _commManage.CommandWrite(speedTestOperation_ParamWrite, null, false);
		}

		// 速度指令_停止
		private void SpeedTestOperation_Stop()
		{
			// Cancels the active action and clears the flag at once, without waiting. The
			// completion callback can still arrive later and set the stopped text.
			_commManage.CommandActionCancel();
			OperationRunning = false;
		}
		
		/// <summary>
		/// Finish falls through to the final else, so it and any unlisted value give the "停止" text.
		/// </summary>
		private string GetSpeedTestMsg(SpeedTestStatus status)
		{
			if (status == SpeedTestStatus.Init)
			{
				return "ステータス :  -";
			}
			else if (status == SpeedTestStatus.Start)
			{
				return "ステータス :  速度指令 実行中";
			}
			else if (status == SpeedTestStatus.Error)
			{
				return "ステータス :  速度指令 失敗";
			}
			else
			{
				return "ステータス :  速度指令 停止";
			}
		}


	}
}
