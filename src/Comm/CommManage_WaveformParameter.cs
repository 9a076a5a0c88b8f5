namespace MotorSupport.Comm
{
    /// <summary>
    /// Pairs an axis with the target value used by a waveform operation.
    /// </summary>
    public class CommManage_WaveformParameter
    {
        public int Axis { get; set; }
        public int Target { get; set; }
    }
}
