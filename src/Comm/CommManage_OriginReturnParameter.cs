namespace MotorSupport.Comm
{
    /// <summary>
    /// Inputs for an origin return; the method is a double like the other fields, so it is
    /// converted before use.
    /// </summary>
    public class CommManage_OriginReturnParameter
    {
        public double OriginReturnMethod { get; set; }
        public double Speed { get; set; }
        public double OverDistance { get; set; }
        public double CurrentLimitRatio { get; set; }
        public double DetectedTime { get; set; }
        public double DetectedRange { get; set; }
    }
}
