using System;
using System.IO;
using System.Linq;
using System.Threading;
using MotorSupport.Adjustment;
using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.Param;
using Xunit;

namespace MotorSupport.Tests
{
	/// <summary>
	/// InertiaEstimation, ServoAdjustment, SensorConfig, ModeConfig, through their view models.
	/// </summary>
	[Collection("drive")]
	public class AdjustmentTests
	{
		/// <summary>
		/// This is the exact status text the save buttons show on success, and tests compare
		/// against it whole.
		/// </summary>
		private const string Saved = "ステータス :  Flash保存/プロジェクト保存 成功";
		private readonly DriveFixture _fx;
		private readonly ParamManage _paramManage = ParamManage.GetInstance();
		/// <summary>
		/// xUnit builds a new instance for each test, so every test saves into a fresh temporary
		/// folder.
		/// </summary>
		private readonly string _project = Path.Combine(Directory.CreateTempSubdirectory("motorsupport-adjust").FullName, "project.json");

		public AdjustmentTests(DriveFixture fx)
		{
			_fx = fx;
			// The project is reset first and then given the temporary path, so saves never reach a
			// shared file.
			_paramManage.InitProject();
			_paramManage.ProjectFilePath = _project;
		}

		/** @brief 軸を足し、ドライブ側のサーボを切っておく */
		private int Axis(int slave)
		{
			_fx.Drive.SetCoil(slave, 2, false);
			return DriveFixture.AddAxis(slave);
		}

		/// <summary>
		/// This returns the keys of the current alarm messages, such as "E103", for Contains
		/// checks.
		/// </summary>
		private static string[] Alarms() => AlarmManage.GetInstance().Make_AlarmMsg().Select(m => m.KeyNum).ToArray();

		private double Saved2220()
		{
			var project = new ProjectParam();
			Assert.True(project.LoadProject(_project));
			// The saved value of 2220 is read from the first axis of the project file.
			return project.AxisParam[0].MotorParam.Single(p => p.Address == 2220).Data;
		}

		[Fact]
		public void InertiaEstimatedUpdatedAndSaved()
		{
			const int slave = 71;
			Axis(slave);
			// 2.5 × 3.4e-5 = 8.5e-5, and dividing that by the rotor inertia 3.4e-5 gives the 250 %
			// asserted below.
			float estimated = 2.5f * 3.4e-5f;		// ロータイナーシャ 3.4e-5 の 250 %
			_fx.Drive.SetFloat(slave, 0x0C92, estimated);
			var vm = new InertiaEstimationVM();
			vm.Buttom_Servo.Execute(null);
			Assert.Equal("ステータス :  サーボON", vm.ServoMsg);

			vm.Buttom_InertiaEstimation.Execute(null);
			// The estimate runs in the background, so this polls until the running flag clears and
			// the message no longer says it is running.
			Assert.True(DriveFixture.WaitFor(() => !vm.InertiaEstimationRunning && !vm.InertiaEstimationMsg.Contains("実行中")));
			Assert.Equal("ステータス :  イナーシャ推定 完了", vm.InertiaEstimationMsg);
			Assert.Equal((80, 200), (_fx.Drive.GetRegister(slave, 2006), _fx.Drive.GetRegister(slave, 0x0809)));	// オブザーバ周波数, 位置制御周波数 ×10
			Assert.Equal(250, vm.EstimatedRotorInertiaRatio);
			Assert.True(vm.UpdateInertiaEnable);

			vm.Buttom_InertiaUpdate.Execute(null);
			Assert.Equal("ステータス :  ロータイナーシャ比 更新完了", vm.UpdateInertiaMsg);
			Assert.Equal(estimated, _fx.Drive.GetFloat(slave, 2220));
			Assert.Equal(250, vm.RotorInertiaRatio);

			// This press turns the servo back off, since saving is done with the servo off.
			vm.Buttom_Servo.Execute(null);		// 保存はサーボ OFF で
			vm.Buttom_Save.Execute(null);
			Assert.Equal(Saved, vm.SaveMsg);
			Assert.Equal(estimated, Saved2220());
		}

		[Fact]
		public void InertiaEstimateIsDroppedOnAxisChange()
		{
			Axis(77);
			int other = Axis(78);
			_fx.Drive.SetFloat(77, 0x0C92, 2.5f * 3.4e-5f);
			var vm = new InertiaEstimationVM();
			vm.Buttom_Servo.Execute(null);
			vm.Buttom_InertiaEstimation.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => !vm.InertiaEstimationRunning && !vm.InertiaEstimationMsg.Contains("実行中")));
			Assert.True(vm.UpdateInertiaEnable);

