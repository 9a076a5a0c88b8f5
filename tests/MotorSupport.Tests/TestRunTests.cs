/*
 * Runs the test-run views (origin return, PTP moves, PTP block tables, speed command and the I/O
 * table) through their view models against the fixture's ServoDrive. Each test then checks the
 * registers, coils and special-data areas that were written, the status text, and the alarms
 * collected by AlarmManage. Every test begins with Start, which resets the project to one axis on
 * slave 1, turns the servo off and sets register 2001 to 3, which these tests treat as position
 * mode (2 as speed mode). Because every test here uses slave 1, values written by one test stay in
 * the drive for the next, so a test sets any value it later reads. Actions that run in the
 * background are awaited with DriveFixture.WaitFor.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.Param;
using MotorSupport.TestRun;
using Xunit;

namespace MotorSupport.Tests
{
	/// <summary>
	/// Tab 2: origin return, PTP moves, PTP block table, speed command and the I/O table,
	/// through their view models against the stand-in drive.
	/// </summary>
	[Collection("drive")]
	public class TestRunTests
	{
		private readonly DriveFixture _fx;
		/// <summary>
		/// xUnit passes in the one DriveFixture shared by the "drive" collection.
		/// </summary>
		public TestRunTests(DriveFixture fx) { _fx = fx; }

		/** @brief 軸 1（スレーブ 1）だけの新しいプロジェクト。ドライブはサーボOFF・位置モード */
		private void Start()
		{
			// The project singleton is reset, so axes from earlier tests are dropped.
			ParamManage.GetInstance().InitProject();
			DriveFixture.AddAxis(1);
			// Coil 2 is forced off so that each test begins servo off, whatever an earlier test
			// left behind.
			_fx.Drive.SetCoil(1, 2, false);
			_fx.Drive.SetRegister(1, 2001, 3);
		}

		/// <summary>
		/// Only the key numbers of the current alarm messages are returned, for Contains checks
		/// such as "E103".
		/// </summary>
		private static string[] Alarms() => AlarmManage.GetInstance().Make_AlarmMsg().Select(m => m.KeyNum).ToArray();

		[Fact]
		public void OriginReturnWritesItsSettingsRunsAndReadsTheOrigin()
		{
			Start();
			// With register 3002 at 450 the view model shows 45.0, as checked below.
			_fx.Drive.SetRegister(1, 3002, 450);   // 見つけた原点（1/10 単位）
			var vm = new OriginReturnTestVM();
			// The servo must be on before the origin return, or the run would be refused.
			vm.Buttom_Servo.Execute(null);
			Assert.Equal("ステータス :  サーボON", vm.ServoMsg);

			// 押し当て方式：電流制限と検出時間が有効になる
			vm.OriginReturnSelected = (int)OrgInsideParameter.OrgMethod.StopperPush;
			// Choosing stopper push turns on the current-limit and detection-time fields and
			// renames the location.
			Assert.True(vm.PushMethodEnable);
			Assert.Equal("ストッパ位置", vm.LocationName);
			// Direction -1 turns speed 30 into -30 at 2226.
			vm.OperationDirectionSelected = -1;
			vm.OperationSpeed = 30;
			vm.OperationOverDistance = 180;
			vm.CurrentLimitRatio = 40;
			vm.DetectedTime = 2.5;
			vm.DetectedRange = 7;
			vm.Buttom_OriginReturnTest.Execute(null);
			// The run is finished once it has stopped and the message no longer reads as running.
			Assert.True(DriveFixture.WaitFor(() => !vm.OriginReturnRunning && !vm.OriginReturnMsg.Contains("実行中")));

			Assert.Equal("ステータス :  原点復帰 完了", vm.OriginReturnMsg);
			Assert.Equal(45.0, vm.LocationInfo);
			// 2016 holds the chosen method, 2026 the over-distance, and 2068 and 2070 the current
			// limit and detection range.
			Assert.Equal(1, _fx.Drive.GetRegister(1, 2016));
			Assert.Equal(-30f, _fx.Drive.GetFloat(1, 2226));    // 逆転は負の速度
			Assert.Equal(180, _fx.Drive.GetRegister(1, 2026));
			Assert.Equal(40, _fx.Drive.GetRegister(1, 2068));
			Assert.Equal(25, _fx.Drive.GetRegister(1, 2069));   // 検出時間 ×10
			Assert.Equal(7, _fx.Drive.GetRegister(1, 2070));
			Assert.False(_fx.Drive.GetCoil(1, 3));              // 原点復帰指令は 0 に戻る
		}

		[Fact]
		public void PtpMovesReachAbsoluteAndRelativeTargetsAndServoOffRefuses()
		{
			Start();
			var vm = new PtpTestOperationVM();
			vm.Buttom_Servo.Execute(null);
			Assert.Equal("ステータス :  サーボON", vm.ServoMsg);
			// The maximum speed goes to float 2224 and the acceleration time to integer 2002, as
			// checked after the first move.
			vm.OperationMaxSpeed = 120;
			vm.OperationAccelerationTime = 40;

			// 絶対量 90 → 相対量 +30
			vm.DistanceDesignationSelected = 0;
			// Selection 0 is absolute: the target is 90 degrees.
			vm.OperationDistance = 90;
			vm.Buttom_PtpRun.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => !vm.PtpTestRunning));
			Assert.Equal("ステータス :  PTPテスト 完了", vm.PtpTestMsg);
			Assert.Equal(90, vm.EndLocation, 3);
			Assert.Equal(120f, _fx.Drive.GetFloat(1, 2224));
			Assert.Equal(40, _fx.Drive.GetRegister(1, 2002));

			// Selection 1 is relative: +30 from 90 gives 120.
			vm.DistanceDesignationSelected = 1;
			vm.OperationDistance = 30;
			vm.Buttom_PtpRun.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => !vm.PtpTestRunning));
			Assert.Equal("ステータス :  PTPテスト 完了", vm.PtpTestMsg);
			Assert.Equal(90, vm.StartLocation, 3);
			Assert.Equal(120, vm.EndLocation, 3);
			// 2202 holds the absolute target 120, so the relative distance is turned into a
			// position before it is written.
			Assert.Equal(120f, _fx.Drive.GetFloat(1, 2202));
			// ReadLocation reads the same 120 back through CommManage.
			Assert.Equal(CommManage_Result.Success, CommManage.GetInstance().ReadLocation(0, out double location));
			Assert.Equal(120, location, 3);

			// サーボOFF：表示が変わり、PTP は動かず E103
			vm.Buttom_Servo.Execute(null);
			Assert.Equal("ステータス :  サーボOFF", vm.ServoMsg);
			// With the servo off the move is refused at once: the run never starts, alarm E103 is
			// raised, and 2202 keeps 120.
			vm.Buttom_PtpRun.Execute(null);
			Assert.False(vm.PtpTestRunning);
			Assert.Equal("ステータス :  PTPテスト 失敗", vm.PtpTestMsg);
			Assert.Contains("E103", Alarms());
			Assert.Equal(120f, _fx.Drive.GetFloat(1, 2202));
		}

		/** @brief PtpBlock.csv を Shift-JIS で書く（手書きの形：各行はその行の列数だけ、軸名は最後の列まで） */
		private static string WritePtpBlock(params string[] rows)
		{
			// .NET offers the shift_jis code page only after this provider is registered.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			// A GUID in the name keeps table files from different tests or runs apart.
			string path = Path.Combine(Path.GetTempPath(), "PtpBlock-" + Guid.NewGuid().ToString("N") + ".csv");
			File.WriteAllLines(path, rows, Encoding.GetEncoding("shift_jis"));
			return path;
		}

		[Fact]
		public void PtpBlockTableLoadsAndRunsItsSequenceInOrderOnTwoAxes()
		{
			Start();
			DriveFixture.AddAxis(2);
			_fx.Drive.SetCoil(2, 2, false);
			string csv = WritePtpBlock(
				"Axis,",
				"モータ軸名,軸1,軸2",
				"機構選択,回転減速機,回転減速機",
				"Pattern,",
				"ラベル,軸名,移動量,最高速度,加速時間,待ち時間,移動量指定,位置決め完了",
				"A1,軸1,90,100,30,0,絶対値,〇",
				"A2,軸1,-30,50,20,10,相対値,〇",
				"B1,軸2,45,100,30,0,絶対値,×",
				"Sequence,",
				"動作選択,1回動作",
				"各軸動作の組み合わせ,軸1,軸2",
				"1,A1,B1",
				"2,A2,");
			var vm = new PtpBlockOperationVM();
			// The path is queued before the command, so the open dialog returns it.
			Microsoft.Win32.FileDialog.Next.Enqueue(csv);
			vm.Button_ReadCSV.Execute(null);
			Assert.Equal(csv, vm.CSVFileName);
			// The profile command is enabled once a table is loaded.
			Assert.True(vm.Button_Profile_Enable);

			vm.Button_Servo.Execute(null);
			Assert.True(vm.ServoOn);
			Assert.Equal("ステータス :  サーボON", vm.ServoMsg);
			// One servo command switches coil 2 on for both axes.
			Assert.True(_fx.Drive.GetCoil(1, 2) && _fx.Drive.GetCoil(2, 2));

			vm.Button_Profile.Execute(null);
			Assert.Single(vm.GraphModel.Series);

			vm.Button_PtpRun.Execute(null);
			// The running message is set before Execute returns; the end is detected when the
			// button text changes back.
			Assert.Equal("ステータス :  PTPブロック動作 実行中", vm.PtpBlockMsg);
			Assert.True(DriveFixture.WaitFor(() => vm.PtpBlockButtonText == "PTPブロック動作 実行"));
			Assert.Equal("ステータス :  PTPブロック動作 完了", vm.PtpBlockMsg);
			// 行 1（軸1 絶対 90）の後に行 2（相対 -30）：60。軸2 は行 1 の 45 のまま
			Assert.Equal(60f, _fx.Drive.GetFloat(1, 2202), 3);
			// Row A2's speed 50 and acceleration 20 were written last, so they remain at 2224 and
			// 2002.
			Assert.Equal(50f, _fx.Drive.GetFloat(1, 2224));
			Assert.Equal(20, _fx.Drive.GetRegister(1, 2002));
			// Axis 2 holds its row-1 target of 45, since row 2 has no entry for it.
			Assert.Equal(45f, _fx.Drive.GetFloat(2, 2202), 3);
			File.Delete(csv);

			// 2 行目以降も BUSY とアラームを 500 ms 毎に見る：長い 2 行目の途中のアラームでその場で止める
			csv = WritePtpBlock(
				"Axis,",
				"モータ軸名,軸1",
				"機構選択,回転減速機",
				"Pattern,",
				"ラベル,軸名,移動量,最高速度,加速時間,待ち時間,移動量指定,位置決め完了",
				"C1,軸1,10,100,30,2500,絶対値,〇",
				"C2,軸1,1800,60,30,0,絶対値,〇",
				"Sequence,",
				"動作選択,1回動作",
				"各軸動作の組み合わせ,軸1",
				"1,C1",
				"2,C2");
			Microsoft.Win32.FileDialog.Next.Enqueue(csv);
			vm.Button_ReadCSV.Execute(null);
			vm.Button_PtpRun.Execute(null);
			// A target of 1800 means row C2 has started, after C1's 2500 ms wait.
			Assert.True(DriveFixture.WaitFor(() => _fx.Drive.GetFloat(1, 2202) == 1800f));
			// Waiting 700 ms puts the alarm in the middle of row 2.
			Thread.Sleep(700);
			// Error code 8 goes into status bits 1004-1007, which the view model reads as an
			// alarm.
			_fx.Drive.SetErrorCode(1, 8);
			var alarmed = System.Diagnostics.Stopwatch.StartNew();
			Assert.True(DriveFixture.WaitFor(() => vm.PtpBlockButtonText == "PTPブロック動作 実行"));
			// The code is cleared at once so that later rows and tests do not see it.
			_fx.Drive.SetErrorCode(1, 0);
			// Stopping within 1500 ms allows a few 500 ms polls after the alarm.
			Assert.InRange(alarmed.ElapsedMilliseconds, 0, 1500);
			Assert.Equal("ステータス :  PTPブロック動作 異常終了", vm.PtpBlockMsg);
			File.Delete(csv);

			// 待ち時間中の停止：行の終わりで止まり、その結果が画面に届く
			csv = WritePtpBlock(
				"Axis,",
				"モータ軸名,軸1",
				"機構選択,回転減速機",
				"Pattern,",
				"ラベル,軸名,移動量,最高速度,加速時間,待ち時間,移動量指定,位置決め完了",
				"D1,軸1,5,100,30,2500,相対値,〇",
				"Sequence,",
				"動作選択,1回動作",
				"各軸動作の組み合わせ,軸1",
				"1,D1");
			// The current target is noted so that the relative +5 move can be detected.
			float from = _fx.Drive.GetFloat(1, 2202);
			Microsoft.Win32.FileDialog.Next.Enqueue(csv);
			vm.Button_ReadCSV.Execute(null);
			vm.Button_PtpRun.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => _fx.Drive.GetFloat(1, 2202) != from));
			// 500 ms falls inside D1's 2500 ms wait, so the stop arrives during the wait.
			Thread.Sleep(500);
			// Pressing run while a table is running stops it.
			vm.Button_PtpRun.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => vm.PtpBlockMsg == "ステータス :  Cancel"));
			File.Delete(csv);
		}

		[Fact]
		public void PtpBlockRunsATableWhoseAxisIsNotTheProjectsFirst()
		{
			Start();
			DriveFixture.AddAxis(2);
			_fx.Drive.SetCoil(2, 2, false);
			// Slave 1's target is set to 0, so any write to it would show.
			_fx.Drive.SetFloat(1, 2202, 0);
			string csv = WritePtpBlock(
				"Axis,",
				"モータ軸名,軸2",
				"機構選択,回転減速機",
				"Pattern,",
				"ラベル,軸名,移動量,最高速度,加速時間,待ち時間,移動量指定,位置決め完了",
				"B1,軸2,33,100,30,0,絶対値,〇",
				"Sequence,",
				"動作選択,1回動作",
				"各軸動作の組み合わせ,軸2",
				"1,B1");
			var vm = new PtpBlockOperationVM();
			Microsoft.Win32.FileDialog.Next.Enqueue(csv);
			vm.Button_ReadCSV.Execute(null);
			vm.Button_Servo.Execute(null);
			vm.Button_PtpRun.Execute(null);
			// 表の 1 番目の軸はプロジェクトの 2 番目（軸番号 1）
			Assert.True(DriveFixture.WaitFor(() => vm.PtpBlockButtonText == "PTPブロック動作 実行"));
			Assert.Equal("ステータス :  PTPブロック動作 完了", vm.PtpBlockMsg);
			// Only axis 2 moves, to 33; slave 1 stays at 0.
			Assert.Equal(33f, _fx.Drive.GetFloat(2, 2202), 3);
			Assert.Equal(0f, _fx.Drive.GetFloat(1, 2202));
			File.Delete(csv);
		}

		[Fact]
		public void PtpBlockMalformedRowsAreReported()
		{
			Start();
			// The model singleton is called directly here, so each error message can be checked.
			var model = PtpBlockOperationModel.GetInstance();
			string bad = WritePtpBlock(
				"Axis,",
				"モータ軸名,軸1",
				"機構選択,回転減速機",
				"Pattern,",
				"ラベル,軸名,移動量,最高速度,加速時間,待ち時間,移動量指定,位置決め完了",
				"A1,軸1,90,100,30,0,半分,〇");
			// "半分" is neither absolute nor relative, so loading fails with the message that names
			// label A1.
			Assert.Equal(PtpBlockOperationModel.PtpBlock_Result.Error, model.PtpBlockCSVReadFile(bad, out string msg));
			Assert.Equal("ラベル:A1の移動量指定方法には絶対値または相対値を記載してください", msg);
			// After a failed load no table counts as read.
			Assert.False(model.IsCSVRead());

			string unknownAxis = WritePtpBlock(
				"Axis,",
				"モータ軸名,軸9");
			Assert.Equal(PtpBlockOperationModel.PtpBlock_Result.Error, model.PtpBlockCSVReadFile(unknownAxis, out msg));
			Assert.Equal("軸名：軸9が存在しません。", msg);

			// 数値でない最高速度：読み込み失敗、途中の表は残さない
			string notNumber = WritePtpBlock(
				"Axis,",
				"モータ軸名,軸1",
				"機構選択,回転減速機",
				"Pattern,",
				"ラベル,軸名,移動量,最高速度,加速時間,待ち時間,移動量指定,位置決め完了",
				"A1,軸1,90,速い,30,0,絶対値,〇");
			Assert.Equal(PtpBlockOperationModel.PtpBlock_Result.Error, model.PtpBlockCSVReadFile(notNumber, out msg));
			Assert.False(model.IsCSVRead());

			// 機構選択の無い軸を動作の組み合わせに使う
			string noMechanism = WritePtpBlock(
				"Axis,",
				"モータ軸名,軸1",
				"Sequence,",
				"各軸動作の組み合わせ,軸1");
			// The axis has no mechanism row but is used in the sequence, so the load fails.
			Assert.Equal(PtpBlockOperationModel.PtpBlock_Result.Error, model.PtpBlockCSVReadFile(noMechanism, out msg));
			Assert.Equal("軸名：軸1に機構が記載されていません。", msg);
			File.Delete(bad);
			File.Delete(unknownAxis);
			File.Delete(notNumber);
			File.Delete(noMechanism);
		}

		[Fact]
		public void SpeedCommandRunsDetectedSpeedFollowsAndStopEndsIt()
		{
			Start();
			// 2001 = 2 puts the drive in speed mode for this test.
			_fx.Drive.SetRegister(1, 2001, 2);     // 速度モード
			var vm = new SpeedTestVM();
			vm.Buttom_Servo.Execute(null);
			vm.OperationSpeed = 150;
			vm.OperationAcceleration = 800;
			vm.Buttom_OperationSpeed.Execute(null);
			try
			{
				Assert.Equal("ステータス :  速度指令 実行中", vm.OperationMsg);
				// Writing 2206 sets the drive's speed, and its monitor turns that speed into the
				// detected value shown, which must reach 150.
				Assert.True(DriveFixture.WaitFor(() => Math.Abs(vm.DetectionSpeed - 150) < 0.01));
				Assert.Equal(3, _fx.Drive.GetRegister(1, 2067));
				// The acceleration 800 is written as a float to 2230.
				Assert.Equal(800f, _fx.Drive.GetFloat(1, 2230));
				// 実行中に頼まれた別のアクションは断られ、停止は速度指令に届いたまま
				CommManage_Result? other = null;
				// A PTP request while the speed command runs must come back as
				// ErrorAlreadyRunning.
				CommManage.GetInstance().CommandActionPtp(1, 10, r => other = r);
				Assert.True(DriveFixture.WaitFor(() => other == CommManage_Result.ErrorAlreadyRunning));
			}
			finally
			{
				// Stopping in finally keeps a failed assert from leaving the speed command
				// running, which would make later actions fail with ErrorAlreadyRunning.
				vm.Buttom_OperationStop.Execute(null);
				Assert.True(DriveFixture.WaitFor(() => vm.OperationMsg == "ステータス :  速度指令 停止"));
			}
			// Stopping writes 0 to 2206, and the detected speed drops to 0.
			Assert.Equal(0f, _fx.Drive.GetFloat(1, 2206));
			Assert.Equal(0, vm.DetectionSpeed);
		}

		[Fact]
		public void IoTableIsWrittenToTheDriveReadBackSavedLoadedAndKeptInTheProject()
		{
			Start();
			var paramManage = ParamManage.GetInstance();
			string project = Path.Combine(Path.GetTempPath(), "io-" + Guid.NewGuid().ToString("N") + ".json");
			string hrio = Path.ChangeExtension(project, ".hrio");
			// The project path is set so that a successful write also saves the table into the
			// project file.
			paramManage.ProjectFilePath = project;
			var vm = new IoTableConfigVM();
			vm.DataList[0].Position = 123.5;
			vm.DataList[0].Speed = 50;
			vm.DataList[0].AccelerationTime = 40;
			vm.DataList[0].WaitTime = 300;
			vm.DataList[0].NumNext = 1;
			vm.DataList[0].PositionMethod = 1;
			vm.DataList[1].Position = -20;
			vm.RecordNum = 3;

			vm.Buttom_DataWrite.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => vm.MsgDataWrite == "ステータス :  成功"));
			// The count 3 is stored at 0 of area 3; record 0 starts at 10 and record 1 at 20, so
			// record i starts at 10 + 10i.
			Assert.Equal(3, _fx.Drive.GetSpecial(1, 3, 0));
			Assert.Equal(123.5f, _fx.Drive.GetSpecialFloat(1, 3, 10));
			Assert.Equal(50f, _fx.Drive.GetSpecialFloat(1, 3, 12));
			Assert.Equal(new[] { 40, 300, 1 }, new[] { 14, 15, 16 }.Select(a => _fx.Drive.GetSpecial(1, 3, a)));
			Assert.Equal(1, _fx.Drive.GetSpecial(1, 3, 19));
			Assert.Equal(-20f, _fx.Drive.GetSpecialFloat(1, 3, 20));

			// 機器から読み戻すと表示が書いた値に戻る
			vm.DataList[0].Position = 0;
			vm.RecordNum = 7;
			// RecordNum is set to 7 and position 0 is changed before the read, so the read must
			// restore what the drive holds.
			vm.Buttom_DataRead.Execute(null);
			Assert.True(DriveFixture.WaitFor(() => vm.MsgDataRead == "ステータス :  成功"));
			Assert.Equal(3, vm.RecordNum);
			Assert.Equal(new[] { 123.5, -20, 90 }, vm.DataList.Take(3).Select(d => d.Position));
			Assert.Equal((50.0, 40, 300, 1, 1), (vm.DataList[0].Speed, vm.DataList[0].AccelerationTime, vm.DataList[0].WaitTime, vm.DataList[0].NumNext, vm.DataList[0].PositionMethod));
			// Only the first RecordNum rows are enabled.
			Assert.True(vm.DataList[2].IsEnable);
			Assert.False(vm.DataList[3].IsEnable);

			// .hrio に保存して読み込む
			Microsoft.Win32.FileDialog.Next.Enqueue(hrio);
			vm.Buttom_FileSave.Execute(null);
			Assert.Equal("ステータス :  成功", vm.MsgFileSave);
			vm.DataList[0].Position = 1;
			vm.RecordNum = 9;
			Microsoft.Win32.FileDialog.Next.Enqueue(hrio);
			// Loading the .hrio file restores both the count and the first position.
			vm.Buttom_FileLoad.Execute(null);
			Assert.Equal("ステータス :  成功", vm.MsgFileLoad);
			Assert.Equal(3, vm.RecordNum);
			Assert.Equal(123.5, vm.DataList[0].Position);

			// 書込み成功でプロジェクトに残り、保存されている
			Assert.True(paramManage.LoadProject(project));
			// The reloaded project file holds the table that was written.
			Assert.Equal(3, paramManage.IoTableInfo[0].RecordNum);
			Assert.Equal(123.5, paramManage.IoTableInfo[0].Data[0].Position);
			// The path is reset to "-" so that later tests do not save into the deleted file.
			paramManage.ProjectFilePath = "-";
			File.Delete(project);
			File.Delete(hrio);
		}

		[Fact]
		public void ActionsAreRefusedInTheWrongDriveState()
		{
			Start();
			// 位置モードでは速度指令は動かない（E101 モード不一致）
			var speed = new SpeedTestVM();
			speed.Buttom_OperationSpeed.Execute(null);
			// In position mode the speed command fails at once and raises E101.
			Assert.Equal("ステータス :  速度指令 失敗", speed.OperationMsg);
			Assert.False(speed.OperationRunning);
			Assert.Contains("E101", Alarms());

			// サーボON中は I/O テーブルを書かない（E102）
			_fx.Drive.SetCoil(1, 2, true);
			// 42 is a marker; it stays there only if the refused write sent nothing.
			_fx.Drive.SetSpecial(1, 3, 0, 42);
			var io = new IoTableConfigVM();
			io.RecordNum = 5;
			io.Buttom_DataWrite.Execute(null);
			// The pause gives any write in the background time to reach the drive before the
			// checks.
			Thread.Sleep(300);
			Assert.Contains("E102", Alarms());
			Assert.Equal(42, _fx.Drive.GetSpecial(1, 3, 0));
			// The write message never changes from "-".
			Assert.Equal("ステータス :  -", io.MsgDataWrite);

			// ポートが閉じていれば原点復帰は始まらない（E201）
			_fx.WhileClosed(() =>
			{
				var origin = new OriginReturnTestVM();
				origin.Buttom_OriginReturnTest.Execute(null);
				// With the port shut, the origin return does not start and E201 is raised.
				Assert.False(origin.OriginReturnRunning);
				Assert.Contains("E201", Alarms());
			});
		}
	}
}
