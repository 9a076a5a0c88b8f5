/*
 * Pairs an axis with a waveform target, and MonTarget gives the target numbers as int constants.
 */
namespace MotorSupport.Comm
{
    public class CommManage_WaveformParameter
    {
        public int Axis { get; set; }
        public int Target { get; set; }

        /// <summary>
        /// 波形の項目（CommManage.WaveformInit の登録順の番号）
        /// </summary>
        public static class MonTarget
        {
            /// <summary>
            /// The numbers skip 4, so a lookup indexed by them from 1 has an unused slot.
            /// </summary>
            public const int MotorSpeedFeedback = 1;
            public const int TorqueCommandRatio = 2;
            public const int VibrationComponentTotal = 3;
            public const int MotorPositionFeedback = 5;
        }
    }
}
