/*
 * Shared navigation state for the motor-selection pages: a static main window, static slots for
 * dialogs and view models, and the list of page URIs. MotorSelectPageNum values are used as
 * indexes into PageList, so the enum order and the list order must match.
 */
using System;
using System.Collections.Generic;

namespace MotorSupport.MotorSelect
{
  /// <summary>
  /// ページ番号（PageList の順）
  /// </summary>
  enum MotorSelectPageNum
  {
    /// <summary>
    /// Top is 0 and MotorChoice is 5, which lines up with the six PageList entries.
    /// </summary>
    Top,
    Mechanism,
    RotaryReducerCondition,
    BallScrewCondition,
    OperationCondition,
    MotorChoice,
  }

  static class MotorSelectPageManage
  {
    public static MotorSelectMain mainWin;

    public static CalcRotaryReducerLoadInertia calcRotaryReducerLoadInertia;
    public static CalcRotaryReducerLoadTorque CalcRotaryReducerLoadTorque;
    public static CalcBallScrewInertia CalcBallScrewInertia;

    public static MotorSelectPageRotaryReducerConditionVM motorSelectPageRotaryReducerConditionVM;
    /// <summary>
    /// Filled in by the ball-screw view model's constructor.
    /// </summary>
    public static MotorSelectPageBallScrewConditionVM MotorSelectPageBallScrewConditionVM;


    public static List<Uri> PageList = new List<Uri>
    {
      new Uri("MotorSelect/MotorSelectPageTop.xaml", UriKind.Relative),
      new Uri("MotorSelect/MotorSelectPageMechanism.xaml", UriKind.Relative),
      new Uri("MotorSelect/MotorSelectPageRotaryReducerCondition.xaml", UriKind.Relative),
      new Uri("MotorSelect/MotorSelectPageBallScrewCondition.xaml", UriKind.Relative),
      new Uri("MotorSelect/MotorSelectPageOperationCondition.xaml", UriKind.Relative),
      new Uri("MotorSelect/MotorSelectPageMotorChoice.xaml", UriKind.Relative),
      };
  }
}
