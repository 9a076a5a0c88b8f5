/*
 * Carries one axis, address and double data value, with no range checks.
 */
namespace MotorSupport.Comm
{
    public class CommManage_RwParameter
    {
        public int Axis { get; set; }
        public int Address { get; set; }
        public double Data { get; set; }
    }
}
