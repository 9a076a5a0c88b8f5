using System;

namespace MotorSupport.Param
{
    /// <summary>
    /// 機構パラメータ
    /// </summary>
    /// <remarks>
    /// UI表示に使用する
    /// </remarks>
    public class MachineryParam
    {
        /// <summary>
        /// 機構種類
        /// </summary>
        public MachineryType Type { get; private set; }

        /// <summary>
        /// 機構の簡単な説明
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// 距離単位
        /// </summary>
        public string DistanceUnit { get; private set; }

        /// <summary>
        /// 距離単位(×1/1000)
        /// </summary>
        public string DistanceUnit_Div1000 { get; private set; }

        /// <summary>
        /// 速度単位
        /// </summary>
        public string SpeedUnit { get; private set; }

        /// <summary>
        /// 速度単位(×1/1000)
        /// </summary>
        public string SpeedUnit_Div1000 { get; private set; }

        /// <summary>
        /// 加速度単位
        /// </summary>
        public string AccelerationUnit { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="type">機構種類</param>
        /// <param name="description">機構の簡単な説明</param>
        /// <param name="distanceUnit">距離単位</param>
        /// <param name="distanceUnit_Div1000">距離単位(×1/1000)</param>
        /// <param name="speedUnit">速度単位</param>
        /// <param name="speedUnit_Div1000">速度単位(×1/1000)</param>
        /// <param name="accelerationUnit">加速度単位</param>
        public MachineryParam(MachineryType type,
                              string description,
                              string distanceUnit,
                              string distanceUnit_Div1000,
                              string speedUnit,
                              string speedUnit_Div1000,
                              string accelerationUnit)
        {
            // All members are set only here, so an instance stays fixed after construction.
            this.Type = type;
            this.Description = description;
            this.DistanceUnit = distanceUnit;
            this.DistanceUnit_Div1000 = distanceUnit_Div1000;
            this.SpeedUnit = speedUnit;
            this.SpeedUnit_Div1000 = speedUnit_Div1000;
            this.AccelerationUnit = accelerationUnit;
        }
    }
}
