/*
 * Checks the product write sequence and the backup read and restore against drives held by
 * DriveFixture. ProductWriteVM sends the axis parameters and, with 2080 set to 2, the I/O table as
 * well, sets auto-adjust mode 6 and removes the temporary axis it used. The test detects the end
 * when WriteProgress reaches 100. ProductBackupVM reads one drive into an .hrbk file and writes
 * that file to another axis, and the test compares both drives word by word. The failure cases
 * check that a closed port or a broken file leaves the drive and the axis list as they were.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using MotorSupport.Comm;
using MotorSupport.Param;
using MotorSupport.Product;
using Xunit;

namespace MotorSupport.Tests
{
	/// <summary>
	/// ProductWrite (the factory sequence) and ProductBackup (.hrbk read and restore).
	/// </summary>
	[Collection("drive")]
	public class ProductTests
	{
		private readonly DriveFixture _fx;
		private readonly ParamManage _paramManage = ParamManage.GetInstance();
		private readonly string _dir = Directory.CreateTempSubdirectory("motorsupport-product").FullName;

		public ProductTests(DriveFixture fx)
		{
			_fx = fx;
			_paramManage.InitProject();
			FileDialog.Next.Clear();
		}

		[Fact]
		public void ProductWriteRunsTheWholeSequence()
		{
			const int slave = 21;
			var drive = _fx.Drive;
			DriveFixture.AddAxis(slave);
			_paramManage.SetMotorData(0, 2218, 3.0);
			_paramManage.SetMotorData(0, 2014, 7);
			_paramManage.SetMotorData(0, 2080, 2);             // I/O 指令運転 → I/O テーブルも書く
			_paramManage.IoTableInfo[0].RecordNum = 4;
			_paramManage.IoTableInfo[0].Data[0].Position = 45;
			// 2092 starts at 0, so the 6 read afterwards can only come from the write sequence.
			drive.SetRegister(slave, 2092, 0);

			var vm = new ProductWriteVM();
			vm.Buttom_Write.Execute(null);
			DriveFixture.WaitFor(() => vm.WriteProgress == 100);           // 終わりは RunFlag を下ろした後に 100

			Assert.Equal(("ステータス :  成功", 100), (vm.WriteMsg, vm.WriteProgress));
			Assert.Equal((3.0f, 7, 2), (drive.GetFloat(slave, 2218), drive.GetRegister(slave, 2014), drive.GetRegister(slave, 2080)));
			Assert.Equal(6, drive.GetRegister(slave, 2092));   // 自動調整モード 6
			// Special data 3 index 0 receives the record count 4 and index 10 the first record's
			// position 45, which shows the I/O table was written.
			Assert.Equal((4, 45f), (drive.GetSpecial(slave, 3, 0), drive.GetSpecialFloat(slave, 3, 10)));
			Assert.Single(_paramManage.AxisInfo);             // 仮の軸は消える
		}

		[Fact]
		public void ProductWriteOnAClosedPortIsACommError()
		{
			DriveFixture.AddAxis(21);
			var vm = new ProductWriteVM();
			// The button runs while the port is closed; the message and the cleared RunFlag are
			// read after it reopens.
			_fx.WhileClosed(() => vm.Buttom_Write.Execute(null));
			Assert.Equal("ステータス :  通信エラー", vm.WriteMsg);
			Assert.False(vm.RunFlag);
			Assert.Single(_paramManage.AxisInfo);
		}

		[Fact]
		public void BackupReadThenWrittenToAnotherDriveGivesTheSameRegisters()
		{
			const int from = 22, to = 23;
			var drive = _fx.Drive;
			DriveFixture.AddAxis(from);
			DriveFixture.AddAxis(to);
			drive.SetRegister(from, 2006, 612);
			drive.SetFloat(from, 2218, 2.75f);
			drive.SetSpecial(from, 3, 0, 5);
			drive.SetSpecialFloat(from, 3, 10, 33.5f);
			drive.SetSpecialFloat(from, 4, 2090, 12.5f);
			drive.SetSpecial(from, 4, 2093, -20);
			drive.SetSpecial(from, 4, 2094, 150);
			drive.SetSpecial(from, 4, 2095, 3);
			drive.SetSpecial(to, 4, 2098, 9);                    // 調整 4 値以外は書き込み先のまま

			var vm = new ProductBackupVM();
			string file = Path.Combine(_dir, "backup.hrbk");
			FileDialog.Next.Enqueue(file);
			vm.Buttom_Read.Execute(null);
			// WaitFor returns whether the condition came true in time, so the Assert fails on a
			// timeout.
			Assert.True(DriveFixture.WaitFor(() => vm.ReadMsg == "ステータス :  成功"));

			// Index 1 is the second axis added, slave 23, which is the restore target.
			vm.AxisSelected = 1;
			FileDialog.Next.Enqueue(file);
			vm.Buttom_Write.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => vm.WriteMsg == "ステータス :  成功"));

			// 書き込める全パラメータ（float は 2 語）
			foreach (var p in _paramManage.MotorInfo[0].Values.Where(p => (p.Type & (PType.UShortRw | PType.ShortRw | PType.FloatRw)) != 0 && !p.IsCommand))
			{
				// Address + 1 is also compared because float parameters span two words; for
				// one-word parameters this simply compares the neighbouring register as well.
				Assert.Equal((p.Address, drive.GetRegister(from, p.Address), drive.GetRegister(from, p.Address + 1)),
					(p.Address, drive.GetRegister(to, p.Address), drive.GetRegister(to, p.Address + 1)));
			}
			// Special data 3 indices 0 to 1009 must all match between the two drives.
			for (int a = 0; a < 1010; a++)
			{
				Assert.Equal((a, drive.GetSpecial(from, 3, a)), (a, drive.GetSpecial(to, 3, a)));
			}
			// 2090 and 2091 are the two words of the float set at 2090; 2098 is left out and
			// checked separately.
			foreach (var a in new[] { 2090, 2091, 2093, 2094, 2095 })
			{
				Assert.Equal((a, drive.GetSpecial(from, 4, a)), (a, drive.GetSpecial(to, 4, a)));
			}
			Assert.Equal(9, drive.GetSpecial(to, 4, 2098));
		}

		[Fact]
		public void BackupWriteOfAnUnreadableFileFails()
		{
			DriveFixture.AddAxis(23);
			_fx.Drive.SetRegister(23, 2006, 444);
			string file = Path.Combine(_dir, "broken.hrbk");
			File.WriteAllText(file, "{ not a backup");
			var vm = new ProductBackupVM();
			FileDialog.Next.Enqueue(file);
			vm.Buttom_Write.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => vm.WriteMsg == "ステータス :  失敗"));
			// The register keeps 444 and no extra axis remains, so the failed restore left this
			// drive alone.
			Assert.Equal(444, _fx.Drive.GetRegister(23, 2006));
			Assert.Single(_paramManage.AxisInfo);
		}
	}
}
