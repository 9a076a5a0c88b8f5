using MotorSupport.Param;
using CsvHelper.Configuration.Attributes;

namespace MotorSupport.Display
{
    /// <summary>
    /// One band of the sweep, covering StartFreq to EndFreq with its own sampling period count and
    /// phase offset.
    /// </summary>
    public class FFTParamDivideSet
    {
        /// <summary>
        /// 開始周波数
        /// </summary>
        public double StartFreq;

        /// <summary>
        /// 終了周波数
        /// </summary>
        public double EndFreq;

        /// <summary>
        /// N周期サンプリング
        /// </summary>
        public double SamplingPeriody;

        /// <summary>
        /// 位相オフセット
        /// </summary>
        public double PhaseOffset;
    }
}
