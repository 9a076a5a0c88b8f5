/*
 * View model for the operation-condition page, covering both rotary-reducer and ball-screw
 * mechanisms. The model's mechanism type, read at construction, decides which data object is
 * loaded and which unit labels are shown. Each property setter writes through to that data object.
 * Apply redraws an OxyPlot speed-versus-time line from the model's computed plot data. Prev and
 * Next store the operation condition in the model before navigating.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using MotorSupport.CalcMotor;
using MotorSupport.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace MotorSupport.MotorSelect
{
	/// <summary>
	/// MotorSelectPageOperationConditionVM
	/// </summary>
	class MotorSelectPageOperationConditionVM : ViewModelBase
	{
		/// <summary>
		/// 表示判定用モデル
		/// </summary>
		private MotorSelectModel _model = MotorSelectModel.GetInstance();
		/// <summary>
		/// Only one of these two is assigned, depending on the mechanism type when the view model
		/// is constructed. The other stays null.
		/// </summary>
		private MotorSelectDataRotaryReducer rotarydata;
		private MotorSelectDataBallScrew balldata;

		public ICommand Prev { get; private set; }
		public ICommand Apply { get; private set; }
		public ICommand Next { get; private set; }

		private double _accelerationTime;
		public double AccelerationTime
		{
			get { return _accelerationTime; }
			set
			{
				// The branch re-reads the mechanism type on every set and writes into the matching
				// data object before raising the change notification.
				if (_model.GetMechanismType() == MechanismType.RotaryReducer)
                {
					rotarydata.operationCondituon.accelerationTime = value;
				}
				else
                {
					balldata.operationCondituon.accelerationTime = value;
				}
				SetProperty(ref _accelerationTime, value);
			}
		}
		private double _maxSpeed;
		public double MaxSpeed
		{
			get { return _maxSpeed; }
			set
			{
				if (_model.GetMechanismType() == MechanismType.RotaryReducer)
				{
					rotarydata.operationCondituon.maxSpeed = value;
				}
				else
				{
					balldata.operationCondituon.maxSpeed = value;
				}
				SetProperty(ref _maxSpeed, value);
			}
		}
		private double _movement;
		public double Movement
		{
			get { return _movement; }
			set
			{
				if (_model.GetMechanismType() == MechanismType.RotaryReducer)
				{
					rotarydata.operationCondituon.movement = value;
				}
				else
				{
					balldata.operationCondituon.movement = value;
				}
				SetProperty(ref _movement, value);
			}
		}
		/// <summary>
		/// Set once in the constructor to match the mechanism, e.g. "[RPM]" for rotary or "[mm/s]"
		/// for ball screw.
		/// </summary>
		private string _maxSpeedUnit;
		public string MaxSpeedUnit
        {
			get { return _maxSpeedUnit; }
			set
            {
				SetProperty(ref _maxSpeedUnit, value);
			}
        }
		private string _movementUnit;
		public string MovementUnit
       	{
			get { return _movementUnit; }
			set
			{
				SetProperty(ref _movementUnit, value);
			}
		}
		/// <summary>
		/// Axes and series are kept as fields so ActionApply can rescale the existing axes instead
		/// of rebuilding the PlotModel.
		/// </summary>
		private LinearAxis _xaxis;
		private LinearAxis _yaxis;
		private LineSeries _plotsLine;
		private PlotModel _graphModel;
		public PlotModel GraphModel { get { return _graphModel; } }

		public MotorSelectPageOperationConditionVM()
        {
			// The backing fields are filled directly rather than through the setters, so no
			// write-back or notification happens during loading.
			if (_model.GetMechanismType() == MechanismType.RotaryReducer)
			{
				rotarydata = _model.GetMotorSelectDataRotaryReducer();
				_accelerationTime = rotarydata.operationCondituon.accelerationTime;
				_maxSpeed = rotarydata.operationCondituon.maxSpeed;
				_movement = rotarydata.operationCondituon.movement;
				_maxSpeedUnit = "[RPM]";
				_movementUnit = "[度]";
			}
			else
			{
				balldata = _model.GetMotorSelectDataBallScrew();
				_accelerationTime = balldata.operationCondituon.accelerationTime;
				_maxSpeed = balldata.operationCondituon.maxSpeed;
				_movement = balldata.operationCondituon.movement;
				_maxSpeedUnit = "[mm/s]";
				_movementUnit = "[mm]";
			}
			// The graph is built before the commands exist. It needs at least one plot point, or
			// indexing the first point throws.
			InitMotorSelectGraphs();

			Prev = CreateCommand(v =>
			{
				ActionPrev();
			});
			Apply = CreateCommand(v =>
			{
				ActionApply();
			});
			Next = CreateCommand(v =>
			{
				ActionNext();
			});
		}

		public void ActionPrev()
        {
			// Any type other than RotaryReducer saves the ball-screw data.
			if (_model.GetMechanismType() == MechanismType.RotaryReducer)
            {
				_model.SetMotorSelectDataRotaryReducer_OperationCondition(rotarydata);
			}
			else
            {
				_model.SetMotorSelectDataBallScrew_OperationCondition(balldata);
			}
			// Navigation back happens only for the two known mechanism types. For any other type
			// the data is saved but the page stays put.
			if (_model.GetMechanismType() == MechanismType.RotaryReducer)
            {
				MotorSelectPageManage.mainWin.NavigationService.Navigate(MotorSelectPageManage.PageList[(int)MotorSelectPageNum.RotaryReducerCondition]);
			}
			else if (_model.GetMechanismType() == MechanismType.BallScrew)
			{
				MotorSelectPageManage.mainWin.NavigationService.Navigate(MotorSelectPageManage.PageList[(int)MotorSelectPageNum.BallScrewCondition]);
			}
		}

		public void ActionNext()
		{
			if (_model.GetMechanismType() == MechanismType.RotaryReducer)
            {
				_model.SetMotorSelectDataRotaryReducer_OperationCondition(rotarydata);
			}
			else
			{
				_model.SetMotorSelectDataBallScrew_OperationCondition(balldata);
			}
			// Next goes to the MotorChoice page whatever the mechanism type is.
			MotorSelectPageManage.mainWin.NavigationService.Navigate(MotorSelectPageManage.PageList[(int)MotorSelectPageNum.MotorChoice]);
		}

		/// <summary>
		/// モータ選定グラフ初期化処理
		/// </summary>
		public void InitMotorSelectGraphs()
		{
			// A new PlotModel is created here. GraphModel has no change notification, so this only
			// takes effect when called before the view binds, as in the constructor.
			_graphModel = new PlotModel();
			List<CalcMotorPlotData> plotdata = _model.GetCalcMotorPlotDatas();
			// The x range comes from the first and last points, so it assumes the plot data is
			// ordered by x.
			double xmin = plotdata[0].x;
			double xmax = plotdata[plotdata.Count - 1].x;
			// Starting at the opposite extremes ensures the first point sets both speedmin and
			// speedmax.
			double speedmin = double.MaxValue;
			double speedmax = double.MinValue;
			for (int i = 0; i < plotdata.Count; i++)
			{
				if (plotdata[i].speed < speedmin)
					speedmin = plotdata[i].speed;
				if (plotdata[i].speed > speedmax)
					speedmax = plotdata[i].speed;
			}
			// X-Axis
			_xaxis = new LinearAxis
			{
				Position = AxisPosition.Bottom,
				EndPosition = 1,
				AxislineColor = OxyColors.White,
				MajorGridlineColor = OxyColors.Gray,
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineColor = OxyColors.Gray,
				TicklineColor = OxyColors.White,
				TextColor = OxyColors.White,
				Maximum = xmax,
				Minimum = xmin,
				Title = "時間[ms]",
				TitleColor = OxyColors.White,
				Key = "ChX"
			};
			// The padding is 10% of xmax rather than of the range. For example, x from 0 to 100
			// gives an axis from -10 to 110.
			_xaxis.Maximum = xmax * 1.1;
			_xaxis.Minimum = xmin - (xmax * 0.1);
			_graphModel.Axes.Add(_xaxis);

			// Y-Axis
			string axisTitle;
			if (_model.GetMechanismType() == MechanismType.RotaryReducer)
            {
				axisTitle = "速度[RPM]";
			}
			else
			{
				axisTitle = "速度[mm/s]";
			}
			_yaxis = new LinearAxis
			{
				Position = AxisPosition.Left,
				EndPosition = 1,
				AxislineColor = OxyColors.White,
				MajorGridlineColor = OxyColors.Gray,
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineColor = OxyColors.Gray,
				TicklineColor = OxyColors.White,
				TextColor = OxyColors.White,
				Maximum = speedmax,
				Minimum = speedmin,
				Title = axisTitle,
				TitleColor = OxyColors.White,
				Key = "ChY"
			};
			// The padding is 20% of the speed span. For example, speeds from 0 to 3000 give an
			// offset of 600 and an axis from -600 to 3600. Equal speeds give zero padding.
			double offset = Math.Abs(speedmax - speedmin) * 0.2;
			_yaxis.Maximum = speedmax + offset;
			_yaxis.Minimum = speedmin - offset;
			_graphModel.Axes.Add(_yaxis);

			_plotsLine = new LineSeries
			{
				Color = OxyColors.Red
			};
			for (int i = 0; i < plotdata.Count; i++)
			{
				_plotsLine.Points.Add(new DataPoint(plotdata[i].x, plotdata[i].speed));
			}
			// The keys tie the series to the "ChX" and "ChY" axes defined above.
			_plotsLine.YAxisKey = "ChY";
			_plotsLine.XAxisKey = "ChX";
			_graphModel.Series.Add(_plotsLine);
		}

		/// <summary>
		/// Applyボタン押下処理。グラフを更新する
		/// </summary>
		public void ActionApply()
		{
			// Apply replaces the series but keeps the same axes. It reads fresh plot data from the
			// model rather than from this view model's fields.
			_graphModel.Series.Clear();
			List<CalcMotorPlotData> plotdata = _model.GetCalcMotorPlotDatas();
			double speedmin = double.MaxValue;
			double speedmax = double.MinValue;
			double xmin = plotdata[0].x;
			double xmax = plotdata[plotdata.Count - 1].x;
			_plotsLine = new LineSeries
			{
				Color = OxyColors.Red
			};
			for (int i = 0; i < plotdata.Count; i++)
			{
				if (plotdata[i].speed < speedmin)
					speedmin = plotdata[i].speed;
				if (plotdata[i].speed > speedmax)
					speedmax = plotdata[i].speed;
				_plotsLine.Points.Add(new DataPoint(plotdata[i].x, plotdata[i].speed));
			}
			double offset = Math.Abs(speedmax - speedmin) * 0.2;
			_yaxis.Maximum = speedmax + offset;
			_yaxis.Minimum = speedmin - offset;
			// Same padding rules as InitMotorSelectGraphs, so the graph scales the same way after
			// each Apply.
			_xaxis.Maximum = xmax * 1.1;
			_xaxis.Minimum = xmin - (xmax * 0.1);
			_graphModel.Series.Add(_plotsLine);
			// Passing true makes OxyPlot re-read the series points as well as redraw.
			_graphModel.InvalidatePlot(true);
		}
	}
}
