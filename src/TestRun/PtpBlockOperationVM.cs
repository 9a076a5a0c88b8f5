/*
 * Runs the PTP block test screen. It loads a CSV of axes, move patterns and sequences into a
 * shared model singleton, plots the time–speed profile of the selected axis, switches the servo on
 * or off for every axis together, and starts or stops the block run. The CSV row classes only hold
 * data; the view model reaches them through PtpBlockOperationModel. A successful CSV read enables
 * the profile and servo buttons. A run clears alarms, runs an error check, raises PtpBlockRunning
 * and hands PtpBlockCallback to the model, and that callback lowers the flag when the run ends.
 * PtpBlockRunning also decides what the servo and run buttons do, so while a run is active each of
 * them sends a stop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Input;
using System.Xml.Serialization;

using System.Reflection;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using log4net;

using MotorSupport.CalcMotor;
using MotorSupport.Param;
using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.ViewModel;

namespace MotorSupport.TestRun
{
	/// <summary>
	/// Holds the whole parsed table: the axis rows, patterns looked up by string key, a sequence
	/// cycle, and the sequences with their own axis list and count.
	/// </summary>
	public class PtpBlockCSV
	{
		public int axisNum;
		public List<PtpBlockAxis> AxisInfo;
		public IDictionary<string, PtpBlockPattern> Pattern;
		public PtpBlockSequenceCycle sequenceCycle;
		public int seqAxisNum;
		public List<PtpBlockAxis> seqAxis;
		public List<PtpBlockSequence> Sequece;
	}

	//--- Axis CSV Row ---
	public class PtpBlockAxis
	{
		//CSV Info
		public int Index;
		public int ColumnID;
		public string axisName;

		//ParamManageParam
		public AxisParam Axis;
		public MachineryParam MachineryParam;

		//axis location control
		public double StartLocation;
		public double Location;

		//axis busy control
		public bool busy;
		public long busyCheckTime;

		//axis statusError Control
		public long statusCheckTime;

		//axis statusMove Control
		public long positionCheckTime;
	}

	//--- Pattern CSV Row ---
	public class PtpBlockPattern
	{
		//CSV Info
		public string Label;
		/// <summary>
		/// Points at the shared PtpBlockAxis row object rather than holding an index, so axis state
		/// changes are seen by every pattern that uses that axis.
		/// </summary>
		public PtpBlockAxis Axis;
		
		public double Movement;
		/* See Comm.CommManage_RequestMove.Speed */
		public double Maxspeed;

		/* See Comm.CommManage_RequestMove.Acceleration , plus -> second] */
		public double AccelerationTime;

		public double WaitTime;

		public PtpBlockMoveSpecify MoveSpecify;

		public bool PositioningCheck;
	}

	//--- SEQ CSV Row ---
	public class PtpBlockSequence
	{
		public int Id;
		public List<PtpBlockSequenceInfo> Info;

		public List<PtpBlockSequenceTime> SeqTime;
		public double MaxTime;
	}

	//--- SEQ InfoCSV Row ---
	public class PtpBlockSequenceInfo
	{
		/// <summary>
		/// Pairs one axis with the pattern it runs within a sequence step.
		/// </summary>
		public PtpBlockAxis axis;
		public PtpBlockPattern pattren;
	}

	//--- ptp move time ---
	public class PtpBlockSequenceTime
	{
		public double OperationTime;
		public double TotalTime;
		public long RealOpertionTime;
	}

	/** OperationViewModel PTPブロック動作 **/
	internal class PtpBlockOperationVM : ViewModelBase
	{
		/// <summary>
		/// コマンドボタン
		/// </summary>
		public ICommand Button_Profile { get; private set; }
		public ICommand Button_Servo { get; private set; }
		public ICommand Button_PtpRun { get; private set; }
		public ICommand Button_ReadCSV { get; private set; }

		private string _csvFileName;
		/// <summary>
		/// Raises a change notification on every assignment, without comparing against the old
		/// value.
		/// </summary>
		public string CSVFileName
		{
			get
			{
				return _csvFileName;
			}
			set
			{
				_csvFileName = value;
				OnPropertyChanged("CSVFileName");
			}
		}

		/// <summary>
		/// Static, so one dialog is shared by every instance of this view model and keeps its last
		/// chosen FileName between screens. FilterIndex is 1-based, so 2 preselects the CSV filter.
		/// </summary>
		private static readonly Microsoft.Win32.OpenFileDialog _openFileDialog = new Microsoft.Win32.OpenFileDialog
		{
			Title = "動作テーブルファイルを開く",
			FileName = "PtpBlock.csv",
			Filter = "すべてのファイル|*.*|CSV ファイル|*.csv",
			FilterIndex = 2
		};

		// 軸選択
		public ObservableCollection<ParamManage_AxisItem> AxisSource { get; set; }

		private int _axisSelected;
		/// <summary>
		/// Holds the Id of an axis item, not its position in AxisSource. An unchanged value returns
		/// early and raises no notification.
		/// </summary>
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
			}
		}

		/// <summary>
		/// Reflects the combined servo state the model reports for all axes, not a single axis.
		/// </summary>
		private bool _servoOn;
		/// <summary>
		/// サーボON状態
		/// </summary>
		public bool ServoOn
		{
			get { return _servoOn; }
			private set { SetProperty(ref _servoOn, value); }
		}

		private string _servoMsg;
		/// <summary>
		/// サーボ用メッセージ
		/// </summary>
		public string ServoMsg
		{
			get { return _servoMsg; }
			private set { SetProperty(ref _servoMsg, value); }
		}

		private bool _ptpBlockRunning = false;

		/// <summary>
		/// Each value picks a status text in GetPtpBlockMsg; only Finish also looks at the result
		/// code.
		/// </summary>
		public enum PtpBlockStatusType
		{
			Init,
			Start,
			Finish,
			Error,
		}
		/// <summary>
		/// Payload the model passes to PtpBlockCallback when a block run ends.
		/// </summary>
		public class PtpBlockStatus
		{
			public PtpBlockStatusType status;
			public CommManage_Result result;
		}
		/// <summary>
		/// The setter swaps the button caption between the stop and run labels, so one button both
		/// starts and stops a run.
		/// </summary>
		public bool PtpBlockRunning
		{
			get
			{
				return _ptpBlockRunning;
			}
			private set
			{
				if (value == true)
				{
					PtpBlockButtonText = "PTPブロック動作 停止";
				}
				else
				{
					PtpBlockButtonText = "PTPブロック動作 実行";
				}
				_ptpBlockRunning = value;
				OnPropertyChanged("PtpBlockButtonText");

			}
		}

		private string _ptpBlockMsg;
		/// <summary>
		/// PTPブロック アクション実行用のメッセージ
		/// </summary>
		public string PtpBlockMsg
		{
			get { return _ptpBlockMsg; }
			private set { SetProperty(ref _ptpBlockMsg, value); }
		}

		private string _ptpBlockButtonText;
		public string PtpBlockButtonText
		{
			get
			{
				return _ptpBlockButtonText;
			}
			private set
			{
				SetProperty(ref _ptpBlockButtonText, value);
			}
		}

		/// <summary>
		/// グラフ表示用のモデル
		/// </summary>
		private OxyPlot.PlotModel _graphModel;
		public OxyPlot.PlotModel GraphModel
		{
			get { return _graphModel; }
			set { SetProperty(ref _graphModel, value); }
		}

		private bool _button_Profile_Enable;
		public bool Button_Profile_Enable
		{
			get { return _button_Profile_Enable; }
			set { SetProperty(ref _button_Profile_Enable, value); }
		}

		private bool _button_Servo_Enable;
		public bool Button_Servo_Enable
		{
			get { return _button_Servo_Enable; }
			set { SetProperty(ref _button_Servo_Enable, value); }
		}

		/// <summary>
		/// All three are process-wide singletons. A CSV loaded earlier therefore survives reopening
		/// this view, which the constructor checks for.
		/// </summary>
		private readonly CommManage _commManage = CommManage.GetInstance();
		private readonly ParamManage _paramManage = ParamManage.GetInstance();
		private readonly PtpBlockOperationModel _ptpBlockOperationModel = PtpBlockOperationModel.GetInstance();

		// コンストラクタ
		public PtpBlockOperationVM()
		{
			Button_Profile = CreateCommand((v) =>
			{
				ShowProfile();

			});

			Button_Servo = CreateCommand((v) =>
			{
				SetServo();
			});
			Button_PtpRun = CreateCommand((v) =>
			{
				PtpBlock();

			});
			Button_ReadCSV = CreateCommand((v) =>
			{
				PtpBlockCSVRead();
			});

			AxisSource = _paramManage.GetAxisItems();
			// Needs at least one axis item, because an empty collection makes the [0] indexer
			// throw.
			AxisSelected = AxisSource[0].Id;

			//画面初期化表示
			Button_Profile_Enable = false;
			Button_Servo_Enable = false;
			// Assigning false here also sets the initial run-button caption through the setter.
			PtpBlockRunning = false;

			//画面初期化
			if (_ptpBlockOperationModel.IsCSVRead())
			{
				var filename = _ptpBlockOperationModel.GetReadFilename();
				if(filename != null)
				{
					CSVFileName = filename;
					Button_Profile_Enable = true;
					Button_Servo_Enable = true;
				}
			}
			//サーボON状態
			ServoOn = GetServoStatus();
			ServoMsg = _commManage.GetServoMsg(0);

			//PTPブロックの値
			PtpBlockMsg =  GetPtpBlockMsg( PtpBlockStatusType.Init, CommManage_Result.Success);

		}

		/** 軸-時間-速度 グラフ表示 **/
		private void ShowProfile()
		{
			// Without loaded CSV data the call does nothing, and any previous graph remains.
			if (_ptpBlockOperationModel.IsCSVRead() == false)
			{
				//未読み込み
				return;
			}

			OxyPlot.PlotModel myModel = new OxyPlot.PlotModel();
			
			PtpBlockAxis selectAxisItem;
			MachineryParam machineryParam;
			List<CalcMotorPlotData> plotData;
			double minX, maxX, marginX;
			double minY, maxY, marginY;

			// Returns null when the CSV has no row for the selected axis Id; that case is logged
			// and the old graph is kept.
			selectAxisItem = _ptpBlockOperationModel.GetAxisItemFromID(this.AxisSelected);
			if (selectAxisItem == null)
			{
				//GetAxisItemFromID で　NG
				ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
				logger.Error("該当する軸のCSV情報がありません");
				
				return;
			}

			//軸のデータを取得して計算上のデータを取得する
			machineryParam = selectAxisItem.MachineryParam;
			
			//算出した軸の位置を設定する
			_ptpBlockOperationModel.GetAxisLocation(this.ServoOn);

			//シーケンスの時間、移動時間を算出
			_ptpBlockOperationModel.CalcMoveTime();
			
			//対象の軸、軸番号-時間-速度の配列を算出する
			plotData = _ptpBlockOperationModel.GetAxisPlotData(AxisSelected);

			//X軸-時間軸の作成
			minX = plotData[0].x;
			// Uses the first and last points as the time range, so plotData must be in increasing
			// time order and non-empty. Padding is 10% on each side: 0..2000 ms gives a margin of
			// 200 and an axis of -200..2200.
			maxX = plotData[plotData.Count - 1].x;
			marginX = Math.Abs(maxX - minX) * 0.1;

			OxyPlot.Axes.LinearAxis axisTimeAxis = new OxyPlot.Axes.LinearAxis()
			{
				Position = OxyPlot.Axes.AxisPosition.Bottom,
				EndPosition = 1, //描画エリアから超えて表示しない
				AxislineColor = OxyPlot.OxyColors.White,
				MajorGridlineColor = OxyPlot.OxyColors.Gray,
				MajorGridlineStyle = OxyPlot.LineStyle.Solid,
				MinorGridlineColor = OxyPlot.OxyColors.Gray,
				TicklineColor = OxyPlot.OxyColors.White,
				TextColor = OxyPlot.OxyColors.White,
				
				Maximum = maxX + marginX,
				Minimum = minX - marginX,
				
				Title = "Time[ms]",
				TitleColor = OxyPlot.OxyColors.White,
				Key = "ChX"
				
			};
			myModel.Axes.Add(axisTimeAxis);


			//Y軸-速度のmin,maxを作成
			minY = double.MaxValue;
			// Seeding with the extremes means the first point replaces both bounds.
			maxY = double.MinValue;
			for(int idx = 0; idx < plotData.Count; idx++)
			{
				if(plotData[idx].speed < minY)
				{
					minY = plotData[idx].speed;
				}
				if(plotData[idx].speed > maxY)
				{
					maxY = plotData[idx].speed;
				}
			}
			// Pads the speed range by 20%: speeds -50..150 span 200, giving a margin of 40 and an
			// axis of -90..190. A flat profile gives zero margin.
			marginY = Math.Abs(maxY - minY) * 0.2;
			
			//Y軸-速度の作成
			OxyPlot.Axes.LinearAxis axisMovesSpeed			= new OxyPlot.Axes.LinearAxis()
			{
				Position = OxyPlot.Axes.AxisPosition.Left,
				EndPosition = 1,
				AxislineColor = OxyPlot.OxyColors.White,
				MajorGridlineColor = OxyPlot.OxyColors.Gray,
				MajorGridlineStyle = OxyPlot.LineStyle.Solid,
				MinorGridlineColor = OxyPlot.OxyColors.Gray,
				TicklineColor = OxyPlot.OxyColors.White,
				TextColor = OxyPlot.OxyColors.White,

				Maximum = maxY + marginY, 
				Minimum = minY - marginY, 

				Title = "速度" + machineryParam.SpeedUnit,
				TitleColor = OxyPlot.OxyColors.White,
				Key = "ChY"
			};
			myModel.Axes.Add(axisMovesSpeed);

			//線を追加
			OxyPlot.Series.LineSeries Series01       = new OxyPlot.Series.LineSeries() { Color = OxyPlot.OxyColors.Red};
			for (int idx = 0; idx < plotData.Count; idx++)
			{
				Series01.Points.Add(new OxyPlot.DataPoint(plotData[idx].x, plotData[idx].speed));
			}
			// Ties the series to the two axes created above through their keys "ChX" and "ChY".
			Series01.YAxisKey = axisMovesSpeed.Key;
			Series01.XAxisKey = axisTimeAxis.Key;

			// A new PlotModel is built on every call and then assigned whole to GraphModel, which
			// replaces the bound graph.
			myModel.Series.Add(Series01);

			//更新
			this.GraphModel = myModel;

		}


		/// <summary>
		/// CSVファイル読み込み
		/// </summary>
		private void PtpBlockCSVRead()
		{
			// ShowDialog returns a nullable bool; only true proceeds, and a cancel leaves the file
			// name and buttons untouched.
			bool? dialogResult = _openFileDialog.ShowDialog();

			if (dialogResult == true)
			{
				//ファイル指定済み
				PtpBlockOperationModel.PtpBlock_Result rslt;
				string debugMessage;
				// On failure the model fills debugMessage, which is logged below.
				rslt = _ptpBlockOperationModel.PtpBlockCSVReadFile(_openFileDialog.FileName, out debugMessage);
				if (rslt != PtpBlockOperationModel.PtpBlock_Result.Success)
				{
					//読み込み失敗
					ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
					logger.Error("CSVファイル読み込みエラー");
					logger.Error(debugMessage);

					// A failed read disables both buttons and clears the shown name, so
					// ShowProfile and SetServo cannot be reached from the UI.
					Button_Profile_Enable = false;
					Button_Servo_Enable = false;
					CSVFileName = "";

					return;
				}
				else
				{
					Button_Profile_Enable = true;
					Button_Servo_Enable = true;
					// After a good read, the servo state is re-read because the axis set may have
					// changed.
					CSVFileName = _openFileDialog.FileName;

					//サーボ状態
					ServoOn = GetServoStatus();

					return;
				}
			}
			else
            {
				//未指定
				return;
            }
		}


		/// <summary>
		/// サーボON/OFF
		/// </summary>
		private void SetServo()
        {
			AlermManage alermManage = AlermManage.GetInstance();
			WindowManage windowManage = WindowManage.GetInstance();

			// With the link closed, an alarm is queued and shown, and nothing is sent.
			if (_commManage.IsOpen() == false)
			{
				//通信NG & 表示
				alermManage.addCurrentAlerm( -1, 101); //Driverの通信がNGですという文章に誘導
				windowManage.MainWindow_ShowAlerm();
				return;
			}

			// While a run is active, this button sends a stop instead of toggling the servo.
			// Execution then falls through to refresh the servo message and state without
			// toggling. GetPtpBlockMsg with status Start returns the running text whatever rslt
			// holds, so a failed stop leaves both the message and the flag at "running".
			if( PtpBlockRunning )
			{
				//PTPブロック実効中
				CommManage_Result rslt = _ptpBlockOperationModel.CommandStopPtpBlock();

				if( rslt != CommManage_Result.Success)
				{
					PtpBlockMsg = GetPtpBlockMsg(PtpBlockStatusType.Start, rslt);
				}
				else
				{
					PtpBlockMsg = GetPtpBlockMsg(PtpBlockStatusType.Finish, CommManage_Result.Success);
					PtpBlockRunning = false;
				}
				//アクション&ストップ分　300ms待つ
				System.Threading.Thread.Sleep(300);
			}
			else
            {
				// Toggles relative to the last known state. A failure forces the UI to servo off
				// and not running.
				bool onoff = !ServoOn;
				CommManage_Result rslt = _ptpBlockOperationModel.SetAllServo(onoff);
				if (rslt != CommManage_Result.Success)
				{
					//サーボOFF状態になる
					PtpBlockRunning = false;

					//失敗結果を表示する
					ServoMsg = _ptpBlockOperationModel.GetAllServoMsg(rslt);

					ServoOn = false;


					return;
				}
			}

			//結果を表示する
			ServoMsg = _ptpBlockOperationModel.GetAllServoMsg(CommManage_Result.Success);
			// Re-reads the actual servo state from the model instead of assuming the requested
			// value took effect.
			ServoOn = _ptpBlockOperationModel.PtpBlock_ServoOnCheck();


			//OFF時はPTPブロック動作も中断する
			if (ServoOn == false)
			{
				// A servo that is off cannot keep a block run going, so the flag is lowered to
				// match.
				PtpBlockRunning = false;
			}
		}

		/// <summary>
		/// 現在のサーボ状態を取得
		/// </summary>
		private bool GetServoStatus()
        {
			return _ptpBlockOperationModel.GetAllServoStatus();

		}

		/// <summary>
		/// ptpブロック
		/// </summary>
		private void PtpBlock()
        {
			AlermManage alermManage = AlermManage.GetInstance();
			WindowManage windowManage = WindowManage.GetInstance();

			//PTPブロック動作中はCheckを行わない
			if (PtpBlockRunning == false)
			{
				//作動前のエラー解除
				alermManage.ClearAllCurrentAlerm();
				// A true result means an alarm is present; it is shown, and the run does not
				// start.
				if (alermManage.ExecErrorCheck(-1) == true)
				{
					//エラーあり
					windowManage.MainWindow_ShowAlerm();
					return;
				}

				// The message and flag are raised before the command is issued and rolled back if
				// issuing fails. PtpBlockCallback lowers them when the run finishes.
				PtpBlockMsg = GetPtpBlockMsg(PtpBlockStatusType.Start, CommManage_Result.Success);
				PtpBlockRunning = true;
				CommManage_Result rslt = _ptpBlockOperationModel.CommandActionPtpBlock(PtpBlockCallback);
				if (rslt != CommManage_Result.Success)
				{
					// Status Finish with a non-success result produces "ステータス :  " followed by the
					// enum name of rslt.
					PtpBlockMsg = GetPtpBlockMsg(PtpBlockStatusType.Finish, rslt);
					PtpBlockRunning = false;
				}
			}
			else
			{
				// A second press while running sends a stop; the flag is cleared only when the
				// stop succeeds.
				CommManage_Result rslt = _ptpBlockOperationModel.CommandStopPtpBlock();
				if (rslt != CommManage_Result.Success)
				{
					PtpBlockMsg = GetPtpBlockMsg(PtpBlockStatusType.Start, rslt);
				}
				else
				{
					PtpBlockMsg = GetPtpBlockMsg(PtpBlockStatusType.Finish, CommManage_Result.Success);
					PtpBlockRunning = false;
				}
			}
		}
		
		
		/// <summary>
		/// PTPブロック用メッセージ
		/// </summary>
		private string GetPtpBlockMsg(PtpBlockStatusType status, CommManage_Result result)
		{
			// Checked in order: Init, Start and Error ignore result; Finish shows the result name
			// when it is not Success, and the completion text otherwise.
			if (status == PtpBlockStatusType.Init)
			{
				return "ステータス :  -";
			}
			else if (status == PtpBlockStatusType.Start)
			{
				return "ステータス :  PTPブロック動作 実行中";
			}
			else if (status == PtpBlockStatusType.Error)
			{
				return "ステータス :  PTPブロック動作 異常終了";
			}
			else if (result != CommManage_Result.Success)
			{
				return "ステータス :  " + result;
			}
			else
			{
				return "ステータス :  PTPブロック動作 完了";
			}
		}

		//コールバック処理
		private void PtpBlockCallback(PtpBlockStatus status)
		{
			// The model calls this when a block run ends. It updates the status text from the
			// reported status and result, then lowers the running flag.
			AlermManage alermManage = AlermManage.GetInstance();
			WindowManage windowManage = WindowManage.GetInstance();
			//状態判定
			PtpBlockMsg = GetPtpBlockMsg(status.status, status.result);
			PtpBlockRunning = false;

			// Runs the post-run alarm check, and opens the alarm view only when that check leaves
			// a current alarm.
			alermManage.AfterExecErrorCheck();
			if (alermManage.CurrentAlermInfo != null)
			{
				windowManage.MainWindow_ShowAlerm();
				return;
			}
		}

    }
}
