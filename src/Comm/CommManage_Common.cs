/*
 * Shared enums for the communication layer: command mode, result of a communication call, and
 * control mode.
 */
namespace MotorSupport.Comm
{
    /// <summary>
    /// 指令モード
    /// </summary>
    public enum CommManage_ModeCommand
    {
        Modbus,
        PulseTrain,
        IoTable,
    };

    /// <summary>
    /// 通信結果
    /// </summary>
    public enum CommManage_Result
    {
        Success,
        Cancel,
        ErrorCommunication,
        ErrorClosed,
        ErrorAlreadyRunning
    }

    /// <summary>
    /// 制御モード
    /// </summary>
    public enum CommManage_ModeControl
    {
        /// <summary>
        /// Control modes carry explicit values, 0x2 and 0x3, instead of counting from 0.
        /// </summary>
        Speed = 0x2,
        Position = 0x3,
    };
}
