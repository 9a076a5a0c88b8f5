/*
 * Holds eight inertia-estimation settings as plain settable doubles with no validation, so zero,
 * negative or out-of-range values are stored as given.
 */
namespace MotorSupport.Comm
{
    public class CommManage_InertiaEstimationParameter
    {
        public double PositionControl { get; set; }
        public double GearRatio { get; set; }
        public double RotorInertiaRatio { get; set; }
        public double Distance { get; set; }
        public double MaxSpeed { get; set; }
        public double Acceleration { get; set; }
        public double PositionControlFrequency { get; set; }
        public double SpeedControlFrequency { get; set; }
    }
}
