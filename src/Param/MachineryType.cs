/*
 * The two machine types that GetProfiles builds speed profiles for.
 */
namespace MotorSupport.Param
{
    /// <summary>
    /// 機械種別
    /// </summary>
    public enum MachineryType
    {
        RotaryReducer,
        BallScrew
    };
}
