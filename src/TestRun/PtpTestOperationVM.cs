/*
 * View model for a point-to-point (PTP) move test screen. It exposes the selected axis, move
 * distance, maximum speed and acceleration time, draws a predicted speed profile with OxyPlot, and
 * drives the servo toggle, PTP run and save actions through the CommManage and ParamManage
 * singletons. Selecting an axis reloads the servo state, servo message, machinery name and units
 * from those managers. PtpTest checks alarms, writes the PTP configuration, reads the current
 * position to work out the target, and then starts the move with PtpTestCallback. That callback
 * reads the end position once the move reports success. PtpTestRunning is shared by the run
 * button, the servo button and the callback, so pressing either button during a test cancels the
 * test instead of starting anything.
 */
using MotorSupport.Common;
using MotorSupport.CalcMotor;
using MotorSupport.Comm;
using MotorSupport.Param;
using MotorSupport.ViewModel;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Reflection;
using System.Windows.Input;

namespace MotorSupport.TestRun
{
  public class PtpTestOperationVM : ViewModelBase
  {
    /// <summary>
    /// Bound command that redraws the speed profile graph from the current inputs.
    /// </summary>
    public ICommand Buttom_Profile
    {
      get;
      private set;
    }



    /// <summary>
    /// Bound command that toggles the servo of the selected axis, cancelling a running PTP test
    /// first.
    /// </summary>
    public ICommand Buttom_Servo
    {
      get;
      private set;
    }



    /// <summary>
    /// Bound command that starts a PTP test, or cancels it if one is already running.
    /// </summary>
    public ICommand Buttom_PtpRun
    {
      get;
      private set;
    }



    /// <summary>
    /// Bound command that asks CommManage to save for the selected axis and shows the returned
    /// message.
    /// </summary>
    public ICommand Buttom_Save
    {
      get;
      private set;
    }



    /// <summary>
    /// Axes offered for selection, loaded once in the constructor from ParamManage. AxisSelected
    /// holds an item's Id, which is then used as the key into MotorInfo.
    /// </summary>
    public ObservableCollection<ParamManage_AxisItem> AxisSource
    {
      get;
      private set;
    }

    /// <summary>
    /// Starts at -1 so that the constructor's first assignment differs from it and the setter's
    /// reload runs.
    /// </summary>
    private int _axisSelected = -1;
    public int AxisSelected
    {
      get
      {
        return this._axisSelected;
      }
      set
      {
        // Reselecting the same axis skips the reload below.
        if (this._axisSelected == value) return;

        this._axisSelected = value;
        OnPropertyChanged("AxisSelected");

        // Reloads everything that depends on the axis: servo state, servo message, machinery
        // description, and the units shown beside distance and speed. The profile graph is not
        // redrawn here; it changes only through ShowProfile.
        this.ServoOnParam = this._paramManage.GetServoOnParam(this.AxisSelected);
        this.ServoMsg = this._commManage.GetServoMsg(this.AxisSelected);
        var machinery = this._paramManage.GetMachineryInfo(this.AxisSelected);
        this.MachineryName = machinery.Description;
        this.OperationDistance_Unit = machinery.DistanceUnit;
        this.OperationMaxSpeed_Unit = machinery.SpeedUnit;
      }
    }

    private string _machineryName;
    public string MachineryName
    {
      get
      {
        return this._machineryName;
      }
      private set
      {
        this.SetProperty(ref this._machineryName, value, "MachineryName");
      }
    }

    /// <summary>
    /// Move distance in the machinery's distance unit. DistanceDesignationSelected decides whether
    /// it is read as an absolute target or as an offset from the current position.
    /// </summary>
    private double _operationDistance = 30.0;
    public double OperationDistance
    {
      get
      {
        return this._operationDistance;
      }
      set
      {
        this.SetProperty(ref this._operationDistance, value, "OperationDistance");
      }
    }

    /// <summary>
    /// Shown until the AxisSelected setter replaces it with the machinery's distance unit.
    /// </summary>
    private string _operationDistance_Unit = "[-]";
    public string OperationDistance_Unit
    {
      get
      {
        return this._operationDistance_Unit;
      }
      private set
      {
        this.SetProperty(ref this._operationDistance_Unit, value, "OperationDistance_Unit");
      }
    }

