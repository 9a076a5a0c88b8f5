using System.Numerics;

namespace MotorSupport.Display
{
    /// <summary>
    /// Complex spectra of the two signals after the transform.
    /// </summary>
    public class FFTDatas
    {
        /// <summary>
        /// サンプリング結果１
        /// </summary>
        public Complex[] Signal1;

        /// <summary>
        /// サンプリング結果２
        /// </summary>
        public Complex[] Signal2;
    }
}
