/*
 * Tests the CommModbus singleton directly, against slave 17 of the simulated drive. The first test
 * sets coils, status bits, registers, floats and special data on the drive, then checks that each
 * read returns them as doubles and that each write lands in the drive's tables. The second test
 * makes the drive stay silent, corrupt a CRC or answer with an exception, and closes the port,
 * checking the result code of each case. It reopens the port through the fixture so that later
 * tests in the collection find it open.
 */
using System;
using MotorSupport.Comm;
using Xunit;

namespace MotorSupport.Tests
{
	/// <summary>
	/// CommModbus (the instance CommManage uses): one exchange of each function code with the
	/// stand-in drive, and the results of failed exchanges.
	/// </summary>
	[Collection("drive")]
	public class CommModbusTests
	{
		private const int Slave = 17;
		private readonly DriveFixture _fx;
		/// <summary>
		/// This instance is shared with the rest of the program, so Close in the second test
		/// affects every later test until the reopen.
		/// </summary>
		private readonly CommModbus _modbus = CommModbus.GetInstance();
		public CommModbusTests(DriveFixture fx) { _fx = fx; }

		[Fact]
		public void EachFunctionCodeExchangesWithTheDrive()
		{
			var drive = _fx.Drive;
			// 01 コイル 0-15、02 状態 1000-1031（異常コード 1004-1007 と上位ワードを含む）
			for (int i = 0; i < 16; i++)
			{
				drive.SetCoil(Slave, i, i == 2 || i == 9);
			}
			for (int i = 0; i < 32; i++)
			{
				drive.SetStatus(Slave, 1000 + i, i == 0 || i == 2 || i == 24);
			}
			drive.SetErrorCode(Slave, 0xA);
			// Coils 2 and 9 are packed into one word: 1<<2 | 1<<9 = 0x204 = 516.
			Assert.Equal(new double[] { 1 << 2 | 1 << 9 }, _modbus.CommFunc01_Async(Slave).Result.ReadData);
			// Status bits 0, 2 and 24 with error code 0xA in addresses 1004-1007 (bits 4 to 7)
			// give 1 | 4 | 0xA0 | 1<<24 in one value.
			Assert.Equal(new double[] { 1 | 1 << 2 | 0xA0 | 1 << 24 }, _modbus.CommFunc02_Async(Slave).Result.ReadData);

			// 03 / 04 保持・入力レジスタ（16bit と float）
			drive.SetRegister(Slave, 2101, 0x1234);
			drive.SetRegister(Slave, 2102, 0xBEEF);
			drive.SetFloat(Slave, 2212, 1.25f);
			drive.SetFloat(Slave, 2214, -3.5f);
			// 16-bit reads come back unsigned, so 0xBEEF is 48879 and not negative.
			Assert.Equal(new double[] { 0x1234, 0xBEEF }, _modbus.CommFunc03i_Async(Slave, 2101, 2).Result.ReadData);
			// The count is in floats, not registers: two floats start at 2212 and 2214, two
			// registers apart.
			Assert.Equal(new double[] { 1.25, -3.5 }, _modbus.CommFunc03f_Async(Slave, 2212, 2).Result.ReadData);
			Assert.Equal(new double[] { 0xBEEF }, _modbus.CommFunc04i_Async(Slave, 2102, 1).Result.ReadData);
			Assert.Equal(new double[] { -3.5 }, _modbus.CommFunc04f_Async(Slave, 2214, 1).Result.ReadData);

			// 05 コイル書込み、06 / 16 レジスタ書込み
			Assert.Equal(CommModbus_Result.Success, _modbus.CommFunc05_Async(Slave, 6, 1).Result);
			Assert.True(drive.GetCoil(Slave, 6));
			Assert.Equal(CommModbus_Result.Success, _modbus.CommFunc06_Async(Slave, 2101, 0xCAFE).Result);
			Assert.Equal(0xCAFE, drive.GetRegister(Slave, 2101));
			// -1 goes out as 0xFFFF and reads back from the drive as 65535.
			Assert.Equal(CommModbus_Result.Success, _modbus.CommFunc06_Async(Slave, 2101, -1).Result);	// 負の値は 16bit の 2 の補数で
			Assert.Equal(0xFFFF, drive.GetRegister(Slave, 2101));
			Assert.Equal(CommModbus_Result.Success, _modbus.CommFunc16i_Async(Slave, 2103, 2, new[] { 1, 65535 }).Result);
			Assert.Equal(new[] { 1, 65535 }, new[] { drive.GetRegister(Slave, 2103), drive.GetRegister(Slave, 2104) });
			// Both 0.5 and 1e6 are exact in float, so the comparison after the double-to-float
			// conversion can be exact.
			Assert.Equal(CommModbus_Result.Success, _modbus.CommFunc16f_Async(Slave, 2212, 2, new[] { 0.5, 1e6 }).Result);
			Assert.Equal(new[] { 0.5f, 1e6f }, new[] { drive.GetFloat(Slave, 2212), drive.GetFloat(Slave, 2214) });

			// 0x4C / 0x4D 特殊データ（id 付き）
			drive.SetSpecial(Slave, 3, 5, 0x0102);
			drive.SetSpecialFloat(Slave, 10, 8, 2.5f);
			// The last argument is the special-data id; 76 and 77 are 0x4C and 0x4D in decimal.
			Assert.Equal(new double[] { 0x0102 }, _modbus.CommFunc76i_Async(Slave, 5, 1, 3).Result.ReadData);
			Assert.Equal(new double[] { 2.5 }, _modbus.CommFunc76f_Async(Slave, 8, 1, 10).Result.ReadData);
			Assert.Equal(CommModbus_Result.Success, _modbus.CommFunc77i_Async(Slave, 6, 2, new[] { 7, 40000 }, 3).Result);
			Assert.Equal(new[] { 7, 40000 }, new[] { drive.GetSpecial(Slave, 3, 6), drive.GetSpecial(Slave, 3, 7) });
			Assert.Equal(CommModbus_Result.Success, _modbus.CommFunc77f_Async(Slave, 10, 1, new[] { -0.25 }, 10).Result);
			Assert.Equal(-0.25f, drive.GetSpecialFloat(Slave, 10, 10));

			// 0x4E CP 指令値、0x4F（ブロードキャスト）でその位置へ：トレース 1 に位置 [rad] を出して読む
			drive.SetRegister(Slave, 2060, 1);
			Assert.Equal(CommModbus_Result.Success, _modbus.CommFunc78_Async(Slave, 90).Result);
			// The broadcast 0x4F gets no reply, and it returns its result directly instead of as a
			// task.
			Assert.Equal(CommModbus_Result.Success, _modbus.CommFunc79_Async());
			// The command 90 sent with 0x4E reads back as π/2 ≈ 1.5708 rad, compared to 5 decimal
			// places.
			Assert.Equal(Math.PI / 2, _modbus.CommFunc04f_Async(Slave, 3200, 1).Result.ReadData[0], 5);
			drive.SetRegister(Slave, 2060, 0);
		}