    /// <summary>
    /// Maximum speed in the machinery's speed unit. It is converted to the internal unit only when
    /// PtpTest writes it to the drive.
    /// </summary>
    private double _operationMaxSpeed = 100.0;
    public double OperationMaxSpeed
    {
      get
      {
        return this._operationMaxSpeed;
      }
      set
      {
        this.SetProperty(ref this._operationMaxSpeed, value, "OperationMaxSpeed");
      }
    }

    private string _operationMaxSpeed_Unit = "[-]";
    public string OperationMaxSpeed_Unit
    {
      get
      {
        return this._operationMaxSpeed_Unit;
      }
      private set
      {
        this.SetProperty(ref this._operationMaxSpeed_Unit, value, "OperationMaxSpeed_Unit");
      }
    }

    /// <summary>
    /// Passed unchanged both to the profile calculation and to WritePtpConfig.
    /// </summary>
    private double _operationAccelerationTime = 30.0;
    public double OperationAccelerationTime
    {
      get
      {
        return this._operationAccelerationTime;
      }
      set
      {
        this.SetProperty(ref this._operationAccelerationTime, value, "OperationAccelerationTime");
      }
    }

    /// <summary>
    /// Id 0 makes OperationDistance an absolute target position; Id 1 makes it relative to the
    /// current position.
    /// </summary>
    public ObservableCollection<ComboBoxBase> DistanceDesignationSource
    {
      get;
      private set;
    }

    private int _distanceDesignationSelected = 0;
    public int DistanceDesignationSelected
    {
      get
      {
        return this._distanceDesignationSelected;
      }
      set
      {
        this.SetProperty(ref this._distanceDesignationSelected, value, "DistanceDesignationSelected");
      }
    }

    private OxyPlot.PlotModel _graphModel;
    public OxyPlot.PlotModel GraphModel
    {
      get
      {
        return this._graphModel;
      }
      private set
      {
        this.SetProperty(ref this._graphModel, value, "GraphModel");
      }
    }

    /// <summary>
    /// GetProfiles treats ServoOnParam.Data == 1 as servo on.
    /// </summary>
    private MotorSupport.Param.MotorParam _servoOnParam;
    public MotorParam ServoOnParam
    {
      get
      {
        return this._servoOnParam;
      }
      private set
      {
        this.SetProperty(ref this._servoOnParam, value, "ServoOnParam");
      }
    }

    private string _servoMsg;
    public string ServoMsg
    {
      get
      {
        return this._servoMsg;
      }
      private set
      {
        this.SetProperty(ref this._servoMsg, value, "ServoMsg");
      }
    }



    /// <summary>
    /// Set just before a PTP command is issued, and cleared by a cancel, a failure or
    /// PtpTestCallback; both buttons check it to choose between cancelling and starting.
    /// </summary>
    private bool _ptpTestRuning = false;
    public bool PtpTestRunning
    {
      get
      {
        return this._ptpTestRuning;
      }
      private set
      {
        this.SetProperty(ref this._ptpTestRuning, value, "PtpTestRunning");
      }
    }

    private string _ptpTestMsg;
    public string PtpTestMsg
    {
      get
      {
        return this._ptpTestMsg;
      }
      private set
      {
        this.SetProperty(ref this._ptpTestMsg, value, "PtpTestMsg");
      }
    }

    /// <summary>
    /// Position read before a move, and also updated whenever an absolute-mode profile is drawn
    /// with the servo on.
    /// </summary>
    private double _startLocation = 0.0;
    public double StartLocation
    {
      get
      {
        return this._startLocation;
      }
      private set
      {
        this.SetProperty(ref this._startLocation, value, "StartLocation");
      }
    }

    /// <summary>
    /// Position read back after a successful move, or 0 when the move fails or is cancelled.
    /// </summary>
    private double _endLocation = 0.0;
    public double EndLocation
    {
      get
      {
        return this._endLocation;
      }
      private set
      {
        this.SetProperty(ref this._endLocation, value, "EndLocation");
      }
    }

    private string _saveMsg;
    public string SaveMsg
    {
      get
      {
        return this._saveMsg;
      }
      private set
      {
        this.SetProperty(ref this._saveMsg, value, "SaveMsg");
      }
    }



    /// <summary>
    /// Singletons through which every communication and parameter lookup in this class passes.
    /// </summary>
    private readonly CommManage _commManage = CommManage.GetInstance();
    private readonly ParamManage _paramManage = ParamManage.GetInstance();



