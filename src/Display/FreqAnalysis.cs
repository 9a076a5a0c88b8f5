namespace MotorSupport.Display
{
    /// <summary>
    /// ピーク計算ステータス種別
    /// </summary>
    public enum FreqAnalysisPeakCalcStatusType
    {
        /// <summary>
        /// Outcome of the peak calculation.
        /// </summary>
        Normal,     // 正常結果
        Error,      // 判断_エラー
    };

    /// <summary>
    /// 周波数特性分析ステータス種別
    /// </summary>
    public enum FreqAnalyzeStatusType
    {
        /// <summary>
        /// States of the frequency analysis, from Init through to an ending state.
        /// </summary>
        Init,       // 初期状態
        Start,      // 分析開始
        Finish,     // 分析終了
        Error,      // 分析エラー
        Cancel,     // 分析キャンセル
    };
}
