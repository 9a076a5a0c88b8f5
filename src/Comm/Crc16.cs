namespace MotorSupport.Comm
{
	/// <summary>
	/// CRC-16/MODBUS の計算
	/// </summary>
	public static class Crc16
	{
		/** @brief data の offset から length バイトの CRC を返す（[0] 下位, [1] 上位の送信順） */
		public static byte[] CalcCrc(in byte[] data, int offset, int length)
		{
			ushort crc = 0xFFFF;
			for (int i = offset; i < offset + length; i++)
			{
				crc ^= data[i];
				for (int bit = 0; bit < 8; bit++)
				{
					crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
				}
			}
			return new byte[] { (byte)crc, (byte)(crc >> 8) };
		}

		/** @brief data 全体の CRC を返す */
		public static byte[] CalcCrc(in byte[] data) => CalcCrc(data, 0, data.Length);
	}
}
