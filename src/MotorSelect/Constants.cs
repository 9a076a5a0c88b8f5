/*
 * Plot limits for the motor-selection graphs; as const fields, their values are compiled into each
 * caller.
 */
using OxyPlot;

namespace MotorSupport.MotorSelect
{
    /// <summary>
    /// 定数定義
    /// </summary>
    static class Constants
    {
        public const int MaxOfXpoint = 1000;    // 横軸１秒間のプロット数
        public const int MaxOfWaveNum = 4;      // 同一グラフ内に配置できるプロット曲線数
    }
}
