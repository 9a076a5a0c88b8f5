namespace MotorSupport.Comm
{
    /// <summary>
    /// 実行結果種別
    /// </summary>
    public enum CommModbus_Result
    {
        /// <summary>
        /// Result types of a Modbus exchange. Success is the first member, which gives it the value
        /// zero.
        /// </summary>
        Success,            // 正常
        ErrorTimeout,       // タイムアウトエラー
        ErrorCrc,           // CRCエラー
        ErrorException,     // 例外エラー
        ErrorClosed,        // クローズドエラー
        ErrorIllegal,       // mk2シリアル通信のエラーフレームの時
    }
}
