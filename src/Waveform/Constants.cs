namespace MotorSupport.Waveform
{
    /// <summary>
    /// 定数定義
    /// </summary>
    static class Constants
    {
        /// <summary>
        /// Same values as the constants in MotorSelect, defined separately for the waveform graph.
        /// </summary>
        public const int MaxOfXpoint = 1000;    // 横軸１秒間のプロット数
        public const int MaxOfWaveNum = 4;      // 同一グラフ内に配置できるプロット曲線数
    }
}
