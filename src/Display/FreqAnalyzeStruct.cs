/*
 * Plain data holders for frequency analysis: a status with its communication result, one
 * frequency, gain and phase point, and an id-and-type measurement item.
 */
using MotorSupport.Comm;
using System;

namespace MotorSupport.Display
{
    public class FreqAnalyzeStatus
    {
        public FreqAnalyzeStatusType status;
        public CommManage_Result result;
    }
    public class FreqPlotDatas
    {
        public double Freq;
        public double Gain;
        public double Phase;
    }

    public class FreqMeasureItem
    {
        public int Id { get; set; }
        public string Type { get; set; }
    }
}
