/*
 * Drives the motor-selection wizard end to end. It creates page view models in the order a user
 * would and executes their commands, while the singleton MotorSelectModel carries data from one
 * page to the next. Each test registers a fresh MotorSelectMain window before any page is built,
 * so its NavigationService records the pages reached and its Closed flag shows whether Quit ended
 * the wizard. File dialogs return the paths queued in FileDialog.Next, and message boxes return
 * MessageBox.Answer. Results are checked against hand-derived trapezoid profiles and torque
 * formulas, and saved files are reopened under a different mechanism type to show that the file
 * decides the mechanism.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using MotorSupport.MotorSelect;
using MotorSupport.Param;
using OxyPlot;
using OxyPlot.Series;
using Xunit;

namespace MotorSupport.Tests
{
	/// <summary>
	/// MotorSelect wizard: mechanism, conditions through the calculator dialogs, operation
	/// conditions and profile plot, motor choice, save and load, through the page view models.
	/// </summary>
	public class MotorSelectWizardTests
	{
		/// <summary>
		/// This singleton is shared by every test in the class, so a test that depends on the
		/// mechanism type sets it itself rather than relying on what an earlier test left.
		/// </summary>
		private readonly MotorSelectModel _model = MotorSelectModel.GetInstance();
		private readonly MotorSelectMain _win = new MotorSelectMain();
		/// <summary>
		/// A fresh GUID per test instance keeps tests from reading each other's saved file, and
		/// each test that writes the file deletes it after loading.
		/// </summary>
		private readonly string _file = Path.Combine(Path.GetTempPath(), "MotorSelectInfo-" + Guid.NewGuid().ToString("N") + ".json");

		public MotorSelectWizardTests()
		{
			// MotorSelectMainVM と同じく、ページより先に窓を登録する
			MotorSelectPageManage.mainWin = _win;
			// This drops any path an earlier test queued but never consumed, so an empty queue
			// means the next file dialog returns nothing, which the cancelled open in the last
			// test relies on.
			Microsoft.Win32.FileDialog.Next.Clear();
		}

		/// <summary>
		/// Reads the only series of the plot, since Single throws if there are more. It rounds each
		/// point to six decimals so millisecond and speed values compare exactly against literal
		/// arrays.
		/// </summary>
		private static double[][] Points(PlotModel model) =>
			((LineSeries)model.Series.Single()).Points.Select(p => new[] { Math.Round(p.X, 6), Math.Round(p.Y, 6) }).ToArray();

		[Fact]
		public void RotaryReducerWizardChoosesSavesAndLoads()
		{
			// NewSetting and RotaryReducer each navigate, which is why pages[1] and pages[2] head
			// the Visited list checked below.
			new MotorSelectPageTopVM().NewSetting.Execute(null);
			new MotorSelectPageMechanismVM().RotaryReducer.Execute(null);
			var condition = new MotorSelectPageRotaryReducerConditionVM();

			// 負荷イナーシャ計算：中空円筒の外径・内径は開き直しても同じ欄に出る
			var cylinder = new CalcRotaryReducerLoadInertiaVM { CylinderChecked = true };
			cylinder.Param1TextBox = 250;
			cylinder.Param2TextBox = 90;
			// A new view model for the same shape shows the values again, so they are held outside
			// the view model instance.
			cylinder = new CalcRotaryReducerLoadInertiaVM { CylinderChecked = true };
			Assert.Equal((250.0, 90.0), (cylinder.Param1TextBox, cylinder.Param2TextBox));

			// 負荷イナーシャ計算：直方体 60×120 mm, 10 kg → 10·(60²+120²)/12
			MotorSelectPageManage.calcRotaryReducerLoadInertia = new CalcRotaryReducerLoadInertia();
			var inertia = new CalcRotaryReducerLoadInertiaVM { CubeChecked = true };
			inertia.Param1TextBox = 60;
			inertia.Param2TextBox = 120;
			inertia.Param3TextBox = 10;
			inertia.Apply.Execute(null);
			// Apply writes into the condition page's data: 10 × (60² + 120²) / 12 = 10 × 18000 /
			// 12 = 15000. It also closes the dialog registered in MotorSelectPageManage.
			Assert.Equal(15000, condition.LoadInertia, 9);
			Assert.True(MotorSelectPageManage.calcRotaryReducerLoadInertia.Closed);

			// 負荷トルク計算：摩擦 50 N, 直径 200 mm → 5 Nm
			MotorSelectPageManage.CalcRotaryReducerLoadTorque = new CalcRotaryReducerLoadTorque();
			var torque = new CalcRotaryReducerLoadTorqueVM { Diameter = 200, Friction = 50 };
			torque.Apply.Execute(null);
			Assert.Equal(5, condition.LoadTorque, 9);

			BriefMotorInfo motor = ParamManage.GetInstance().LineupMotor.BriefMotors[0];
			condition.GearRatio = 5;
			condition.ReducerEfficiency = 0.8;
			condition.ReducerInertia = 10;
			// The rotor inertia is copied from the first lineup motor, so the motor chosen later
			// and the expected inertia sum use the same figure.
			condition.RoterInertia = motor.RotorInertia;
			condition.Next.Execute(null);

			// 運転条件：出力軸 120 rpm, 50 ms, 180 度 → モータ 20π rad/s で 5π rad、250 ms から減速
			var operation = new MotorSelectPageOperationConditionVM();
			Assert.Equal(("[RPM]", "[度]"), (operation.MaxSpeedUnit, operation.MovementUnit));
			operation.MaxSpeed = 120;
			operation.AccelerationTime = 50;
			operation.Movement = 180;
			operation.Apply.Execute(null);
			// 120 rpm at the output shaft is 720 °/s, and 180 ° equals 720 × (T − 50 ms) only when
			// T = 300 ms. So the speed ramps over 0–50 ms, holds to 250 ms and falls to 0 at 300
			// ms, plotted in output-shaft rpm.
			Assert.Equal(new[] { new[] { 0, 0.0 }, new[] { 50, 120.0 }, new[] { 250, 120.0 }, new[] { 300, 0.0 } }, Points(operation.GraphModel));
			operation.Next.Execute(null);

			var choice = new MotorSelectPageMotorChoiceVM();
			// The reflected inertia is the rotor inertia plus reducer 10 plus load 15000 divided
			// by the gear ratio squared (25), which is rotor + 610.
			Assert.Equal(motor.RotorInertia + 10 + 15000 / 25.0, choice.AxisConversionInertia, 9);
			// The motor speed is 120 rpm × 5 = 600 rpm.
			Assert.Equal(600, choice.MaximumSpeed, 9);
			// The 5 Nm load torque is divided by the ratio 5; efficiency enters MaxTorque below,
			// not this value.
			Assert.Equal(1, choice.LoadTorque, 9);
			// The acceleration term is inertia × 0.001 × 20π rad/s ÷ 50 ms, where 20π rad/s is the
			// 600 rpm motor speed. The 1 Nm load torque is added, and the sum is divided by
			// efficiency 0.8.
			double maxTorque = (choice.AxisConversionInertia * 0.001 * 20 * Math.PI / 50 + 1) / 0.8;
			Assert.Equal(maxTorque, choice.MaxTorque, 9);
			// Peak output is torque times angular speed, with 2π × 600 / 60 = 20π rad/s.
			Assert.Equal(2 * Math.PI * maxTorque * 600 / 60, choice.MaxOutput, 9);
			Assert.Equal(50, choice.AccelerationTime);
			Assert.Equal((motor.ShowName, motor.RotorInertia, motor.RatedTorque), (choice.MotorSelected.MotorName, choice.MotorSelected.Inertia, choice.MotorSelected.Torque));
			var pages = MotorSelectPageManage.PageList;
			// pages[3] is absent because the ball screw condition page is never reached on this
			// path.
			Assert.Equal(new[] { pages[1], pages[2], pages[4], pages[5] }, _win.NavigationService.Visited);

			// 保存前の終了は確認し、「いいえ」なら閉じない。保存後は確認なしで閉じる
			MessageBox.Answer = MessageBoxResult.No;
			choice.Quit.Execute(null);
			MessageBox.Answer = MessageBoxResult.Yes;
			Assert.False(_win.Closed);
			Microsoft.Win32.FileDialog.Next.Enqueue(_file);
			choice.Save.Execute(null);
			// Answer is already Yes, so Closed alone would not prove there was no prompt; the
			// unchanged Shown count is what shows a saved state closes without asking.
			int asked = MessageBox.Shown.Count;
			choice.Quit.Execute(null);
			Assert.True(_win.Closed);
			Assert.Equal(asked, MessageBox.Shown.Count);

			// 読み込み：別の機構にしてからファイルを開くと、回転減速機の条件ページへ戻り結果も同じ
			_model.SetMechanismType(MechanismType.BallScrew);
			Microsoft.Win32.FileDialog.Next.Enqueue(_file);
			new MotorSelectPageTopVM().FileOpen.Execute(null);
			File.Delete(_file);
			Assert.Equal(pages[2], _win.NavigationService.Visited.Last());
			var loaded = new MotorSelectPageMotorChoiceVM();
			// A new choice view model recomputes from the loaded data, so matching the earlier
			// values shows the inputs behind these results were saved.
			Assert.Equal((choice.AxisConversionInertia, choice.MaxTorque, choice.MaxOutput, 50.0), (loaded.AxisConversionInertia, loaded.MaxTorque, loaded.MaxOutput, loaded.AccelerationTime));
		}

		[Fact]
		public void BallScrewWizardComputesAndItsFileLoadsAsBallScrew()
		{
			new MotorSelectPageMechanismVM().SelectBallScrew.Execute(null);
			var condition = new MotorSelectPageBallScrewConditionVM();

			// ねじイナーシャ計算：直径 20 mm, 長さ 500 mm, 密度 7850 → π/32·7850·500·20⁴/1e9
			MotorSelectPageManage.CalcBallScrewInertia = new CalcBallScrewInertia();
			var screw = new CalcBallScrewInertiaVM { Diameter = 20, Length = 500, Density = 7850 };
			screw.Apply.Execute(null);
			// 20⁴ = 160000, and 7850 × 500 × 160000 / 1e9 = 628, so the expected screw inertia is
			// π/32 × 628.
			double screwInertia = Math.PI / 32 * 628;
			Assert.Equal(screwInertia, condition.BallScrewInertia, 9);

			condition.LoadMass = 8;
			condition.TableMass = 2;
			condition.Friction = 10;
			condition.GearRatio = 1;
			condition.ReducerInertia = 0;
			condition.RoterInertia = 34;
			condition.BallScrewPitch = 10;
			condition.BallScrewEfficiency = 0.9;
			// The load and table masses sum to the 10 kg the screw moves. Gear ratio 1 and zero
			// reducer inertia leave only the rotor, screw and mass terms.
			condition.Next.Execute(null);

			// 100 mm/s, 50 ms, 20 mm：ピッチ 10 mm → モータ 20π rad/s, 4π rad、200 ms から減速
			var operation = new MotorSelectPageOperationConditionVM();
			Assert.Equal(("[mm/s]", "[mm]"), (operation.MaxSpeedUnit, operation.MovementUnit));
			operation.MaxSpeed = 100;
			operation.AccelerationTime = 50;
			operation.Movement = 20;
			operation.Apply.Execute(null);
			// Pitch 10 mm turns 100 mm/s into 10 rev/s (600 rpm). 20 mm at 100 mm/s needs T − 50
			// ms = 200 ms, so the points fall at 0, 50, 200 and 250 ms, plotted in mm/s.
			Assert.Equal(new[] { new[] { 0, 0.0 }, new[] { 50, 100.0 }, new[] { 200, 100.0 }, new[] { 250, 0.0 } }, Points(operation.GraphModel));
			operation.Next.Execute(null);

			var choice = new MotorSelectPageMotorChoiceVM();
			double lead = 0.01 / (2 * Math.PI);                      // m/rad
			// The 10 kg linear mass reflects as mass × lead², and the 1e6 factor puts it in the
			// same unit as the rotor inertia 34.
			double inertia = 34 + screwInertia + 10 * lead * lead * 1e6;
			Assert.Equal(inertia, choice.AxisConversionInertia, 9);
			Assert.Equal(600, choice.MaximumSpeed, 9);
			// The load torque is friction 10 N times lead; efficiency 0.9 appears only in the
			// MaxTorque check below.
			Assert.Equal(10 * lead, choice.LoadTorque, 9);
			Assert.Equal((inertia * 0.001 * 20 * Math.PI / 50 + 10 * lead) / 0.9, choice.MaxTorque, 9);

			// ボールねじのファイルは回転減速機の型で一度読まれても、ボールねじとして戻る
			Microsoft.Win32.FileDialog.Next.Enqueue(_file);
			choice.Save.Execute(null);
			_model.SetMechanismType(MechanismType.RotaryReducer);
			Microsoft.Win32.FileDialog.Next.Enqueue(_file);
			new MotorSelectPageTopVM().FileOpen.Execute(null);
			File.Delete(_file);
			// pages[3] is the ball screw condition page, reached because the file's mechanism type
			// wins over the rotary reducer set just before the open.
			Assert.Equal(MotorSelectPageManage.PageList[3], _win.NavigationService.Visited.Last());
			Assert.Equal(MechanismType.BallScrew, _model.GetMechanismType());
			Assert.Equal(choice.MaxTorque, new MotorSelectPageMotorChoiceVM().MaxTorque, 9);
		}

		[Fact]
		public void UnreadableOrCancelledFileOpenStaysOnTopAndKeepsTheData()
		{
			// The mechanism is set explicitly because the singleton may still hold ball screw from
			// another test.
			_model.SetMechanismType(MechanismType.RotaryReducer);
			var data = _model.GetMotorSelectDataRotaryReducer();
			File.WriteAllText(_file, "not a MotorSelectInfo");
			Microsoft.Win32.FileDialog.Next.Enqueue(_file);
			new MotorSelectPageTopVM().FileOpen.Execute(null);
			File.Delete(_file);
			// Nothing is queued now, so this dialog returns no path.
			new MotorSelectPageTopVM().FileOpen.Execute(null);   // 取消

			Assert.Empty(_win.NavigationService.Visited);
			// Same checks reference identity, so neither failed open may even replace the data
			// object.
			Assert.Same(data, _model.GetMotorSelectDataRotaryReducer());
			Assert.Equal(MechanismType.RotaryReducer, _model.GetMechanismType());
		}
	}
}
