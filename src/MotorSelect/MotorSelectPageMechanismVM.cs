/*
 * View model for the mechanism page. Prev returns to the top page. The two mechanism commands each
 * record the chosen MechanismType in the shared model and then open the matching condition page.
 */
using MotorSupport.ViewModel;
using System.Windows;
using System.Windows.Input;

namespace MotorSupport.MotorSelect
{
  class MotorSelectPageMechanismVM : ViewModelBase
  {
    public ICommand Prev { get; private set; }
    public ICommand RotaryReducer { get; private set; }
    public ICommand SelectBallScrew { get; set; }

    private MotorSelectModel _model = MotorSelectModel.GetInstance();

    public MotorSelectPageMechanismVM()
    {
      Prev = CreateCommand(
        v =>
        {
          ActionPrev();
        });

      RotaryReducer = CreateCommand(
          v =>
          {
            ActionRotaryReducer();
          });

      SelectBallScrew = CreateCommand(
          v =>
          {
            ActionSelectBallScrew();
          });
    }

    public void ActionPrev()
    {
      // Going back does not change the model.
      MotorSelectPageManage.mainWin.NavigationService.Navigate(MotorSelectPageManage.PageList[(int)MotorSelectPageNum.Top]);
    }

    public void ActionRotaryReducer()
    {
      // The type is stored before navigating because later pages read it, as the motor choice page
      // does with GetMechanismType to pick which data set to use.
      _model.SetMechanismType(MechanismType.RotaryReducer);
      MotorSelectPageManage.mainWin.NavigationService.Navigate(MotorSelectPageManage.PageList[(int)MotorSelectPageNum.RotaryReducerCondition]);
    }

    public void ActionSelectBallScrew()
    {
      _model.SetMechanismType(MechanismType.BallScrew);
      MotorSelectPageManage.mainWin.NavigationService.Navigate(MotorSelectPageManage.PageList[(int)MotorSelectPageNum.BallScrewCondition]);
    }
  }
}
