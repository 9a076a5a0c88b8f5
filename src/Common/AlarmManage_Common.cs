/*
 * Conditions AlarmManage checks before an action; ServoAdjustmentVM passes Ready, Position and
 * ServoOn before a test run, and Servo, Non, Non before toggling the servo.
 */
namespace MotorSupport.Common
{
    /// <summary>
    /// 基本条件
    /// </summary>
    public enum AlarmManage_CheckBasic
    {
        Non,
        Servo,
        Ready,
        Alarm,
        AutoAdjustment
    }

    /// <summary>
    /// モード条件
    /// </summary>
    public enum AlarmManage_CheckMode
    {
        Non,
        Position,
        Speed,
    }

    /// <summary>
    /// サーボ条件
    /// </summary>
    public enum AlarmManage_CheckServo
    {
        Non,
        ServoOn,
        ServoOff,
    }
}
