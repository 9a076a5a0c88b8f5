/*
 * Holds origin-return settings as doubles, and lists the driver-side numbers for each
 * origin-return method.
 */
namespace MotorSupport.Comm
{
    public class CommManage_OriginReturnParameter
    {
        /// <summary>
        /// The method is stored as a double, while OrgMethod is an int-based enum, so comparing the
        /// two needs a conversion.
        /// </summary>
        public double OriginReturnMethod { get; set; }
        public double Speed { get; set; }
        public double OverDistance { get; set; }
        public double CurrentLimitRatio { get; set; }
        public double DetectedTime { get; set; }
        public double DetectedRange { get; set; }
    }

    /// <summary>
    /// ドライバ内部の原点復帰パラメータの値
    /// </summary>
    public static class OrgInsideParameter
    {
        /// <summary>
        /// 原点復帰方式（2016 の値）
        /// </summary>
        public enum OrgMethod
        {
            /// <summary>
            /// Each member's value is set explicitly, so reordering the members keeps the same
            /// numbers 0 to 3.
            /// </summary>
            LimitSensor1 = 0,
            StopperPush = 1,
            LimitSensor2 = 2,
            LimitSensor3 = 3,
        }
    }
}
