/*
 * Kinds of window the application manages. Members take implicit values counting from 0 in
 * declared order, so inserting one shifts every value after it.
 */
namespace MotorSupport.Common
{
    /// <summary>
    /// ウィンドウ種別
    /// </summary>
    public enum WindowManageType
    {
        MotorSelect,
        MotorConfig,
        InertiaEstimation,
        ServoAdjustmen,
        SensorConfig,
        ModeConfig,
        OriginReturnTest,
        PtpTestOperation,
        PtpBlockOperation,
        SpeedTest,
        IoTableConfig,
        ProductBackup,
        ParameterList,
        Waveform,
        FreqAnalyze,
        SpecialDataRw,
        CsigAdjust,
        CsigConfig,
        AngleErrorTest,
        MntoutWatch
    };
}
