/*
 * Tests two features end to end against the ServoDrive reached through the shared DriveFixture:
 * the main window's alarm list and the special-data CSV read and write. Each test resets the
 * project with InitProject and adds axis 1, so slave 1 on the drive is the axis being checked.
 * Drive registers and special data are set directly on the drive. The view model's button commands
 * then run the program's own Modbus path, and the tests compare the resulting rows, CSV lines,
 * status text or drive values. Check and Run wrap a button press with the refresh or wait that
 * each feature needs.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MotorSupport.Comm;
using MotorSupport.Menu;
using MotorSupport.Param;
using Xunit;

namespace MotorSupport.Tests
{
	/// <summary>
	/// Alarm check: the drive's error code (and its alarm history) comes back as rows of the
	/// main window's alarm list.
	/// </summary>
	[Collection("drive")]
	public class AlarmCheckTests
	{
		private readonly DriveFixture _fx;
		public AlarmCheckTests(DriveFixture fx) { _fx = fx; }

		[Fact]
		public void DriveErrorCodeShowsAsAlarmRow()
		{
			ParamManage.GetInstance().InitProject();
			DriveFixture.AddAxis(1);
			var vm = new MainWindowVM(new MainWindow());
			var drive = _fx.Drive;
			// Registers 3010 to 3017 are cleared first so that no alarm history left by an earlier
			// test adds rows. The error case below puts 0x25 in 3010, and its low 4 bits, 5,
			// select E005.
			for (int a = 3010; a <= 3017; a++)
			{
				drive.SetRegister(1, a, 0);
			}

			// 異常なし：一覧は空
			drive.SetErrorCode(1, 0);
			Assert.Empty(Check(vm));

			// 一覧にないコードは行にならず、一覧は作り直せる
			drive.SetErrorCode(1, 11);
			// Code 11 gives no row, and an empty list here also shows that rebuilding the list on
			// each Check drops the earlier rows.
			Assert.Empty(Check(vm));

			// 警告（分類 アラーム）：その行だけ
			drive.SetErrorCode(1, 6);
			Assert.Equal(new[] { "E006 アラーム オーバーロード 軸1 (#1)" }, Check(vm));

			// エラー：その行と、履歴の最新（下位 4bit）の行
			drive.SetErrorCode(1, 12);
			drive.SetRegister(1, 3010, 0x25);
			Assert.Equal(new[] { "E012 エラー ドライバ温度エラー 軸1 (#1)", "E005 アラーム オーバートラベル 軸1 (#1)" }, Check(vm));
			// Error code and history are both reset so that the closed-port check below is not
			// mixed with the error rows.
			drive.SetErrorCode(1, 0);
			drive.SetRegister(1, 3010, 0);

			// ポートが閉じていればポートのアラーム
			_fx.WhileClosed(() =>
			{
				// With the port closed the check cannot reach the drive, and the only row is the
				// tool's COM port alarm for axis 1.
				Assert.Equal(new[] { "E201 ツール COMポートエラー 軸1 (#1)" }, Check(vm));
			});
		}

		/** @brief アラーム確認ボタンの後、WindowManage.MainWindow_UpdateAlarm と同じく一覧を作り直す（代役の WindowManage は何もしない） */
		private static string[] Check(MainWindowVM vm)
		{
			vm.Button_AlarmCheck.Execute(null);
			vm.UpdateAlarm();
			// Each row is flattened to code, category, item and axis, so a whole list compares as
			// one string array.
			return vm.AlarmItemsSource.Select(m => $"{m.KeyNum} {m.Category} {m.Item} {m.Axis}").ToArray();
		}
	}

	/// <summary>
	/// SpecialDataRw: a special-data table read from the drive into CSV, edited, written back.
	/// </summary>
	[Collection("drive")]
	public class SpecialDataRwTests
	{
		private readonly DriveFixture _fx;
		public SpecialDataRwTests(DriveFixture fx) { _fx = fx; }

		[Fact]
		public void TableReadToCsvEditedAndWrittenBack()
		{
			ParamManage.GetInstance().InitProject();
			DriveFixture.AddAxis(1);
			var drive = _fx.Drive;
			// テーブル 1：形式 1 × サイズ 8 の float を 16 から。終端はアドレス 0 の値の一つ前
			drive.SetSpecial(1, 1, 0, 100);
			drive.SetSpecial(1, 1, 2, 1);
			drive.SetSpecial(1, 1, 3, 8);
			for (int i = 0; i < 8; i++)
			{
				drive.SetSpecialFloat(1, 1, 16 + 2 * i, i * 0.5f);
			}
			// Address 99 is one before the end value and holds the terminator. It starts at 7 so
			// the test can see the write-back set it to 0.
			drive.SetSpecialFloat(1, 1, 99, 7);
			string dir = Directory.CreateTempSubdirectory("special").FullName;
			var vm = new SpecialDataRwVM { AxisSelected = 0, IdSelected = 1 };

			// 読み出し：書式の 4 行とテーブル 8 行
			string read = Path.Combine(dir, "read.csv");
			Assert.StartsWith("[MotorRead]  Success ", Run(vm, vm.Buttom_MotorRead, read));
			var lines = File.ReadAllLines(read);
			// lines[1] is address 0 and lines[4] is address 3, the last of the four format rows.
			// Table rows follow: lines[6] is address 18 with entry 1 × 0.5 = 0.5, and lines[12] is
			// address 30 with entry 7 × 0.5 = 3.5.
			Assert.Equal(new[] { "Address,Item,Unit,Data", "0,テーブル終端,-,100", "3,テーブルサイズ,-,8", "18,テーブルデータ,-,0.5", "30,テーブルデータ,-,3.5" },
				new[] { lines[0], lines[1], lines[4], lines[6], lines[12] });

			// 一行を変えて書き込む：値と終端（99 に 0）がドライブへ
			lines[6] = "18,テーブルデータ,-,9.75";
			// Only lines[6] (address 18) changes; the write must send 9.75 there and also clear
			// the terminator at 99.
			File.WriteAllLines(read, lines);
			Assert.StartsWith("[MotorWrite]  Success ", Run(vm, vm.Buttom_MotorWrite, read));
			Assert.Equal(9.75f, drive.GetSpecialFloat(1, 1, 18));
			Assert.Equal(0f, drive.GetSpecialFloat(1, 1, 99));

			// 読み直すと書いた表と同じ
			string again = Path.Combine(dir, "again.csv");
			Assert.StartsWith("[MotorRead]  Success ", Run(vm, vm.Buttom_MotorRead, again));
			// The reread file must match the edited one line for line, so write and read agree on
			// addresses, items and number format.
			Assert.Equal(lines, File.ReadAllLines(again));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void OtherIdsAndAddressesOutsideTheFormatAreRefused()
		{
			ParamManage.GetInstance().InitProject();
			DriveFixture.AddAxis(1);
			var vm = new SpecialDataRwVM();
			// 選べる id は 1-4, 10 だけで、他の id には書式がない
			Assert.Equal(new[] { 1, 2, 3, 4, 10 }, vm.IdSource.Select(x => x.Id));
			// Id 5 is not in the list above, and asking for its format on axis 0 returns null.
			Assert.Null(ParamManage.GetInstance().SpecialData_LoadFormat(0, 5));

			// 通常パターン（id 4）の CSV に書式にないアドレスがあれば何も送らない
			_fx.Drive.SetSpecial(1, 4, 2094, 11);
			string file = Path.Combine(Directory.CreateTempSubdirectory("special").FullName, "bad.csv");
			File.WriteAllLines(file, new[] { "Address,Item,Unit,Data", "2094,補正信号 振幅,-,22", "2100,-,-,1" });
			vm.IdSelected = 4;
			// 2100 lies outside id 4's format, so the whole file is refused before anything is
			// sent and the address is named in the status.
			Assert.StartsWith("[MotorWrite]  Error - アドレスが範囲外 (address : 2100) ", Run(vm, vm.Buttom_MotorWrite, file));
			Assert.Equal(11, _fx.Drive.GetSpecial(1, 4, 2094));
			Directory.Delete(Path.GetDirectoryName(file), true);
		}

		/** @brief ボタンを押し、保存/開くダイアログで file を選んで、終わるまで（最大 5 秒）待つ */
		private static string Run(SpecialDataRwVM vm, System.Windows.Input.ICommand button, string file)
		{
			// The file dialog double takes its answer from this queue, so the name must be queued
			// before the button opens the dialog.
			Microsoft.Win32.FileDialog.Next.Enqueue(file);
			button.Execute(null);
			var watch = Stopwatch.StartNew();
			// The command finishes on another thread, and the status ends in "Run..." while busy.
			// After 5 seconds the current message is returned as it stands, so a hung run fails
			// the caller's StartsWith.
			while (vm.StatusMessage.EndsWith("Run...") && watch.ElapsedMilliseconds < 5000)
			{
				Thread.Sleep(20);
			}
			return vm.StatusMessage;
		}
	}
}
