namespace MotorSupport.MotorSelect
{
    /// <summary>
    /// 負荷形状列挙型
    /// </summary>
    public enum LoadShape
    {
        /// <summary>
        /// Shapes of the load used in motor selection.
        /// </summary>
        Column,     // 柱
        Cylinder,   // 円柱
        Cube,       // 立方体
    }

    /// <summary>
    /// 機械種別列挙型
    /// </summary>
    public enum MechanismType
    {
        /// <summary>
        /// Has the same members as Param.MachineryType but is a separate type.
        /// </summary>
        RotaryReducer,
        BallScrew,
    }
}
