/*
 * Runs the resolver adjustment and test functions against drives held by DriveFixture. The
 * adjustment tests repeat, call by call, the sequence the CsigAdjust and CsigConfig windows use
 * through CommManage. AngleErrorTestVM and MntoutWatchVM are run through their commands, and the
 * tests wait on their status messages. The angle error tests pair the drive with a Dmm instance
 * reached by its VISA address, or with a port nothing listens on. They check the CSV, the result
 * text, and that the drive ends in position control with servo off. Each test adds its own slave
 * address and works on axis 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using MotorSupport.Comm;
using MotorSupport.Param;
using MotorSupport.ResolverTest;
using MotorSupport.Stubs;
using Xunit;

namespace MotorSupport.Tests
{
	/// <summary>
	/// CsigAdjust, CsigConfig (their VMs live in .xaml.cs: the same calls in the same order),
	/// AngleErrorTest with the stand-in DMM, MntoutWatch.
	/// </summary>
	[Collection("drive")]
	public class ResolverTests
	{
		private readonly DriveFixture _fx;
		private readonly ParamManage _paramManage = ParamManage.GetInstance();
		private readonly CommManage _commManage = CommManage.GetInstance();
		private readonly string _dir = Directory.CreateTempSubdirectory("motorsupport-resolver").FullName;

		public ResolverTests(DriveFixture fx)
		{
			_fx = fx;
			_paramManage.InitProject();
			FileDialog.Next.Clear();
		}

		/** @brief 調整結果（特殊データ 4 の位相・振幅・ゲイン）をドライブに置く */
		private void SetAdjustment(int slave, int shift, int amp, int ccgsl)
		{
			// The read in the adjustment test shows these three InfoAddress members at 2093, 2094
			// and 2095.
			_fx.Drive.SetSpecial(slave, 4, (int)ParamManage.InfoAddress.CorrectionSigPhase, shift);
			_fx.Drive.SetSpecial(slave, 4, (int)ParamManage.InfoAddress.CorrectionAmp, amp);
			_fx.Drive.SetSpecial(slave, 4, (int)ParamManage.InfoAddress.CorrectionGain, ccgsl);
		}

		[Fact]
		public void CsigAdjustGivesOneResultRowPerRun()
		{
			const int slave = 31;
			DriveFixture.AddAxis(slave);
			SetAdjustment(slave, -12, 80, 2);

			// CsigAdjustVM：簡易 2 回（モード 3、前に現在位置）、詳細 1 回（モード 4）、毎回 特殊データ 4 を読みリセット
			var rows = new List<CommManage_RwParameter[]>();
			foreach (int mode in new[] { 3, 3, 4 })
			{
				if (mode == 3)
				{
					// Only the short adjustment (mode 3) reads the current location before
					// starting.
					Assert.Equal(CommManage_Result.Success, _commManage.ReadLocation(0, out _));
				}
				var done = new ManualResetEventSlim();
				// adjust starts as Cancel, so the assertion fails if the completion callback never
				// ran.
				var adjust = CommManage_Result.Cancel;
				Assert.Equal(CommManage_Result.Success, _commManage.CommandActionAutoAdjustment(0, mode, r => { adjust = r; done.Set(); }, false));
				Assert.True(done.Wait(5000));
				// 2092 holds the mode this command started.
				Assert.Equal((CommManage_Result.Success, mode), (adjust, _fx.Drive.GetRegister(slave, 2092)));
				Assert.Equal(CommManage_Result.Success, new CommAreaRw(0).ReadExtra(4, (r, d) => rows.Add(d)));
				// The drive is reset after each run, as the window does.
				_commManage.DriverReset(0);
			}

			// CSV の 1 行は読んだ配列の [3] 位相 [4] 振幅 [8] ゲイン
			Assert.Equal(3, rows.Count);
			// Each of the three reads returns the -12, 80 and 2 placed by SetAdjustment.
			Assert.All(rows, d => Assert.Equal((2093, -12.0, 2094, 80.0, 2095, 2.0),
				(d[3].Address, d[3].Data, d[4].Address, d[4].Data, d[8].Address, d[8].Data)));
		}

		[Fact]
		public void CsigConfigWritesAndReadsBack()
		{
			const int slave = 34;
			DriveFixture.AddAxis(slave);
			_fx.Drive.SetRegister(slave, 2096, 1);

			// CsigConfigVM：異常確認、2093-2095、次に 2096 = 0
			Assert.False(_commManage.CheckErrorInfo(0, out _, out _));
			Assert.Equal(CommManage_Result.Success, _commManage.CommandWrite(new[]
			{
				new CommManage_RwParameter { Axis = 0, Address = 2093, Data = -30 },
				new CommManage_RwParameter { Axis = 0, Address = 2094, Data = 120 },
				new CommManage_RwParameter { Axis = 0, Address = 2095, Data = 5 },
			}));
			// 2096 is written in a separate command after the three correction values.
			Assert.Equal(CommManage_Result.Success, _commManage.CommandWrite(new[] { new CommManage_RwParameter { Axis = 0, Address = 2096, Data = 0 } }));

			var read = new[] { 2093, 2094, 2095, 2096 }.Select(a => new CommManage_RwParameter { Axis = 0, Address = a }).ToArray();
			Assert.Equal(CommManage_Result.Success, _commManage.CommandRead(read));
			Assert.Equal(new[] { -30.0, 120, 5, 0 }, read.Select(p => p.Data));
			// Negative data is stored as its 16-bit two's complement: 65536 − 30 = 65506, which
			// CommandRead returned as −30.
			Assert.Equal(65536 - 30, _fx.Drive.GetRegister(slave, 2093));
		}

		[Fact]
		public void AngleErrorTestMeasuresWithTheDmmAndWritesTheCsv()
		{
			const int slave = 32;
			DriveFixture.AddAxis(slave);
			SetAdjustment(slave, -12, 80, 2);
			// With Level 1.0 and Ripple 0.05, the expected value below assumes readings spanning
			// 0.95 to 1.05.
			using var dmm = new Dmm { Level = 1.0, Ripple = 0.05 };
			var vm = new AngleErrorTestVM
			{
				VisaAddress = dmm.Address,
				ShortAdjustNum = 1,
				FullAdjustNum = 0,
				MeasureSamplingNum = 100,
				MeasureStableTime_msec = 10,
			};
			string csv = Path.Combine(_dir, "angle_error_test.csv");
			FileDialog.Next.Enqueue(csv);

			vm.Buttom_Run.Execute(null);
			// The test waits both for IsRun to clear and for the running status to be replaced.
			Assert.True(DriveFixture.WaitFor(() => !vm.IsRun && !vm.RunMsg.Contains("実行中")));
			Assert.Equal("ステータス : 完了", vm.RunMsg);

			// (max - min) / (max + min) [rad] を度で
			double expected = (1.05 - 0.95) / (1.05 + 0.95) * 180 / Math.PI;
			string[] lines = File.ReadAllLines(csv);
			// The file holds a header plus one uncorrected row and one short-correction row
			// (ShortAdjustNum 1, FullAdjustNum 0).
			Assert.Equal(3, lines.Length);
			Assert.StartsWith("補正なし,0,0,0,", lines[1]);
			// The short-correction row carries the phase, amplitude and gain placed by
			// SetAdjustment.
			Assert.StartsWith("簡易補正1,-12,80,2,", lines[2]);
			Assert.All(lines.Skip(1), l => Assert.Equal(expected, double.Parse(l.Split(',')[4], CultureInfo.InvariantCulture), 6));
			// The result text shows the same value with two decimals.
			Assert.Contains("補正無し\t" + expected.ToString("f2"), vm.ResultMsg);
			vm.Buttom_ResultCopy.Execute(null);
			Assert.Equal(vm.ResultMsg, System.Windows.Forms.Clipboard.Data);

			// 位置制御に戻し、サーボ OFF
			Assert.Equal((3, false), (_fx.Drive.GetRegister(slave, 2001), _fx.Drive.GetCoil(slave, 2)));
		}

		[Fact]
		public void AngleErrorTestRefusesServoOnASilentDmmAndAFailedMeasurement()
		{
			DriveFixture.AddAxis(33);
			// Binding port 0 and then stopping gives a local port with nothing listening, so this
			// address never answers.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			var vm = new AngleErrorTestVM { VisaAddress = "TCPIP0::127.0.0.1::" + port + "::SOCKET" };
			string csv = Path.Combine(_dir, "never.csv");

			// This run is refused because the servo is on, and the servo is switched off straight
			// after for the next run.
			_commManage.WriteServo(0, true);
			FileDialog.Next.Enqueue(csv);
			vm.Buttom_Run.Execute(null);
			_commManage.WriteServo(0, false);
			Assert.Equal("ステータス : 失敗 (サーボOFFしてください)", vm.RunMsg);

			FileDialog.Next.Enqueue(csv);
			vm.Buttom_Run.Execute(null);
			// With the servo off, the run reaches the unanswering instrument and fails before any
			// CSV is written.
			Assert.Equal("ステータス： 失敗 (計測機器)", vm.RunMsg);
			Assert.False(vm.IsRun);
			Assert.False(File.Exists(csv));

			// 行ごとの計測の失敗（読み値なし）は、報告を書かずに速度停止・位置制御へ戻して終わる
			using var dmm = new Dmm();
			vm = new AngleErrorTestVM
			{
				VisaAddress = dmm.Address,
				ShortAdjustNum = 0,
				FullAdjustNum = 0,
				MeasureSamplingNum = 0,
				MeasureStableTime_msec = 10,
			};
			FileDialog.Next.Enqueue(csv);
			vm.Buttom_Run.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => !vm.IsRun && !vm.RunMsg.Contains("実行中")));
			Assert.Equal("ステータス : ErrorCommunication", vm.RunMsg);
			Assert.False(File.Exists(csv));
			// Slave 33 ends in position control (2001 = 3) with the servo off, the same as after a
			// completed run.
			Assert.Equal((3, false), (_fx.Drive.GetRegister(33, 2001), _fx.Drive.GetCoil(33, 2)));
		}

		[Fact]
		public void MntoutWatchStepsAndWritesOneRowPerStepAndCancelStops()
		{
			const int slave = 35;
			var drive = _fx.Drive;
			DriveFixture.AddAxis(slave);
			// 3018 = 3 reports measurement complete, and 3220 and 3236 supply the values written
			// to each row.
			drive.SetRegister(slave, 3018, 3);                 // 測定完了
			drive.SetFloat(slave, 3220, 1.25f);
			drive.SetFloat(slave, 3236, 0.75f);
			// 2202 = 100 is the starting angle in degrees.
			_commManage.CommandWrite(new[] { new CommManage_RwParameter { Axis = 0, Address = 2202, Data = 100 } });

			// 90 degrees in 3 divisions gives 30 degrees per step.
			var vm = new MntoutWatchVM { WatchDistance = 90, WatchDivision = 3 };
			string csv = Path.Combine(_dir, "mntout.csv");
			FileDialog.Next.Enqueue(csv);
			vm.Buttom_Watch.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => !vm.WatchRunning));
			Assert.Equal("ステータス :  測定完了", vm.WatchMsg);

			// 100 度から 1 極対（360 / 2015 = 90 度）の境目 90 度へ戻り、30 度ずつ 3 点
			string[] lines = File.ReadAllLines(csv);
			// Each row starts with the step index and the 3220 value and ends with the 3236 value.
			Assert.Equal(new[] { "0,1.25", "1,1.25", "2,1.25" }, lines.Skip(1).Select(l => string.Join(",", l.Split(',').Take(2))));
			Assert.All(lines.Skip(1), l => Assert.EndsWith(",0.75", l));
			Assert.Equal(CommManage_Result.Success, _commManage.ReadLocation(0, out double location));
			// Steps land at 90, 120 and 150 degrees, so the axis stops at 150.
			Assert.Equal(150, location, 3);
			// Afterwards 2096 is 0 and the servo is off.
			Assert.Equal((0, false), (drive.GetRegister(slave, 2096), drive.GetCoil(slave, 2)));

			// 実行中にもう一度押すと、その回の後で止まり、ファイルは書かない
			string cancelled = Path.Combine(_dir, "cancelled.csv");
			// 1000 steps keep the run going long enough for the button to be pressed again
			// mid-run.
			vm.WatchDivision = 1000;
			FileDialog.Next.Enqueue(cancelled);
			vm.Buttom_Watch.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => vm.WatchMsg.Contains("実行中")));
			// A second press while running asks for a stop after the current step.
			vm.Buttom_Watch.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => !vm.WatchRunning));
			Assert.Equal("ステータス :  Cancel", vm.WatchMsg);
			Assert.False(File.Exists(cancelled));
		}
	}
}
