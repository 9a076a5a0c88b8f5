/*
 * Declares the enums the setup wizard uses for its choices: the auto-adjustment kinds, the ids of
 * special data written with initial values, and a page number.
 */
namespace MotorSupport.MotorConfig
{
    /// <summary>
    /// 初期設定ウィザードの定義
    /// </summary>
    public static class MotorConfig_Data
    {
        /// <summary>
        /// オートアジャストメントの種類（書き込みページの選択肢の順）
        /// </summary>
        public enum MotorConfigWriting_AdjustType
        {
            /// <summary>
            /// These members take 0 to 3 in declaration order, so reordering them changes which
            /// choice each index means.
            /// </summary>
            Execute,
            Finish,
            EasyCorrection,
            DetailCorrection,
        }

        /// <summary>
        /// 初期値を書き込む特殊データのID
        /// </summary>
        public enum MotorConfigWriting_Adjustment
        {
            /// <summary>
            /// The ids are set by hand and start at 1, not 0.
            /// </summary>
            DriverOnly = 1,
            DetachResolver = 2,
            EasyParam = 3,
            DisableFailSafe = 4,
        }
    }

    /// <summary>
    /// ページ番号（MotorConfigPageManage.PageList の順）
    /// </summary>
    public enum MotorConfig_Pages
    {
        /// <summary>
        /// This value must stay equal to the page's index in the page list.
        /// </summary>
        Transmission = 3,
    }
}