    public PtpTestOperationVM()
    {
      this.Buttom_Profile = CreateCommand((v) => { ShowProfile(); }, null);
      this.Buttom_Servo = CreateCommand((v) => { SetServo(); }, null);
      this.Buttom_PtpRun = CreateCommand((v) => { PtpTest(); }, null);
      this.Buttom_Save = CreateCommand((v) => { ActionSave(); }, null);

      this.AxisSource = this._paramManage.GetAxisItems();
      // Needs at least one axis item. This assignment runs the setter, which loads the servo and
      // machinery data for the first axis.
      this.AxisSelected = this.AxisSource[0].Id;

      this.DistanceDesignationSource = new ObservableCollection<ComboBoxBase>()
      {
        new ComboBoxBase()
        {
          Id = 0,
          Description = "絶対量"
        },
        new ComboBoxBase()
        {
          Id = 1,
          Description = "相対量"
        }
      };
      // Relative distance is the default choice.
      this.DistanceDesignationSelected = this.DistanceDesignationSource[1].Id;

      // GetProfiles reads ServoOnParam, which the AxisSelected setter above has already loaded.
      this.ShowProfile();
      this.ServoOnParam = this._paramManage.GetServoOnParam(AxisSelected);
      this.ServoMsg = this._commManage.GetServoMsg(this.AxisSelected);
      this.PtpTestMsg = this.GetPtpTestMsg(PtpTestStatus.Init);
      this.SaveMsg = this._commManage.ActionSave_MsgInit();
    }

    /// <summary>
    /// プロファイルの取得
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    private List<CalcMotorPlotData> GetProfiles(MachineryType type)
    {
      // Stays null if the machinery type matches neither case below.
      List<CalcMotorPlotData> data = null;

      double targetDistance = this.OperationDistance;
      // In absolute mode with the servo on, the plotted move is the target minus the current
      // position. For example, OperationDistance 30 with the axis at 12 gives a profile over 18.
      // If the read fails or the servo is off, the full OperationDistance is used, the same as in
      // relative mode.
      if(this.DistanceDesignationSelected == 0 && this.ServoOnParam.Data == 1)
      {
        //絶対量かつサーボオンなら、差分を計算
        CommManage_Result result = this._commManage.ReadLocation(this.AxisSelected, out double nowLocation);
        if(result == CommManage_Result.Success)
        {
          this.StartLocation = nowLocation;
          targetDistance -= nowLocation;
        }
      }

      // Both calculations take parameter 2210 of the selected axis together with speed,
      // acceleration time and distance; they differ only in which machinery formula is applied.
      switch (type)
      {
        case MachineryType.RotaryReducer:
          data = CalcMotorProfile.CalcRotaryReducer(this._paramManage.MotorInfo[AxisSelected][2210].Data,
            this.OperationMaxSpeed,
            this.OperationAccelerationTime,
            targetDistance);
          break;
        case MachineryType.BallScrew:
          data = CalcMotorProfile.CalcBallScew(this._paramManage.MotorInfo[AxisSelected][2210].Data,
            this.OperationMaxSpeed,
            this.OperationAccelerationTime,
            targetDistance);
          break;
        default:
          // An unmatched type is only logged.
          var logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
          logger.Error("case文の異常");
          break;
      }

      return data;
    }

