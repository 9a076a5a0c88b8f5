/*
 * Walks the motor configuration wizard's view models in page order, then the write progress view
 * model, against slaves 5 and 6 of the simulated drive. MotorConfigModel is a singleton the pages
 * share, so each page's Next leaves its choice there for the write. Building
 * MotorConfigWriteProgressVM in StartWrite starts the sequence, and WaitEnd polls until the close
 * button is enabled. The first test checks gear ratio, speed limit, special data, auto adjustment
 * and the saved project. The second test checks a closed port, a servo-on drive and a cancel, none
 * of which adds an axis.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.MotorConfig;
using MotorSupport.Param;
using Xunit;

namespace MotorSupport.Tests
{
	/// <summary>
	/// MotorConfig: the configuration chosen on the wizard pages is written to the drive by
	/// MotorConfigWriteProgressVM's sequence (initial parameters, special data, auto adjustment)
	/// and the axis is added to the project.
	/// </summary>
	[Collection("drive")]
	public class MotorConfigTests
	{
		private readonly DriveFixture _fx;
		private readonly MotorConfigModel _model = MotorConfigModel.GetInstance();
		public MotorConfigTests(DriveFixture fx) { _fx = fx; }

		/** @brief 書き込みページの「書き込み」と同じ呼び出しで進捗画面の VM を作る（作ると書き込みが始まる） */
		private MotorConfigWriteProgressVM StartWrite(int slave, string axisName)
		{
			_model.SetMotorConfigWriting(slave, axisName, (int)MotorConfig_Data.MotorConfigWriting_AdjustType.Execute);
			WindowManage.GetInstance().CloseAll_forMotorConfig();
			return new MotorConfigWriteProgressVM();
		}

		/** @brief 閉じるボタンが有効になるまで待つ（正常終了は 100% まで） */
		private static void WaitEnd(MotorConfigWriteProgressVM vm)
		{
			// The loop ends when close is enabled and either progress is 100 or the message is not
			// a normal end, so a success is not read early; it waits at most 400 × 50 ms = 20 s.
			for (int i = 0; i < 400 && !(vm.ButtonClose_IsEnable && (vm.WriteProgress == 100 || !vm.WriteMsg.EndsWith("正常終了"))); i++)
			{
				Thread.Sleep(50);
			}
			Assert.True(vm.ButtonClose_IsEnable);
		}

		[Fact]
		public void WizardChoiceIsWrittenAdjustedAndAddedAsAxis()
		{
			const int slave = 5;
			var paramManage = ParamManage.GetInstance();
			paramManage.InitProject();
			DriveFixture.AddAxis(1);                            // 既定の軸：通常モードでは新しい軸に置き換わる
			string oldProject = paramManage.ProjectFilePath;
			// The project is saved to a temp file so the real project path is untouched; the
			// finally deletes the file and restores the path.
			paramManage.ProjectFilePath = Path.Combine(Path.GetTempPath(), "motorconfig-" + Guid.NewGuid().ToString("N") + ".json");
			var drive = _fx.Drive;
			drive.SetSpecial(slave, 1, 3, 0);                   // 初期データで書き換わるはずの値
			drive.SetSpecial(slave, 3, 14, 0);
			try
			{
				var win = new MotorConfigMain();
				new MotorConfigMainVM(win);
				new MotorConfigPageTopVM().NewSetting.Execute(null);
				var motor = new MotorConfigMotorSettingVM();
				string motorName = motor.MotorSelected.MotorName;
				motor.Next.Execute(null);

				var mechanism = new MotorConfigMechanismSettingVM();
				var changed = new List<string>();
				mechanism.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
				mechanism.SelectType = mechanism.Type.Single(t => t.Type == MachineryType.BallScrew);
				// Choosing BallScrew raises exactly SelectType and then PitchEnable.
				Assert.Equal(new[] { "SelectType", "PitchEnable" }, changed);
				mechanism.GearRatioM = 2;
				mechanism.GearRatioN = 1;
				mechanism.Pitch = 10;
				mechanism.Next.Execute(null);

				var direction = new MotorConfigDirectionPositionSettingVM { NormalyRotate = false, ReverseRotate = true };
				direction.Next.Execute(null);
				// Each page's Next navigated to the following page, so the visited list is the
				// page list without its first page.
				Assert.Equal(MotorConfigPageManage.PageList.Skip(1), win.NavigationService.Visited);

				var vm = StartWrite(slave, "X軸");
				WaitEnd(vm);
				Assert.Equal(("初期設定 正常終了", true), (vm.WriteMsg, vm.WriteSuccess));

				// ギア比 2·360/(1·10) = 72、逆転で -72。最高速度 3000 は ⌈3000/72⌉ = 42
				Assert.Equal(-72f, drive.GetFloat(slave, 2210));
				Assert.Equal(42, drive.GetRegister(slave, 2025));
				// The sequence writes the initial values 8 and 30 over the zeros set before the
				// wizard ran.
				Assert.Equal((8, 30), (drive.GetSpecial(slave, 1, 3), drive.GetSpecial(slave, 3, 14)));
				// オートアジャストメント：モード 6（実行）で開始
				Assert.Equal(6, drive.GetRegister(slave, 0x082C));
				Assert.True(drive.GetCoil(slave, 7));

				// The default axis from AddAxis(1) was replaced, so exactly one axis remains.
				AxisParam axis = Assert.Single(paramManage.AxisInfo);
				Assert.Equal((slave, "X軸", motorName, MachineryType.BallScrew), (axis.SlaveAddress, axis.ShowName, axis.MotorName, axis.MachineryType));
				Assert.Contains("X軸", File.ReadAllText(paramManage.ProjectFilePath));
			}
			finally
			{
				File.Delete(paramManage.ProjectFilePath);
				paramManage.ProjectFilePath = oldProject;
			}
		}

		[Fact]
		public void StoppedSequenceShowsItsErrorAndAddsNoAxis()
		{
			const int slave = 6;
			var paramManage = ParamManage.GetInstance();
			paramManage.InitProject();
			new MotorConfigMainVM(new MotorConfigMain());
			new MotorConfigMotorSettingVM();                    // 先頭のモータを選ぶ

			// ポートが閉じている
			MotorConfigWriteProgressVM vm = null;
			_fx.WhileClosed(() =>
			{
				vm = StartWrite(slave, "X軸");
				WaitEnd(vm);
			});
			// The guide shows the CommModbus result name of the failed exchange.
			Assert.Equal(("パラメータ書き込み 失敗", "エラー：ErrorClosed", false), (vm.WriteMsg, vm.WriteGuide, vm.WriteSuccess));
			Assert.Empty(paramManage.AxisInfo);

			// サーボ ON のドライブは初期化済みとして何も書かない
			_fx.Drive.SetCoil(slave, 2, true);
			_fx.Drive.SetSpecial(slave, 3, 14, 0);
			vm = StartWrite(slave, "X軸");
			WaitEnd(vm);
			_fx.Drive.SetCoil(slave, 2, false);
			Assert.Equal(("パラメータ書き込み 失敗", "エラー：ErrorCommunication"), (vm.WriteMsg, vm.WriteGuide));
			Assert.Equal(0, _fx.Drive.GetSpecial(slave, 3, 14));
			Assert.Empty(paramManage.AxisInfo);

			// 中止ボタン（書き込みが始まってから。始まる前の中止は途中の表示まで「中止」にする）
			vm = StartWrite(slave, "X軸");
			// This waits up to about 1000 × 1 ms until progress reaches 5, so the cancel comes
			// after writing has begun.
			for (int i = 0; i < 1000 && vm.WriteProgress < 5; i++)
			{
				Thread.Sleep(1);
			}
			vm.Buttom_Cancel.Execute(null);
			WaitEnd(vm);
			Assert.Equal(("初期設定 中止", false), (vm.WriteMsg, vm.WriteSuccess));
			Assert.Empty(paramManage.AxisInfo);
		}
	}
}
