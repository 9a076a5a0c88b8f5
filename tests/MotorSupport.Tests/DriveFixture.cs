/*
 * Sets up one simulated serial link that is shared by every test class in the "drive" collection:
 * a pty pair with a ServoDrive on one end and the program's port opened on the other. The assembly
 * attribute turns off parallel tests, because the tests share that port, the ParamManage singleton
 * and the drive's tables. Open, WhileClosed and AddAxis repeat the program's own calls, so tests
 * follow the UI's paths, and WaitFor polls for slow background work. Dispose closes the port, then
 * disposes the drive, then kills socat.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MotorSupport.Comm;
using MotorSupport.Menu;
using MotorSupport.Param;
using MotorSupport.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MotorSupport.Tests
{
	/// <summary>
	/// A socat pty pair: the stand-in drive on one end, the program's CommManage on the other,
	/// opened as ToolConfigVM opens it. The fixture ends the socat process it started.
	/// </summary>
	public sealed class DriveFixture : IDisposable
	{
		private readonly Process _socat;
		public string PortPath { get; }
		public ServoDrive Drive { get; }

		public DriveFixture()
		{
			// 応答待ち（200 ms）の間に受信処理のスレッドが足りなくならないよう、少ないコアでもスレッドを先に用意する
			ThreadPool.SetMinThreads(16, 16);
			// A fresh temp directory for each run keeps the pty links from clashing with those of
			// another run.
			string dir = Path.Combine(Path.GetTempPath(), "motorsupport-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			PortPath = Path.Combine(dir, "app");
			string drivePath = Path.Combine(dir, "drive");
			// raw,echo=0 on both ends passes binary Modbus frames unchanged and unechoed, and
			// link= gives each end a fixed path.
			_socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={PortPath} pty,raw,echo=0,link={drivePath}")
			{
				RedirectStandardError = true,
				UseShellExecute = false,
			});
			// socat creates the links on its own schedule, so this waits up to 100 × 50 ms = 5 s.
			// After that the drive is started anyway.
			for (int i = 0; i < 100 && !(File.Exists(PortPath) && File.Exists(drivePath)); i++)
			{
				Thread.Sleep(50);
			}
			Drive = new ServoDrive(drivePath, "Param/Board/BOARD1_param.json");
			Drive.Start();
			Open();
		}

		/** @brief ToolConfig と同じ手順でポートを開く */
		public void Open()
		{
			var vm = new ToolConfigVM();
			// If the view model already holds this port, setting PortSelect to the same value is
			// not relied on to reopen it, so the port is opened directly at the view model's baud
			// rate.
			if (vm.PortSelect == PortPath)
			{
				CommManage.GetInstance().Open(PortPath, vm.Baudrate);
			}
			vm.PortSelect = PortPath;
		}

		/** @brief 軸を一つ追加してその番号を返す（AxisAddVM と同じ呼び出し） */
		public static int AddAxis(int slaveAddress, MachineryType type = MachineryType.RotaryReducer)
		{
			var paramManage = ParamManage.GetInstance();
			Assert.True(paramManage.AddMotor(paramManage.LineupMotorDefaultName, paramManage.LineupBoardDefaultName, slaveAddress, "軸" + slaveAddress, type));
			// The new axis is appended, so its index is Count - 1, which is 0 right after
			// InitProject.
			return paramManage.AxisInfo.Count - 1;
		}

		/** @brief ポートを閉じて action を行い、成否にかかわらず開き直す */
		public void WhileClosed(Action action)
		{
			CommManage.GetInstance().Close();
			try
			{
				action();
			}
			finally
			{
				Open();
			}
		}

		/** @brief 条件が成り立つまで最大 ms ミリ秒待ち、成り立てば true */
		public static bool WaitFor(Func<bool> done, int ms = 20000)
		{
			var watch = Stopwatch.StartNew();
			while (!done() && watch.ElapsedMilliseconds < ms)
			{
				Thread.Sleep(20);
			}
			// done is evaluated once more so that a condition met at the deadline still returns
			// true.
			return done();
		}

		public void Dispose()
		{
			CommManage.GetInstance().Close();
			Drive.Dispose();
			_socat.Kill();
			_socat.WaitForExit();
		}
	}

	[CollectionDefinition("drive")]
	public class DriveCollection : ICollectionFixture<DriveFixture> { }
}
