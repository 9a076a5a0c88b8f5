/*
 * Drives each developer window's view model through its commands and checks what the view model
 * shows and what reached the ServoDrive held by DriveFixture, read back through its GetCoil,
 * GetRegister, GetFloat and GetSpecial helpers. The "drive" collection gives all classes in it one
 * drive and one serial line, and xUnit runs tests of one collection one after another. A test that
 * needs its own registers picks a slave address no other test uses, because ServoDrive.At builds a
 * slave from the loaded defaults the first time its address is touched. File dialogs take the next
 * path from FileDialog.Next, message boxes are collected in MessageBox.Shown, and WhileClosed runs
 * a block with the port shut to reach the failure paths.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using MotorSupport.Comm;
using MotorSupport.Param;
using MotorSupport.ZalvaFen;
using Xunit;

namespace MotorSupport.Tests
{
	/// <summary>
	/// Developer windows (ZalvaFen menu): TrialEtc, PreParamList, CommModbusTest, CommManageTest,
	/// ParamUpdate, StyleTrial, through their view models against the stand-in drive.
	/// Each test uses its own slave address, so the drive's store starts from its defaults.
	/// </summary>
	[Collection("drive")]
	public class DeveloperTests
	{
		private readonly DriveFixture _fx;
		/// <summary>
		/// xUnit passes in the one DriveFixture shared by the "drive" collection.
		/// </summary>
		public DeveloperTests(DriveFixture fx) { _fx = fx; }

		/** @brief 新しいプロジェクトに軸 0 を一つ（スレーブ slave）置く */
		private static void NewProject(int slave)
		{
			// The project is a process-wide singleton, so it is reset before each test to drop
			// axes added by earlier tests.
			ParamManage.GetInstance().InitProject();
			// Axis 0 of the fresh project talks to this slave address, so frames from the view
			// models land in that slave's store.
			DriveFixture.AddAxis(slave);
		}

		private static string TempDir()
		{
			// A GUID in the name keeps repeated runs from colliding; nothing here deletes the
			// folder afterwards.
			string dir = Path.Combine(Path.GetTempPath(), "motorsupport-dev-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		// ---- TrialEtc ----

		[Fact]
		public void TrialEtcJsonFilesAreMadeAndReadBack()
		{
			// Slave 41 is used only by this test.
			NewProject(41);
			// The current directory is process-wide, so it is saved here and restored in finally;
			// otherwise later relative paths would resolve in the temp folder.
			string cwd = Directory.GetCurrentDirectory();
			string dir = TempDir();
			// JSON はカレントフォルダに書かれるので一時フォルダへ移る
			Directory.SetCurrentDirectory(dir);
			try
			{
				var vm = new TrialEtcVM();
				vm.Button_MakeJSON.Execute(null);
				Assert.Equal("[出力実験 3] Success", vm.Text1);
				// Each list file is checked only for one fragment of its content, not for its
				// whole text.
				Assert.Contains("test20", File.ReadAllText(Path.Combine(dir, "list1.json")));
				Assert.Contains("\"Key\":20", File.ReadAllText(Path.Combine(dir, "list2.json")));
				Assert.Contains("\"Name\":\"hoge\"", File.ReadAllText(Path.Combine(dir, "list3.json")));

				// Reading uses the same relative names, so it finds the three files just written
				// in the temp folder.
				vm.Button_GetJSON.Execute(null);
				Assert.Equal("[取得実験 3] Success", vm.Text1);
			}
			finally
			{
				Directory.SetCurrentDirectory(cwd);
			}
		}

		[Fact]
		public void TrialEtcTextIsSavedAndLoaded()
		{
			// Paths left over from earlier tests are cleared so that the first dialog here gets
			// exactly the path queued below.
			Microsoft.Win32.FileDialog.Next.Clear();
			string file = Path.Combine(TempDir(), "sample.csv");
			var vm = new TrialEtcVM { Text1 = "保存テスト" + Environment.NewLine + "2行目" };
			Microsoft.Win32.FileDialog.Next.Enqueue(file);
			vm.Button_FileSave.Execute(null);
			// Saving writes Text1 as it is, including the line break, so the whole file equals it.
			Assert.Equal(vm.Text1, File.ReadAllText(file));

			var other = new TrialEtcVM();
			other.Button_FileLoad.Execute(null);    // 取消：表示はそのまま
			// "-" is what a fresh TrialEtcVM shows, so an empty queue leaves the display
			// untouched.
			Assert.Equal("-", other.Text1);
			Microsoft.Win32.FileDialog.Next.Enqueue(file);
			other.Button_FileLoad.Execute(null);
			Assert.Equal(vm.Text1, other.Text1);
		}

		[Fact]
		public void TrialEtcDataChangeShowsInParamUpdateGrid()
		{
			NewProject(42);
			var motor = ParamManage.GetInstance().MotorInfo[0];
			motor[0].SetDataFixed(-1);      // 乱数 0-999 と必ず違う値から
			var grid = new ParamUpdateVM();
			// The grid lists the motor's parameter addresses in the same order as the motor's
			// keys.
			Assert.Equal(motor.Keys, grid.ParamList.Select(p => p.Address));
			var row = grid.ParamList.Single(p => p.Address == 0);
			bool notified = false;
			// The handler proves that the open grid is told about the new value, not only that a
			// rebuilt grid would show it.
			row.PropertyChanged += (s, e) => notified |= e.PropertyName == nameof(MotorParam.Data);

			new TrialEtcVM().Button_DataChange.Execute(null);

			Assert.True(notified);
			Assert.InRange(row.Data, 0, 999);
			Assert.Equal(motor[0].Data, row.Data);
			// The new value is 0-999 and so differs from -1, which marks the row as changed.
			Assert.True(row.IsDataChange);
		}

		[Fact]
		public void TrialEtcUtilityServoToggles()
		{
			NewProject(43);
			var vm = new TrialEtcVM();
			// The view model keeps the on/off state itself: the first press turns coil 2 on and
			// the second turns it off.
			vm.Button_UtilityServo.Execute(null);
			Assert.Equal("サーボON", vm.Text2);
			Assert.True(_fx.Drive.GetCoil(43, 2));

			vm.Button_UtilityServo.Execute(null);
			Assert.Equal("サーボOFF", vm.Text2);
			Assert.False(_fx.Drive.GetCoil(43, 2));
		}

		[Fact]
		public void TrialEtcCpMoveReachesItsEnd()
		{
			NewProject(44);
			// 開始位置を 90 度へ
			Assert.Equal(CommManage_Result.Success, CommManage.GetInstance().CommandWrite(new[] { new CommManage_RwParameter { Axis = 0, Address = 2202, Data = 90 } }));
			var vm = new TrialEtcVM();
			vm.Button_TestCp.Execute(null);
			// Only the first line exists when Execute returns; the rest is added when the
			// background run ends.
			Assert.Equal("開始位置 :  90.000 度", vm.Text2.Split(Environment.NewLine)[0]);

			// 0x4E/0x4F の列で開始位置 + 2160 度まで進み、通信停止（指令 1）を戻して終わる
			Assert.True(DriveFixture.WaitFor(() => vm.Text2.Contains(Environment.NewLine), 20000));
			var lines = vm.Text2.Split(Environment.NewLine);
			// The third whitespace-separated token is the number: "開始位置 :  90.000 度" splits into
			// 開始位置, :, 90.000 and 度, giving 90.000.
			double Degree(string line) => double.Parse(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)[2]);
			Assert.StartsWith("終了位置 :  ", lines[1]);
			// The end must be 90 + 2160 = 2250 degrees, within 0.01.
			Assert.Equal(Degree(lines[0]) + 2160, Degree(lines[1]), 0.01);
			Assert.StartsWith("実行時間 :  ", lines[2]);
			// Coil 1 is left off once the run has finished.
			Assert.False(_fx.Drive.GetCoil(44, 1));
		}

		[Fact]
		public void TrialEtcWithPortClosedShowsFailure()
		{
			NewProject(45);
			var vm = new TrialEtcVM();
			_fx.WhileClosed(() =>
			{
				// With the port shut, the servo command fails and Text2 shows the failure text.
				vm.Button_UtilityServo.Execute(null);
				Assert.Equal("失敗", vm.Text2);
				// 開始位置が読めなければ動かさず、表示もそのまま
				vm.Button_TestCp.Execute(null);
				Assert.Equal("失敗", vm.Text2);
			});
		}

		// ---- PreParamList ----

		[Fact]
		public void PreParamListReadsRegistersOfAxisAddress()
		{
			for (int i = 0; i < 16; i++)
			{
				// Registers 2000-2015 of slave 46 get 100-115 before any frame reaches it;
				// SetRegister creates the slave if it is new.
				_fx.Drive.SetRegister(46, 2000 + i, 100 + i);
			}
			// Clearing the list makes index 0 this read's message.
			System.Windows.MessageBox.Shown.Clear();
			var vm = new PreParamListVM { AxisAddress = "46" };
			vm.ReadButton.Execute(null);

			// The read finishes on another thread and reports its elapsed time in a message box
			// that ends in " ms".
			Assert.True(DriveFixture.WaitFor(() => System.Windows.MessageBox.Shown.Count > 0));
			Assert.EndsWith(" ms", System.Windows.MessageBox.Shown[0]);
			Assert.Equal(Enumerable.Range(2000, 16), vm.MotorData.Select(r => r.Address));
			Assert.Equal(Enumerable.Range(100, 16), vm.MotorData.Select(r => r.DataI));
		}

		[Fact]
		public void PreParamListRejectsTextAndReportsClosedPort()
		{
			var vm = new PreParamListVM();
			// The setter rejects non-numeric text with FormatException and keeps the previous
			// value "1".
			Assert.Throws<FormatException>(() => vm.AxisAddress = "abc");
			Assert.Equal("1", vm.AxisAddress);

			System.Windows.MessageBox.Shown.Clear();
			_fx.WhileClosed(() =>
			{
				vm.ReadButton.Execute(null);
				Assert.True(DriveFixture.WaitFor(() => System.Windows.MessageBox.Shown.Count > 0));
			});
			// 結果の種類を表示し、読めなかった行は 0 のまま
			Assert.StartsWith("ErrorClosed" + Environment.NewLine, System.Windows.MessageBox.Shown[0]);
			// Every row stays 0 because no reply came back.
			Assert.All(vm.MotorData, r => Assert.Equal(0, r.DataI));
		}

		// ---- CommModbusTest ----

		[Fact]
		public void CommModbusTestEachFunctionSendsItsCodeAndShowsReply()
		{
			const int slave = 47;
			// Slave 47 appears as "2F" in the hex frame text, so every frame must start with "2F-"
			// followed by the function code.
			var vm = new CommModbusTestVM { AxisNum = "47", SpecialId = "2" };
			void Press(System.Windows.Input.ICommand button, string name, int code)
			{
				button.Execute(null);
				string head = $"{slave:X2}-{code:X2}-";
				Assert.Equal($"[{name}]  Success", vm.CommResult);
				Assert.StartsWith(head, vm.SendText);
				Assert.StartsWith(head, vm.ReceiveText);
			}

			// Coil 5 alone gives the bit mask 0x20, which Modbus01 shows as "0x0020".
			_fx.Drive.SetCoil(slave, 5, true);
			Press(vm.Button_Modbus01, "Modbus01", 0x01);
			Assert.Equal("0x0020", vm.Text1Read);
			// Bit 1000 (ready) is set when ServoDrive creates a slave; with 1001 added the status
			// read gives 0b11, shown as "0x03".
			_fx.Drive.SetStatus(slave, 1001, true);
			Press(vm.Button_Modbus02, "Modbus02", 0x02);
			Assert.Equal("0x03", vm.Text1Read);

			vm.Text2Addr = "6";
			vm.Text2Data = "1";
			// Data "1" switches coil 6 on through function 05.
			Press(vm.Button_Modbus05, "Modbus05", 0x05);
			Assert.True(_fx.Drive.GetCoil(slave, 6));

			for (int i = 0; i < 4; i++)
			{
				// Integers 11, 22, 33 and 44 go to 2000-2003; each float uses two registers, so
				// the floats go to 2200, 2202, 2204 and 2206; special area 2 gets integers at 0-3
				// and floats at 10, 12, 14 and 16.
				_fx.Drive.SetRegister(slave, 2000 + i, 11 * (i + 1));
				_fx.Drive.SetFloat(slave, 2200 + 2 * i, 0.5f + i);
				_fx.Drive.SetSpecial(slave, 2, i, 7 * (i + 1));
				_fx.Drive.SetSpecialFloat(slave, 2, 10 + 2 * i, 1.25f + i);
			}
			string[] Read() => new[] { vm.Text3Data1, vm.Text3Data2, vm.Text3Data3, vm.Text3Data4 };
			vm.Text3Addr = "2000";
			Press(vm.Button_Modbus03i, "Modbus03i", 0x03);
			Assert.Equal(new[] { "11", "22", "33", "44" }, Read());
			Press(vm.Button_Modbus04i, "Modbus04i", 0x04);
			Assert.Equal(new[] { "11", "22", "33", "44" }, Read());
			vm.Text3Addr = "2200";
			// 2200 lies in the drive's float range 2200-2999, so the four values read are 0.5 to
			// 3.5.
			Press(vm.Button_Modbus03f, "Modbus03f", 0x03);
			Assert.Equal(new[] { "0.5", "1.5", "2.5", "3.5" }, Read());
			vm.Text3Addr = "2202";
			vm.Text3Num = "2";
			Press(vm.Button_Modbus04f, "Modbus04f", 0x04);
			// Two floats from 2202 are 1.5 and 2.5; the last two fields keep 2.5 and 3.5 from the
			// read before.
			Assert.Equal(new[] { "1.5", "2.5", "2.5", "3.5" }, Read());    // 返った数だけ更新
			vm.Text3Addr = "0";
			vm.Text3Num = "4";
			// Function 0x4C reads from the special area whose id is SpecialId "2".
			Press(vm.Button_Modbus76i, "Modbus76i", 0x4C);
			Assert.Equal(new[] { "7", "14", "21", "28" }, Read());
			vm.Text3Addr = "10";
			Press(vm.Button_Modbus76f, "Modbus76f", 0x4C);
			Assert.Equal(new[] { "1.25", "2.25", "3.25", "4.25" }, Read());

			vm.Text4Addr = "2010";
			vm.Text4Data = "77";
			Press(vm.Button_Modbus06, "Modbus06", 0x06);
			Assert.Equal(77, _fx.Drive.GetRegister(slave, 2010));

			vm.Text5Data1 = "3";
			vm.Text5Data2 = "4";
			vm.Text5Data3 = "5";
			vm.Text5Data4 = "6";
			vm.Text5Addr = "2028";
			Press(vm.Button_Modbus16i, "Modbus16i", 0x10);
			// Function 0x10 writes the four values to 2028-2031; none of them is 2202 or 2206, so
			// the motor does not move.
			Assert.Equal(new[] { 3, 4, 5, 6 }, Enumerable.Range(2028, 4).Select(a => _fx.Drive.GetRegister(slave, a)));
			vm.Text5Addr = "2212";
			Press(vm.Button_Modbus16f, "Modbus16f", 0x10);
			Assert.Equal(new[] { 3f, 4, 5, 6 }, Enumerable.Range(0, 4).Select(i => _fx.Drive.GetFloat(slave, 2212 + 2 * i)));
			vm.Text5Addr = "20";
			Press(vm.Button_Modbus77i, "Modbus77i", 0x4D);
			Assert.Equal(new[] { 3, 4, 5, 6 }, Enumerable.Range(20, 4).Select(a => _fx.Drive.GetSpecial(slave, 2, a)));
			vm.Text5Addr = "30";
			Press(vm.Button_Modbus77f, "Modbus77f", 0x4D);
			Assert.Equal(new[] { 3f, 4, 5, 6 }, Enumerable.Range(0, 4).Select(i => _fx.Drive.GetSpecialFloat(slave, 2, 30 + 2 * i)));
		}

		[Fact]
		public void CommModbusTestShowsTheDrivesExceptionReply()
		{
			// コイルは 0-15 だけ：ドライブは例外 02 を返す
			var vm = new CommModbusTestVM { AxisNum = "48", Text2Addr = "16", Text2Data = "1" };
			vm.Button_Modbus05.Execute(null);
			Assert.Equal("[Modbus05]  ErrorException", vm.CommResult);
			// 0x30 is slave 48, 05 is the function code, and coil address 16 is sent low byte
			// first as 10-00.
			Assert.StartsWith("30-05-10-00-", vm.SendText);
			// The reply's function code 0x85 is 05 with bit 0x80 set, and exception code 02 comes
			// from the drive's check that coils are only 0-15.
			Assert.StartsWith("30-85-02-", vm.ReceiveText);

			// 数値でない入力：送らずにエラーを表示する
			vm.AxisNum = "";
			// Only the prefix is checked, because the rest of the message is the parse error's
			// text.
			vm.Button_Modbus01.Execute(null);
			Assert.StartsWith("[Modbus01]  ", vm.CommResult);
		}

		// ---- CommManageTest ----

		[Fact]
		public void CommManageTestReadWriteExAndWaveform()
		{
			const int slave = 49;
			NewProject(slave);
			var vm = new CommManageTestVM();
			// Each address has exactly one row in the table; Single fails if there are none or
			// several.
			double Row(int address) => vm.TestTable.Single(r => r.Address == address).Data;

			// [0] 全領域の読み出し
			_fx.Drive.SetCoil(slave, 9, true);
			_fx.Drive.SetStatus(slave, 1001, true);
			_fx.Drive.SetRegister(slave, 2000, 1234);
			_fx.Drive.SetFloat(slave, 2200, 12.5f);
			vm.Button_Read.Execute(null);
			Assert.StartsWith("Success", vm.TestResult);
			// Bits come back as 1, the integer register as 1234 and the float register as 12.5.
			Assert.Equal(new double[] { 1, 1, 1234, 12.5 }, new[] { Row(9), Row(1001), Row(2000), Row(2200) });

			// [4] 書き込み
			for (int i = 0; i < 4; i++) vm.Button_TestInc.Execute(null);
			// Four steps move the pattern from [0] to [4].
			Assert.Equal("[4] Write", vm.TestPattern);
			vm.Button_Write.Execute(null);
			Assert.StartsWith("Success", vm.TestResult);
			Assert.True(_fx.Drive.GetCoil(slave, 2));
			// The write pattern puts 8037 at 2037 and 8220.625 at 2220, and turns coil 2 on.
			Assert.Equal(8037, _fx.Drive.GetRegister(slave, 2037));
			Assert.Equal(8220.625f, _fx.Drive.GetFloat(slave, 2220));

			// [5] 特殊データ ID=1 の読み出し（0-3 は整数、4 以降は実数）
			vm.Button_TestInc.Execute(null);
			Assert.Equal("[5] ReadEx - ID=1,2", vm.TestPattern);
			_fx.Drive.SetSpecial(slave, 1, 1, 5);
			_fx.Drive.SetSpecial(slave, 1, 3, 9);
			_fx.Drive.SetSpecialFloat(slave, 1, 18, 2.75f);
			vm.Button_ReadEx.Execute(null);
			Assert.StartsWith("Success", vm.TestResult);
			// Addresses 1 and 3 are read as integers and 18 as a float, as the pattern's split
			// requires.
			Assert.Equal(new[] { 5, 9, 2.75 }, new[] { Row(1), Row(3), Row(18) });

			// [8] ID=4 へ書き込み、[7] で読み戻す
			for (int i = 0; i < 3; i++) vm.Button_TestInc.Execute(null);
			Assert.Equal("[8] WriteEx - ID=4", vm.TestPattern);
			// The written area is chosen by ExId, here area 4.
			vm.ExId = 4;
			vm.Button_WriteEx.Execute(null);
			Assert.StartsWith("Success", vm.TestResult);
			Assert.Equal(8002.625f, _fx.Drive.GetSpecialFloat(slave, 4, 2));
			vm.Button_TestDec.Execute(null);
			Assert.Equal("[7] ReadEx - ID=4", vm.TestPattern);
			vm.Button_ReadEx.Execute(null);
			Assert.StartsWith("Success", vm.TestResult);
			// Reading area 4 back returns the values the write pattern stored at 0, 2 and 4.
			Assert.Equal(new[] { 8000.625, 8002.625, 8004.625 }, new[] { Row(0), Row(2), Row(4) });

			// [9] 波形の開始と中止
			vm.Button_TestInc.Execute(null);
			vm.Button_TestInc.Execute(null);
			Assert.Equal("[9] Waveform", vm.TestPattern);
			// TestResult changes come from the waveform worker thread, so they are collected in a
			// thread-safe queue.
			var results = new ConcurrentQueue<string>();
			vm.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(vm.TestResult)) results.Enqueue(vm.TestResult); };
			vm.Button_WaveformStart.Execute(null);
			// Starting only reports success; the capture itself runs later.
			Assert.Equal("[Waveform start]  Success", vm.TestResult);
			// 取り込みが走り出すまで中止を繰り返す
			Assert.True(DriveFixture.WaitFor(() =>
			{
				vm.Button_WaveformCancel.Execute(null);
				Thread.Sleep(20);
				return results.Any(r => r.StartsWith("[Waveform finish]"));
			}));
			// Single also proves that the finish is reported exactly once, and that it was a
			// cancel.
			Assert.StartsWith("[Waveform finish] Cancel", results.Single(r => r.StartsWith("[Waveform finish]")));
		}

		[Fact]
		public void CommManageTestRefusesReadOnlyExAndClosedPort()
		{
			NewProject(50);
			var vm = new CommManageTestVM();
			// [6] ID=1 の 0,1 は読出し専用：何も送らず通信エラー
			for (int i = 0; i < 6; i++) vm.Button_TestInc.Execute(null);
			Assert.Equal("[6] WriteEx - ID=1,2", vm.TestPattern);
			vm.Button_WriteEx.Execute(null);
			Assert.StartsWith("ErrorCommunication", vm.TestResult);
			// Address 0 is still 0 and address 3 still holds its untouched value 8, so the refused
			// write sent nothing.
			Assert.Equal(0, _fx.Drive.GetSpecial(50, 1, 0));
			Assert.Equal(8, _fx.Drive.GetSpecial(50, 1, 3));

			_fx.WhileClosed(() =>
			{
				vm.Button_Read.Execute(null);
				// With the port shut, both the read and the waveform start report ErrorClosed.
				Assert.StartsWith("ErrorClosed", vm.TestResult);
				vm.Button_WaveformStart.Execute(null);
				Assert.Equal("[Waveform start]  ErrorClosed", vm.TestResult);
			});
		}

		// ---- StyleTrial ----

		[Fact]
		public void StyleTrialListsBothMechanisms()
		{
			var vm = new StyleTrialVM();
			var machinery = ParamManage.GetInstance().GetMachineryItems();
			// Ids and descriptions must match the machinery items one for one and in the same
			// order.
			Assert.Equal(machinery.Select(m => ((int)m.Type, m.Description)), vm.IdSource.Select(c => (c.Id, c.Description)));
			// RotaryReducer is selected first.
			Assert.Equal((int)MachineryType.RotaryReducer, vm.IdSelected);
		}
	}
}
