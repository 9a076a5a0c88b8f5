/*
 * Read/write codes for parameters. Each base member is a distinct power of two, and BitRoError is
 * 0x100 plus BitRo, which is 0x180.
 */
namespace MotorSupport.Param
{
    /// <summary>
    /// パラメータ読み書きのタイプ
    /// </summary>
    public enum PType
    {
        UShortRw        = 0x1,                      // 符号なし短整数型/読出し書込み
        UShortRo        = 0x2,                      // 符号なし短整数型/読出し専用
        ShortRw         = 0x4,                      // 符号あり短整数型/読出し書込み
        ShortRo         = 0x8,                      // 符号あり短整数型/読出し専用
        FloatRw         = 0x10,                     // IEEE浮動小数点書式型/読出し書込み
        FloatRo         = 0x20,                     // IEEE浮動小数点書式型/読出し専用
        BitRw           = 0x40,                     // ビット操作型/読出し書込み
        BitRo           = 0x80,                     // ビット操作型/読出し専用
        /// <summary>
        /// Because BitRoError includes the BitRo bit, a test of value &amp; BitRo is also true for
        /// BitRoError.
        /// </summary>
        BitRoError      = 0x100 + BitRo,            // エラー等ビット操作型/付加情報付き読出し専用　異常コード発生有無確認用
    };
}