			// 推定値は推定した軸のもの：別の軸へは書けず、サーボ表示もその軸の状態になる
			vm.AxisSelected = other;
			// Switching axes drops the estimate, so the update stays disabled and the servo
			// message shows the new axis's state.
			Assert.Equal((0.0, false), (vm.EstimatedRotorInertiaRatio, vm.UpdateInertiaEnable));
			Assert.Equal("ステータス :  サーボOFF", vm.ServoMsg);
		}

		[Fact]
		public void InertiaEstimationRefusedFailedOrClamped()
		{
			const int slave = 76;
			Axis(slave);
			var vm = new InertiaEstimationVM();
			const string failed = "ステータス :  イナーシャ推定 失敗";

			// サーボ OFF では推定しない
			vm.Buttom_InertiaEstimation.Execute(null);
			// With the servo off the estimate fails at once, never starts running, and raises
			// E103.
			Assert.Equal((failed, false), (vm.InertiaEstimationMsg, vm.InertiaEstimationRunning));
			Assert.Contains("E103", Alarms());

			// 負の推定値は失敗、更新はできない
			vm.Buttom_Servo.Execute(null);
			_fx.Drive.SetFloat(slave, 0x0C92, -1);
			vm.Buttom_InertiaEstimation.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => !vm.InertiaEstimationRunning && !vm.InertiaEstimationMsg.Contains("実行中")));
			Assert.Equal((failed, false), (vm.InertiaEstimationMsg, vm.UpdateInertiaEnable));

			// ロータイナーシャ未満は 100 %：2220 をロータイナーシャ（2222）に揃える
			_fx.Drive.SetFloat(slave, 0x0C92, 1e-5f);
			vm.Buttom_InertiaEstimation.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => !vm.InertiaEstimationRunning && !vm.InertiaEstimationMsg.Contains("実行中")));
			Assert.Equal(100, vm.EstimatedRotorInertiaRatio);
			vm.Buttom_InertiaUpdate.Execute(null);
			// The estimate 1e-5 is below the rotor inertia, so the ratio is clamped to 100 % and
			// the update writes the motor data of 2222 into 2220.
			Assert.Equal((float)_paramManage.GetMotorData(0, 2222), _fx.Drive.GetFloat(slave, 2220));

			// ポートが閉じていれば推定もサーボ切替もしない
			string[] alarms = null;
			// WhileClosed runs the presses with the port closed; the servo message stays "ON",
			// which shows the toggle did not happen.
			_fx.WhileClosed(() =>
			{
				vm.Buttom_InertiaEstimation.Execute(null);
				vm.Buttom_Servo.Execute(null);
				alarms = Alarms();
			});
			Assert.Equal(failed, vm.InertiaEstimationMsg);
			Assert.Equal("ステータス :  サーボON", vm.ServoMsg);
			Assert.Contains("E201", alarms);
		}

		[Fact]
		public void ServoGainsWrittenTestMoveRunAndSaved()
		{
			const int slave = 72;
			Axis(slave);
			var vm = new ServoAdjustmentVM();
			vm.PositionControlSelected = 1;		// I-PD
			// "High" response gives 30, 60 and 150 Hz; below, 2003 holds 300 while 2004 and 2006
			// hold 60 and 150.
			vm.ResponseSpeedSelected = 0;		// 応答性「高」: 30 / 60 / 150 Hz
			vm.Buttom_ConfigWrite.Execute(null);
			Assert.Equal("ステータス :  書き込み完了", vm.ConfigWriteMsg);
			Assert.True(_fx.Drive.GetCoil(slave, 0));
			Assert.Equal(new[] { 300, 60, 150, 10 }, new[] { 2003, 2004, 2006, 2009 }.Select(a => _fx.Drive.GetRegister(slave, a)));

			vm.Buttom_Servo.Execute(null);
			vm.Buttom_TestRun.Execute(null);
			Assert.Equal("ステータス :  簡易試運転 実行中", vm.TestRunMsg);
			// The test run moves 2202 to 30 and back to 0, and a second press stops it.
			Assert.True(DriveFixture.WaitFor(() => _fx.Drive.GetFloat(slave, 2202) == 30));	// 往路
			Assert.True(DriveFixture.WaitFor(() => _fx.Drive.GetFloat(slave, 2202) == 0));	// 復路
			vm.Buttom_TestRun.Execute(null);		// 止める
			Assert.True(DriveFixture.WaitFor(() => vm.TestRunMsg == "ステータス :  簡易試運転 完了"));

			vm.Buttom_Servo.Execute(null);
			vm.Buttom_Save.Execute(null);
			Assert.Equal(Saved, vm.SaveMsg);
		}

		[Fact]
		public void TestMoveAndConfigWriteRefused()
		{
			const int slave = 77;
			Axis(slave);
			var vm = new ServoAdjustmentVM();

			// サーボ OFF、速度制御モードでは試運転しない
			vm.Buttom_TestRun.Execute(null);
			Assert.Contains("E103", Alarms());
			// Setting 2001 to 2 puts the drive in speed-control mode, which refuses a test run
			// with E101 even with the servo on.
			_fx.Drive.SetRegister(slave, 2001, 2);
			vm.Buttom_Servo.Execute(null);
			vm.Buttom_TestRun.Execute(null);
			Assert.Contains("E101", Alarms());
			Assert.Equal(("ステータス :  -", false), (vm.TestRunMsg, vm.TestRunning));

			// ポートが閉じていれば書き込まない
			string[] alarms = null;
			_fx.WhileClosed(() =>
			{
				vm.Buttom_ConfigWrite.Execute(null);
				alarms = Alarms();
			});
			Assert.Equal("ステータス :  -", vm.ConfigWriteMsg);
			Assert.Contains("E201", alarms);
		}

		[Fact]
		public void SensorLogicAndOverTravelWrittenSavedAndReadBack()
		{
			const int slave = 73;
			int axis = Axis(slave);
			var vm = new SensorConfigVM();
			vm.HardwareOverTravelSelected = 0;
			vm.FlsSensorSelected = 4;		// B接点
			vm.RlsSensorSelected = 6;
			vm.DogSensorSelected = 2;
			vm.Buttom_SensorConfig.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => vm.SensorConfigMsg == Saved));

			var read = new[] { 2087, 2075, 2076, 2077 }.Select(a => new CommManage_RwParameter { Axis = axis, Address = a }).ToArray();
			Assert.Equal(CommManage_Result.Success, CommManage.GetInstance().CommandRead(read));
			// The read-back shows 2075 holds the dog selection 2 and 2076 and 2077 hold the FLS
			// and RLS selections 4 and 6.
			Assert.Equal(new double[] { 0, 2, 4, 6 }, read.Select(p => p.Data));
		}

		[Fact]
		public void PulseModeWrittenSavedResetAndReadBack()
		{
			const int slave = 74;
			int axis = Axis(slave);
			var vm = new ModeConfigVM();
			vm.ModeSelected = 3;		// パルス列指令 / 位置制御
			vm.PulseMethodSelected = 1;
			vm.PulseFilterEnable = true;
			vm.PulseFilter = 50;
			vm.PulseRatio = 1000;
			vm.Buttom_ModeConfig.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => vm.ModeConfigMsg == Saved));
			// 2086 holds the value written for the driver reset after saving.
			Assert.Equal(42241, _fx.Drive.GetRegister(slave, 2086));		// ドライバリセット

			var read = new[] { 2001, 2080, 2081, 2082, 2083 }.Select(a => new CommManage_RwParameter { Axis = axis, Address = a }).ToArray();
			Assert.Equal(CommManage_Result.Success, CommManage.GetInstance().CommandRead(read));
			// These mirror mode 3, pulse method 1, the filter enable as 1, filter 50 and ratio
			// 1000.
			Assert.Equal(new double[] { 3, 1, 1, 50, 1000 }, read.Select(p => p.Data));
		}

		[Fact]
		public void SpeedModeWritesTwoRegistersAndServoOnRefusesBothWindows()
		{
			const int slave = 78;
			int axis = Axis(slave);
			var mode = new ModeConfigVM();
			mode.ModeSelected = 1;		// Modbus指令 / 速度制御
			mode.Buttom_ModeConfig.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => mode.ModeConfigMsg == Saved));
			// Mode 1 writes both 2001 (as 2) and 2080 (as 0).
			Assert.Equal((2, 0), (_fx.Drive.GetRegister(slave, 2001), _fx.Drive.GetRegister(slave, 2080)));

			// サーボ ON のままでは書き込まない
			_fx.Drive.SetCoil(slave, 2, true);
			mode.ModeSelected = 0;
			mode.Buttom_ModeConfig.Execute(null);
			var sensor = new SensorConfigVM();
			sensor.DogSensorSelected = 2;
			sensor.Buttom_SensorConfig.Execute(null);
			Thread.Sleep(300);		// 書き込みは非同期：誤って書くならこの間に届く
			// Nothing was written: 2001 keeps the speed mode, 2075 is still 0, both messages stay
			// "-", and E102 is raised.
			Assert.Equal((2, 0), (_fx.Drive.GetRegister(slave, 2001), _fx.Drive.GetRegister(slave, 2075)));
			Assert.Equal(("ステータス :  -", "ステータス :  -"), (mode.ModeConfigMsg, sensor.SensorConfigMsg));
			Assert.Contains("E102", Alarms());
		}
	}
}
