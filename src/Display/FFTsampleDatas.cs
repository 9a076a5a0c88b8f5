using MotorSupport.Comm;

namespace MotorSupport.Display
{
    /// <summary>
    /// Raw result of one sampling run: the two signal arrays are only meaningful when finish is
    /// true, and result carries the command status.
    /// </summary>
    public class FFTsampleDatas
    {
        /// <summary>
        /// サンプリングが正常に終了したか
        /// </summary>
        public bool finish;

        /// <summary>
        /// 現在のコマンド情報
        /// </summary>
        public CommManage_Result result;

        /// <summary>
        /// サンプリング結果１
        /// </summary>
        public double[] Signal1;

        /// <summary>
        /// サンプリング結果２
        /// </summary>
        public double[] Signal2;
    }
}
