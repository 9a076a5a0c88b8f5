using MotorSupport.Common;
using MotorSupport.Comm;
using MotorSupport.Param;
using MotorSupport.ViewModel;

namespace MotorSupport.TestRun
{
    /// <summary>
    /// 移動量の指定方法
    /// </summary>
    public enum PtpBlockMoveSpecify
    {
        /// <summary>
        /// 絶対値位置
        /// </summary>
        Absolute,

        /// <summary>
        /// 相対移動量
        /// </summary>
        Relative
    };

    /// <summary>
    /// 動作順次
    /// </summary>
    public enum PtpBlockSequenceCycle
    {
        /// <summary>
        /// 1 サイクル動作
        /// </summary>
        OneTime = 0,

        /// <summary>
        ///連続サイクル動作
        /// </summary>
        Continue = 1,
    };
}
