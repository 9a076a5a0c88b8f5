/*
 * View model for the ball-screw condition page. Its constructor registers the instance in
 * MotorSelectPageManage and copies each ball-screw value from the model's data object into its
 * backing fields. Each property setter then writes the new value into that same data object before
 * updating its field. Prev and Next hand the data object back to the model with
 * SetMotorSelectData_BallScrew and then navigate.
 */
using MotorSupport.ViewModel;
using System.Windows;
using System.Windows.Input;

namespace MotorSupport.MotorSelect
{
  class MotorSelectPageBallScrewConditionVM : ViewModelBase
  {
    public ICommand Prev { get; private set; }
    public ICommand Next { get; private set; }

    /// <summary>
    /// Data object taken from the model; setters write into it directly, so edits are held here
    /// before Prev or Next stores it back.
    /// </summary>
    private MotorSelectDataBallScrew data;

    private MotorSelectModel _model = MotorSelectModel.GetInstance();

    private double _loadMass;
    public double LoadMass
    {
      get { return _loadMass; }
      set
      {
        // Writes through to the data object first; the backing field only mirrors the value for
        // binding.
        this.data.ballScrew.loadMass = value;
        SetProperty(ref this._loadMass, value);
      }
    }

    private double _tableMass;
    public double TableMass
    {
      get { return _tableMass; }
      set
      {
        this.data.ballScrew.tableMass = value;
        SetProperty(ref this._tableMass, value);
      }
    }

    private double _friction;
    public double Friction
    {
      get { return _friction; }
      set
      {
        this.data.ballScrew.friction = value;
        SetProperty(ref this._friction, value);
      }
    }

    private double _gearRatio;
    public double GearRatio
    {
      get { return _gearRatio; }
      set
      {
        this.data.ballScrew.gearRatio = value;
        SetProperty(ref this._gearRatio, value);
      }
    }

    private double _reducerInertia;
    public double ReducerInertia
    {
      get { return _reducerInertia; }
      set
      {
        this.data.ballScrew.reducerInertia = value;
        SetProperty(ref this._reducerInertia, value);
      }
    }

    private double _roterInertia;
    public double RoterInertia
    {
      get { return _roterInertia; }
      set
      {
        this.data.ballScrew.roterInertia = value;
        SetProperty(ref this._roterInertia, value);
      }
    }

    private double _ballScrewPitch;
    public double BallScrewPitch
    {
      get { return _ballScrewPitch; }
      set
      {
        this.data.ballScrew.ballScrewPitch = value;
        SetProperty(ref this._ballScrewPitch, value);
      }
    }

    private double _ballScrewEfficiency;
    public double BallScrewEfficiency
    {
      get { return _ballScrewEfficiency; }
      set
      {
        this.data.ballScrew.ballScrewEfficiency = value;
        SetProperty(ref this._ballScrewEfficiency, value);
      }
    }

    private double _ballScrewInertia;
    public double BallScrewInertia
    {
      get { return _ballScrewInertia; }
      set
      {
        // Unlike the other values, this one sits a level deeper, inside the ballScrewInertia
        // sub-object of ballScrew.
        this.data.ballScrew.ballScrewInertia.ballScrewInertia = value;
        SetProperty(ref this._ballScrewInertia, value);
      }
    }

    public MotorSelectPageBallScrewConditionVM()
    {
      // Registered first so that code elsewhere that holds MotorSelectPageManage can reach this
      // instance.
      MotorSelectPageManage.MotorSelectPageBallScrewConditionVM = this;
      this.data = _model.GetMotorSelectDataBallScrew();

      // Fields are set directly rather than through the properties, so loading does not write
      // values back into data.
      _loadMass = this.data.ballScrew.loadMass;
      _tableMass = this.data.ballScrew.tableMass;
      _friction = this.data.ballScrew.friction;
      _gearRatio = this.data.ballScrew.gearRatio;
      _reducerInertia = this.data.ballScrew.reducerInertia;
      _roterInertia = this.data.ballScrew.roterInertia;
      _ballScrewPitch = this.data.ballScrew.ballScrewPitch;
      _ballScrewEfficiency = this.data.ballScrew.ballScrewEfficiency;
      _ballScrewInertia = this.data.ballScrew.ballScrewInertia.ballScrewInertia;

      Prev = CreateCommand(
        v =>
        {
          ActionPrev();
        });

      Next = CreateCommand(
          v =>
          {
            ActionNext();
          });
    }

    /// <summary>
    /// Updates only the displayed value and notifies under the name BallScrewInertia; unlike the
    /// property setter it leaves data.ballScrew.ballScrewInertia untouched.
    /// </summary>
    public void setBallScrewInertia(double value)
    {
      SetProperty(ref this._ballScrewInertia, value, "BallScrewInertia");
    }


    public void ActionPrev()
    {
      // Stores the edited data in the model before leaving, so the values are kept whichever way
      // the user navigates.
      _model.SetMotorSelectData_BallScrew(this.data);
      MotorSelectPageManage.mainWin.NavigationService.Navigate(MotorSelectPageManage.PageList[(int)MotorSelectPageNum.Mechanism]);
    }

    public void ActionNext()
    {
      _model.SetMotorSelectData_BallScrew(this.data);
      // The target page is found by using the MotorSelectPageNum value as an index into PageList.
      MotorSelectPageManage.mainWin.NavigationService.Navigate(MotorSelectPageManage.PageList[(int)MotorSelectPageNum.OperationCondition]);
    }
  }
}
