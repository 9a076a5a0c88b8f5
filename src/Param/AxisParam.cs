/*
 * Holds one axis's saved settings; the motor name, board name and format type are fixed at
 * construction, while the slave address, display name and machinery type can be changed later.
 */
namespace MotorSupport.Param
{
	/// <summary>アプリファイルに保存する軸ごとのパラメータ</summary>
	public class AxisParam
	{
		public int SlaveAddress { get; set; }
		public string ShowName { get; set; }
		public string MotorName { get; private set; }
		public string BoardName { get; private set; }
		public int FormatType { get; private set; }
		public MachineryType MachineryType { get; set; }

		public AxisParam(int slaveAddress, string showName, string motorName, string boardName, int formatType, MachineryType machineryType)
		{
			SlaveAddress = slaveAddress;
			ShowName = showName;
			MotorName = motorName;
			BoardName = boardName;
			FormatType = formatType;
			MachineryType = machineryType;
		}
	}
}
