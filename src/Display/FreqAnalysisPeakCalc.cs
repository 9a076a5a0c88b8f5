/*
 * Plain data holders: a frequency and gain point, a set of three such points, and a status value
 * paired with a message string.
 */
namespace MotorSupport.Display
{
    public class FreqAnalysisPeakCalcPoint
    {
        public double freq;
        public double gain;
    }

    public class FreqAnalysisPeakCalc
    {
        public FreqAnalysisPeakCalcPoint p1;
        public FreqAnalysisPeakCalcPoint p2;
        public FreqAnalysisPeakCalcPoint p3;
    }

    public class FreqAnalysisPeakCalcStatus
    {
        public FreqAnalysisPeakCalcStatusType status;
        public string msg;
    }

}
