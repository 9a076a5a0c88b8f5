namespace MotorSupport.Help
{
    /// <summary>
    /// PDFファイルインデックス
    /// </summary>
    public enum PdfIndex
    {
        /// <summary>
        /// Values start at zero and are used as indexes of the PDF files, so the member order has
        /// to match the file order.
        /// </summary>
        InertiaEstimation = 0,  // 応答性調整
        ServoAdjustment,        // サーボ調整機能
        PtpTestOperation,       // 位置決め試運転
        PtpBlockOperation,      // 位置決めブロック動作機能
        WaveformViwer,          // 波形分析機能
    };
}
