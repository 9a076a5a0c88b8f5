/*
 * Backs a window that, for the selected axis, sends a single write command and separately reads
 * three values to show two raw positions and a derived angle. Each action first runs the shared
 * alarm pre-check, then talks to the device through the CommManage singleton, and reports its
 * outcome as a status string. The stop write is asynchronous and finishes in WriteStopCallback.
 * The location read writes one value and reads three back, using the results as soon as each call
 * returns. Changing the axis clears both statuses and all read values, so nothing on screen
 * belongs to another axis.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.Param;
using MotorSupport.ViewModel;

namespace MotorSupport.AbsoEmulation
{
	/// <summary>
	/// AbsoEmuEvaluation・ビューモデルクラス
	/// </summary>
	public class AbsoEmuEvaluationVM : ViewModelBase
	{
		private enum AbsoWriteStopStatus
		{
			Init,
			Finish,
			Error,
		}
		private enum AbsoReadLocationStatus
		{
			Init,
			Finish,
			Error,
		}

		public ObservableCollection<ParamManage_AxisItem> AxisSource { get; private set; }
		private int _axisSelected = -1;

		/// <summary>
		/// 軸_選択
		/// </summary>
		public int AxisSelected
		{
			get { return _axisSelected; }
			set
			{
				// SetProperty returns false when the value is unchanged, so reselecting the same
				// axis keeps the current statuses and readings. A real change clears them, because
				// they were taken from the previous axis.
				if (!SetProperty(ref _axisSelected, value)) return;
				InitWriteStopMsg();
				InitReadLocationMsg();
				InitReadData();
			}
		}

		public ICommand Buttom_WriteStop { get; private set; }

		private string _writeStopMsg;

		/// <summary>
		/// 停止指令メッセージ
		/// </summary>
		public string WriteStopMsg
		{
			get { return _writeStopMsg; }
			private set { SetProperty(ref _writeStopMsg, value); }
		}

		public ICommand Buttom_ReadLocation { get; private set; }

		private string _readLocationMsg;

		/// <summary>
		/// 位置読み出しメッセージ
		/// </summary>
		public string ReadLocationMsg
		{
			get { return _readLocationMsg; }
			private set { SetProperty(ref _readLocationMsg, value); }
		}

		private double _calcLocation;

		/// <summary>
		/// 原点オフセット(算出)
		/// </summary>
		public double CalcLocation
		{
			get { return _calcLocation; }
			private set { SetProperty(ref _calcLocation, value); }
		}

		private double _originLocation;

		/// <summary>
		/// 原点オフセット(エンコーダ)
		/// </summary>
		public double OriginLocation
		{
			get { return _originLocation; }
			private set { SetProperty(ref _originLocation, value); }
		}

		private double _detectLocation;

		/// <summary>
		/// 検出位置
		/// </summary>
		public double DetectLocation
		{
			get { return _detectLocation; }
			private set { SetProperty(ref _detectLocation, value); }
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
		public AbsoEmuEvaluationVM()
		{
			// The lambdas ignore the command parameter; each action works on whatever AxisSelected
			// holds when it runs.
			Buttom_WriteStop = CreateCommand(v => { WriteStop(); }, null);
			Buttom_ReadLocation = CreateCommand(v => { ReadLocation(); }, null);
			AxisSource = _paramManage.GetAxisItems();
			// Indexing the first item requires GetAxisItems to return at least one axis, otherwise
			// the constructor throws.
			AxisSelected = AxisSource[0].Id;
			// These explicit resets are still needed: if the first axis Id equals the initial -1,
			// the setter sees no change and would not initialise the statuses or readings.
			InitWriteStopMsg();
			InitReadLocationMsg();
			InitReadData();
		}

		/// <summary>
		/// 停止指令書き込み
		/// </summary>
		private void WriteStop()
		{
			// Clearing first means an earlier Finish or Error never stays visible while a new
			// write is pending.
			InitWriteStopMsg();

			// A false result from the shared pre-check shows the error status and sends nothing.
			bool result = AlarmManage.GetInstance().Check_ActionBefore(AxisSelected, AlarmManage_CheckBasic.Non, AlarmManage_CheckMode.Non, AlarmManage_CheckServo.Non);
			if (!result)
			{
				WriteStopMsg = GetWriteStopMsg(AbsoWriteStopStatus.Error);
				return;
			}
			
			CommManage_RwParameter[] rwParams = new[]
			{
				new CommManage_RwParameter() { Axis = AxisSelected, Address = 4, Data = 0 }
			};

			// With WriteStopCallback passed, success is not reported here: the message stays at
			// the Init text until the callback runs. Only a failure to issue the command is
			// handled inline.
			CommManage_Result writeResult = _commManage.CommandWrite(rwParams, WriteStopCallback, false);
			if (writeResult != CommManage_Result.Success)
			{
				AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
				WriteStopMsg = GetWriteStopMsg(AbsoWriteStopStatus.Error);
				return;
			}
		}

		/// <summary>
		/// Completion handler for the stop write. It reads AxisSelected when it runs, not the axis
		/// the write was sent for.
		/// </summary>
		private void WriteStopCallback(CommManage_Result result)
		{
			if (result != CommManage_Result.Success)
			{
				AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
				WriteStopMsg = GetWriteStopMsg(AbsoWriteStopStatus.Error);
				return;
			}
			WriteStopMsg = GetWriteStopMsg(AbsoWriteStopStatus.Finish);
		}

		/// <summary>
		/// 位置読み出し
		/// </summary>
		private void ReadLocation()
		{
			// Both resets come first, so any failure below leaves the three readings at zero and
			// never pairs old values with a new error.
			InitReadLocationMsg();
			InitReadData();
			
			bool result = AlarmManage.GetInstance().Check_ActionBefore(AxisSelected, AlarmManage_CheckBasic.Non, AlarmManage_CheckMode.Non, AlarmManage_CheckServo.Non);
			if (!result)
			{
				ReadLocationMsg = GetReadLocationMsg(AbsoReadLocationStatus.Error);
				return;
			}

			CommManage_RwParameter[] writeRwParams = new[]
			{
				new CommManage_RwParameter() { Axis = AxisSelected, Address = 2067, Data = 1 },
			};

			// The single write must succeed before the read is attempted. With no callback, the
			// return value is treated as the final result and the method continues at once.
			CommManage_Result writeResult = _commManage.CommandWrite(writeRwParams, null, true);
			if (writeResult != CommManage_Result.Success)
			{
				ReadLocationMsg = GetReadLocationMsg(AbsoReadLocationStatus.Error);
				AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
				return;
			}

			CommManage_RwParameter[] readRwParams = new[]
			{
				new CommManage_RwParameter() { Axis = AxisSelected, Address = 2210},
				new CommManage_RwParameter() { Axis = AxisSelected, Address = 3214},
				new CommManage_RwParameter() { Axis = AxisSelected, Address = 3216},
			};

			// The reads are used by position below: [0] scales the angle, [1] is the detected
			// value and [2] the origin, so the array order must not change.
			CommManage_Result readResult = _commManage.CommandRead(readRwParams, null, true);
			if (readResult != CommManage_Result.Success)
			{
				ReadLocationMsg = GetReadLocationMsg(AbsoReadLocationStatus.Error);
				AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
				return;
			}

			DetectLocation = readRwParams[1].Data;
			OriginLocation = readRwParams[2].Data;

			// Difference of detected and origin values, scaled by 360 / (2π × first value).
			// Example: detected 1500, origin 500, first value 100 gives 1000 × 360 / 628.32 ≈
			// 572.96. The divisor is a double, so a zero first value yields infinity or NaN rather
			// than an exception.
			CalcLocation = ((readRwParams[1].Data - readRwParams[2].Data) * 360) / (2.0 * System.Math.PI * readRwParams[0].Data);
			ReadLocationMsg = GetReadLocationMsg(AbsoReadLocationStatus.Finish);
		}

		private void InitWriteStopMsg()
		{
			WriteStopMsg = GetWriteStopMsg(AbsoWriteStopStatus.Init);
		}

		private void InitReadLocationMsg()
		{
			ReadLocationMsg = GetReadLocationMsg(AbsoReadLocationStatus.Init);
		}

		/// <summary>
		/// Zero is the cleared state for all three readings and is what the window shows after any
		/// failed read.
		/// </summary>
		private void InitReadData()
		{
			CalcLocation = 0;
			OriginLocation = 0;
			DetectLocation = 0;
		}

		/// <summary>
		/// Any status other than Init and Error, that is Finish, maps to the completed text.
		/// </summary>
		private string GetWriteStopMsg(AbsoWriteStopStatus status)
		{
			if (status == AbsoWriteStopStatus.Init)
			{
				return "ステータス :  -";
			}
			if (status == AbsoWriteStopStatus.Error)
			{
				return "ステータス :  送付失敗";
			}
			return "ステータス :  送付済み";
		}

		/// <summary>
		/// Same mapping as GetWriteStopMsg, with the read-specific failure and completion texts.
		/// </summary>
		private string GetReadLocationMsg(AbsoReadLocationStatus status)
		{
			if (status == AbsoReadLocationStatus.Init)
			{
				return "ステータス :  -";
			}
			if (status == AbsoReadLocationStatus.Error)
			{
				return "ステータス :  読み出し失敗";
			}
			return "ステータス :  読み出し完了";
		}
	}
}
