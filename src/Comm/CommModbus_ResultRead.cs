/*
 * Pairs a result code with read values, which CommModbus read methods leave null on any failed
 * read.
 */
namespace MotorSupport.Comm
{
    public class CommModbus_ResultRead
    {
        public CommModbus_Result Result { get; set; }
        public double[] ReadData { get; set; }
    }
}
