/*
 * View model for the final motor choice page. Its constructor reads the calculation results from
 * the shared model and takes the acceleration time from the data set chosen by GetMechanismType.
 * It also builds MotorData from the lineup's brief motor list and restores the selection by name.
 * Each new selection goes straight to the model through SetMotorName, and Quit asks for
 * confirmation unless a save has succeeded.
 */
using MotorSupport.Param;
using MotorSupport.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace MotorSupport.MotorSelect
{
  /// <summary>
  /// One row of the motor list; TorqueSpeedUrl holds either an http address or an absolute file
  /// path.
  /// </summary>
  public class MotorInfo
  {
    public String MotorName { get; set; }
    public double Inertia { get; set; }
    public double Torque { get; set; }
    public String TorqueSpeedUrl { get; set; }
  };

  class MotorSelectPageMotorChoiceVM : ViewModelBase
  {
    public ICommand Prev { get; private set; }
    public ICommand Save { get; private set; }
    public ICommand Quit { get; private set; }

    private MotorSelectModel _model = MotorSelectModel.GetInstance();

    /// <summary>
    /// Holds the result of the last MotorSelectSaveFile call, so a failed save after a good one
    /// sets it back to false.
    /// </summary>
    private bool _saved;

    private double _axisConversionInertia;
    public double AxisConversionInertia
    {
      get { return _axisConversionInertia; }
      set { SetProperty(ref this._axisConversionInertia, value); }
    }

    private double _maximumSpeed;
    public double MaximumSpeed
    {
      get { return _maximumSpeed; }
      set { SetProperty(ref this._maximumSpeed, value); }
    }

    private double _accelerationTime;
    public double AccelerationTime
    {
      get { return _accelerationTime; }
      set { SetProperty(ref this._accelerationTime, value); }
    }

    private double _loadTorque;
    public double LoadTorque
    {
      get { return _loadTorque; }
      set { SetProperty(ref this._loadTorque, value); }
    }

    private double _maxTorque;
    public double MaxTorque
    {
      get { return _maxTorque; }
      set { SetProperty(ref this._maxTorque, value); }
    }

    private double _maxOutput;
    public double MaxOutput
    {
      get { return _maxOutput; }
      set { SetProperty(ref this._maxOutput, value); }
    }

    public ObservableCollection<MotorInfo> MotorData { get; private set; }

    private MotorInfo _motorSelected;

    public MotorInfo MotorSelected
    {
      get { return _motorSelected; }
      set
      {
        // Assigning the same instance again returns early, so the model is not written again.
        if (_motorSelected == value) return;
        _motorSelected = value;
        OnPropertyChanged("MotorSelected");
        _model.SetMotorName(MotorSelected.MotorName);
      }
    }


    public MotorSelectPageMotorChoiceVM()
    {
      _saved = false;
      _axisConversionInertia = _model.GetCalcResultAxisConversionInertia();
      _maximumSpeed = _model.GetCalcResultMaxRpm();
      _loadTorque = _model.GetCalcResultLoadTorque();
      _maxTorque = _model.GetCalcResultMaxTorqueWithLoad();
      _maxOutput = _model.GetCalcResultMaxoutput();
      // Any type other than RotaryReducer reads the ball-screw data set.
      if (_model.GetMechanismType() == MechanismType.RotaryReducer)
      {
        MotorSelectDataRotaryReducer data = _model.GetMotorSelectDataRotaryReducer();
        _accelerationTime = data.operationCondituon.accelerationTime;
      }
      else
      {
        MotorSelectDataBallScrew data = _model.GetMotorSelectDataBallScrew();
        _accelerationTime = data.operationCondituon.accelerationTime;
      }

      Prev = CreateCommand(
        v =>
        {
          ActionPrev();
        });

      Save = CreateCommand(
        v =>
        {
          ActionSave();
        });

      Quit = CreateCommand(
        v =>
        {
          ActionQuit();
        });


      ObservableCollection<MotorInfo> tmp = new ObservableCollection<MotorInfo>();
      foreach (BriefMotorInfo m in ParamManage.GetInstance().LineupMotor.BriefMotors)
      {
        String  TorqueSpeedFullPath = "";
        String fileName = m.FileTorqueSpeed;
        // Names starting with http are passed on unchanged; for any other entry,
        // FileTorqueSpeedPath is turned into an absolute path against the current directory.
        if (fileName.StartsWith("http"))
        {
          TorqueSpeedFullPath = fileName;
        }
        else
        {
          // ビューワに渡す絶対パス
          TorqueSpeedFullPath = Path.GetFullPath(m.FileTorqueSpeedPath);
        }
        tmp.Add(new MotorInfo() { MotorName = m.ShowName, Inertia = m.RotorInertia, Torque = m.RatedTorque, TorqueSpeedUrl = TorqueSpeedFullPath });
      }
      MotorData = tmp;
      String name = _model.GetMotorName();
      // The first motor whose ShowName equals the stored name becomes the selection; if none
      // matches, nothing is selected unless the stored name is empty.
      for (int i = 0; i < MotorData.Count; i++)
      {
        if (name == MotorData[i].MotorName)
        {
          MotorSelected = MotorData[i];
          break;
        }
      }
      // An empty stored name falls back to the first motor, and the setter then stores that
      // motor's name in the model.
      if (name == "")
      {
        MotorSelected = MotorData[0];
      }
    }

    public void ActionPrev()
    {
      MotorSelectPageManage.mainWin.NavigationService.Navigate(MotorSelectPageManage.PageList[(int)MotorSelectPageNum.OperationCondition]);
    }

    public void ActionSave()
    {
      // ファイル保存
      _saved = _model.MotorSelectSaveFile();
    }

    public void ActionQuit()
    {
      // Closes at once after a successful save; otherwise it asks the user to confirm closing
      // without saving and closes only on Yes.
      if ( _saved == false )
      {
        MessageBoxResult result = MessageBox.Show("保存せず終了してもよろしいですか？", "終了確認", MessageBoxButton.YesNo);
        if (result == MessageBoxResult.Yes)
        {
          MotorSelectPageManage.mainWin.Close();
        }
      }
      else
      {
        MotorSelectPageManage.mainWin.Close();
      }
    }
  }
}