		[Fact]
		public void FailedExchangesGiveTheirResult()
		{
			var drive = _fx.Drive;
			// 応答しないスレーブ：タイムアウト、データなし
			drive.SilentSlave = Slave;
			try
			{
				var silent = _modbus.CommFunc03i_Async(Slave, 2101, 1).Result;
				Assert.Equal(CommModbus_Result.ErrorTimeout, silent.Result);
				// A timeout leaves ReadData null, not an empty array.
				Assert.Null(silent.ReadData);
			}
			finally
			{
				drive.SilentSlave = 0;
			}

			// CRC の壊れた応答
			drive.CorruptNextCrc = true;
			Assert.Equal(CommModbus_Result.ErrorCrc, _modbus.CommFunc03i_Async(Slave, 2101, 1).Result.Result);

			// 例外応答：期待長より短い（タイムアウト側で判定）、期待長と同じ 5 バイト（受信側で判定）
			Assert.Equal(CommModbus_Result.ErrorException, _modbus.CommFunc05_Async(Slave, 16, 1).Result);
			Assert.Equal(CommModbus_Result.ErrorException, _modbus.CommFunc03i_Async(Slave, 2101, 0).Result.Result);

			// ブロードキャストは応答なしで成功、各スレーブに書かれる
			Assert.Equal(CommModbus_Result.Success, _modbus.CommFunc06_Async(0, 2105, 321).Result);
			Assert.Equal(321, drive.GetRegister(Slave, 2105));

			// ポートが閉じていれば送らない
			_modbus.Close();
			try
			{
				Assert.Equal(CommModbus_Result.ErrorClosed, _modbus.CommFunc03i_Async(Slave, 2101, 1).Result.Result);
				// Both the task-returning read and the direct broadcast call report ErrorClosed
				// without sending.
				Assert.Equal(CommModbus_Result.ErrorClosed, _modbus.CommFunc79_Async());
			}
			finally
			{
				// _fx.Open goes through ToolConfigVM, so the port returns to the state the other
				// tests expect.
				_fx.Open();
			}
			Assert.True(_modbus.IsOpen());
		}
	}
}