    /// <summary>
    /// プロファイル表示
    /// </summary>
    private void ShowProfile()
    {
      var model = new PlotModel();
      var machinery = this._paramManage.GetMachineryInfo(AxisSelected);

      //描画バー計算
      var profiles = this.GetProfiles(machinery.Type);
      // The time axis spans the first to the last sample x with a 10% margin on each side, so
      // samples from 0 to 200 give an axis from -20 to 220.
      var start = profiles[0].x;
      var finish = profiles[profiles.Count - 1].x;
      double diff_x = Math.Abs(finish - start) * 0.1;

      var axisTime = new LinearAxis
      {
        Position = AxisPosition.Bottom,
        EndPosition = 1,
        AxislineColor = OxyColors.White,
        MajorGridlineColor = OxyColors.Gray,
        MajorGridlineStyle = LineStyle.Solid,
        MinorGridlineColor = OxyColors.Gray,
        TicklineColor = OxyColors.White,
        TextColor = OxyColors.White,
        Maximum = finish + diff_x,
        Minimum = start - diff_x,
        Title = "Time[ms]",
        TitleColor = OxyColors.White,
        Key = "ChX"
      };
      model.Axes.Add(axisTime);

      // The speed range is found by scanning every sample and then widened by 20% of its span in
      // each direction, so speeds from 0 to 100 give an axis from -20 to 120.
      double minSpeed = double.MaxValue;
      double maxSpeed = double.MinValue;
      for (int i = 0; i < profiles.Count; i++)
      {
        if (profiles[i].speed < minSpeed) { minSpeed = profiles[i].speed; }
        if (profiles[i].speed > maxSpeed) { maxSpeed = profiles[i].speed; }
      }
      var diff_speed = Math.Abs(maxSpeed - minSpeed) * 0.2;
      var axisSpeed = new LinearAxis
      {
        Position = AxisPosition.Left,
        EndPosition = 1,
        AxislineColor = OxyColors.White,
        MajorGridlineColor = OxyColors.Gray,
        MajorGridlineStyle = LineStyle.Solid,
        MinorGridlineColor = OxyColors.Gray,
        TicklineColor = OxyColors.White,
        TextColor = OxyColors.White,
        Maximum = maxSpeed + diff_speed,
        Minimum = minSpeed - diff_speed,
        Title = "速度" + machinery.SpeedUnit,
        TitleColor = OxyColors.White,
        Key = "ChY"
      };
      model.Axes.Add(axisSpeed);

      var graph = new LineSeries()
      {
        Color = OxyColors.Red
      };
      for (int i = 0; i < profiles.Count; i++)
      {
        graph.Points.Add(new DataPoint(profiles[i].x, profiles[i].speed));
      }
      // The keys bind this series to the ChX and ChY axes defined above.
      graph.YAxisKey = "ChY";
      graph.XAxisKey = "ChX";
      model.Series.Add(graph);

      // A whole new model is assigned each time rather than the existing one being changed in
      // place.
      this.GraphModel = model;
    }

    /// <summary>
    /// サーボ実行
    /// </summary>
    private void SetServo()
    {
      // Resets the save message before the servo is touched.
      this.SaveMsg = this._commManage.ActionSave_MsgInit();

      CommManage_Result result = CommManage_Result.ErrorCommunication;
      // If a PTP test is running, it is cancelled and the servo is toggled without the pre-action
      // alarm check. The calling thread blocks for 300 ms before the toggle.
      if (this.PtpTestRunning)
      {
        this._commManage.CommandActionCancel();
        this.PtpTestRunning = false;
        System.Threading.Thread.Sleep(300);
      }
      else
      {
        // Otherwise, the toggle goes ahead only if the alarm check for a servo action passes. When
        // the check fails, nothing changes here and no message is set.
        var check = AlarmManage.GetInstance().Check_ActionBefore(this.AxisSelected,
          AlarmManage_CheckBasic.Servo,
          AlarmManage_CheckMode.Non,
          AlarmManage_CheckServo.Non);
        if(check == false) { return; }

      }

      result = this._commManage.ToggleServo(this.AxisSelected);
      // On a communication failure the alarm manager's error sequence runs and ServoMsg keeps its
      // old text.
      if (result != CommManage_Result.Success)
      {
        AlarmManage.GetInstance().CommErrorSequence(this.AxisSelected);
      }
      else
      {
        this.ServoMsg = this._commManage.GetServoMsg(this.AxisSelected);
      }
    }

    /// <summary>
    /// 保存
    /// </summary>
    private void ActionSave()
    {
      this.SaveMsg = this._commManage.ActionSave(this.AxisSelected);
    }

