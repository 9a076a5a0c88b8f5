using MotorSupport.Param;
using CsvHelper.Configuration.Attributes;

namespace MotorSupport.Display
{
    /// <summary>
    /// One point of the response curve: gain and phase at one frequency.
    /// </summary>
    public class FFTResultData
    {
        /// <summary>
        /// 周波数
        /// </summary>
        public double Freq;

        /// <summary>
        /// ゲイン
        /// </summary>
        public double Gain;

        /// <summary>
        /// 位相
        /// </summary>
        public double Phase;
    }
}
