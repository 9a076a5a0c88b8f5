/*
 * Holds one accumulated sample: an array of y values and a timestamp.
 */
namespace MotorSupport.Waveform
{
    // 加算用データクラス
    public class Waveform_AccumulationData
    {
        public double[] y
        {
            get; set;
        }
        public long timeStamp
        {
            get; set;
        }
    }
}