    /// <summary>
    /// PTPテスト
    /// </summary>
    private void PtpTest()
    {
      // Pressing run during an active test cancels that test instead of starting a new one.
      if (this.PtpTestRunning)
      {
        this._commManage.CommandActionCancel();
        this.PtpTestRunning = false;
      }
      else
      {
        // Requires the axis to be ready, in position mode and with the servo on; on failure the
        // status shows an error and no command is sent.
        var check = AlarmManage.GetInstance().Check_ActionBefore(this.AxisSelected,
          AlarmManage_CheckBasic.Ready,
          AlarmManage_CheckMode.Position,
          AlarmManage_CheckServo.ServoOn);
        if (check == false)
        {
          this.PtpTestMsg = this.GetPtpTestMsg(PtpTestStatus.Error);
          this.PtpTestRunning = false;
          return;
        }
        
        //内部値に変換
        var maxSpeedInside = this._paramManage.ChangeMachinerySpeed_ToInside(this.OperationMaxSpeed, this.AxisSelected);

        //PTPの書き込み
        CommManage_Result result = this._commManage.WritePtpConfig(this.AxisSelected, maxSpeedInside, this.OperationAccelerationTime);
        // Each failure path from here on sets the error status, clears the running flag and runs
        // the communication error sequence.
        if (result != CommManage_Result.Success)
        {
          this.PtpTestMsg = this.GetPtpTestMsg(PtpTestStatus.Error);
          this.PtpTestRunning = false;
          AlarmManage.GetInstance().CommErrorSequence(this.AxisSelected);
          return;
        }

        //目標位置取得
        result = this._commManage.ReadLocation(this.AxisSelected, out double nowLocation);
        if (result != CommManage_Result.Success)
        {
          this.StartLocation = 0;
          this.PtpTestMsg = this.GetPtpTestMsg(PtpTestStatus.Error);
          this.PtpTestRunning = false;
          AlarmManage.GetInstance().CommErrorSequence(this.AxisSelected);
          return;
        }
        this.StartLocation = nowLocation;
        double targetPosition;
        // Absolute mode moves to OperationDistance itself, while relative mode adds it to the
        // current position. With the axis at 12 and a distance of 30, the targets are 30 and 42
        // respectively.
        if(this.DistanceDesignationSelected == 0)
        {
          //絶対位置
          targetPosition = this.OperationDistance;
        }
        else
        {
          //相対位置
          targetPosition = nowLocation + this.OperationDistance;
        }

        //コマンド実行
        this.PtpTestMsg = this.GetPtpTestMsg(PtpTestStatus.Start);
        // Set before issuing the command; PtpTestCallback clears it when the move ends.
        this.PtpTestRunning = true;
        result = this._commManage.CommandActionPtp(this.AxisSelected, targetPosition,
          this.PtpTestCallback);
        if (result != CommManage_Result.Success)
        {
          this.PtpTestMsg = this.GetPtpTestMsg(PtpTestStatus.Error);
          this.PtpTestRunning = false;
          AlarmManage.GetInstance().CommErrorSequence(this.AxisSelected);
          return;
        }
      }

      return;
    }
    
    /// <summary>
    /// PTP実行後処理
    /// </summary>
    private void PtpTestCallback(CommManage_Result result)
    {
      // A cancel is handled apart from other failures. The status shows an error and
      // Check_ActionAfter is called in place of the communication error sequence.
      if(result == CommManage_Result.Cancel)
      {
        this.EndLocation = 0;
        this.PtpTestMsg = this.GetPtpTestMsg(PtpTestStatus.Error);
        this.PtpTestRunning = false;
        //アラーム解除
        AlarmManage.GetInstance().Check_ActionAfter();
        return;
      }
      else if (result != CommManage_Result.Success) {
        this.EndLocation = 0;
        this.PtpTestMsg = this.GetPtpTestMsg(PtpTestStatus.Error);
        this.PtpTestRunning = false;
        AlarmManage.GetInstance().CommErrorSequence(this.AxisSelected);
        return;
      }

      // After a successful move, the final position is read back and shown as EndLocation.
      result = this._commManage.ReadLocation(this.AxisSelected, out double nowLocation);
      if(result != CommManage_Result.Success) {
        this.EndLocation = 0;
        this.PtpTestMsg = this.GetPtpTestMsg(PtpTestStatus.Error);
        this.PtpTestRunning = false;
        AlarmManage.GetInstance().CommErrorSequence(this.AxisSelected);
        return;
      }
      this.EndLocation = nowLocation;
      this.PtpTestMsg = this.GetPtpTestMsg(PtpTestStatus.Finish);
      this.PtpTestRunning = false;

      return;
    }

    /// <summary>
    /// テスト状態メッセージ取得
    /// </summary>
    /// <param name="status"></param>
    /// <returns></returns>
    private string GetPtpTestMsg(PtpTestStatus status)
    {
      // Any status other than Init, Start or Error (that is, Finish) maps to the completed text.
      if(status == PtpTestStatus.Init) { return "ステータス :  -"; }
      else if(status == PtpTestStatus.Start) { return "ステータス :  PTPテスト 実行中"; }
      else if(status == PtpTestStatus.Error) { return "ステータス :  PTPテスト 失敗"; }
      else { return "ステータス :  PTPテスト 完了"; }
    }

    /// <summary>
    /// Used only to pick the status message text.
    /// </summary>
    private enum PtpTestStatus
    {
      Init,
      Start,
      Finish,
      Error
    }
  }
}
