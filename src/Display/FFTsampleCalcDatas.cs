using System.Collections.Generic;

namespace MotorSupport.Display
{
    /// <summary>
    /// Sampled signals collected as growable lists so runs can be appended before analysis.
    /// </summary>
    public class FFTsampleCalcDatas
    {
        /// <summary>
        /// サンプリング結果１
        /// </summary>
        public List<double> Signal1;

        /// <summary>
        /// サンプリング結果２
        /// </summary>
        public List<double> Signal2;
    }
}
