namespace MotorSupport.Display
{
    /// <summary>
    /// 窓関数
    /// </summary>
    public enum FFTParamWindow
    {
        /// <summary>
        /// Window function applied before the FFT. Hann is the default value, zero.
        /// </summary>
        Hann,                   // ハニング
        Hamming,                // ハミング
        Rect,                   // 矩形
    };

    /// <summary>
    /// 波形定常部の取得タイプ
    /// </summary>
    public enum FFTWaveJoinType
    {
        /// <summary>
        /// How steady-state waveform segments are joined. None leaves the data unjoined.
        /// </summary>
        None,                   // データを繋ぎ合わせないときはNone
        SplineOffset,           // スプライン
        FirstMinSquer,          // 最小二乗法
    };
}
