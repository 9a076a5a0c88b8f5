using System;
using MotorSupport.MotorSelect;
using Xunit;

namespace MotorSupport.Tests
{
	/// <summary>
	/// J9: the motor selection computation, as the wizard pages call MotorSelectModel.
	/// </summary>
	public class MotorSelectTests
	{
		private readonly MotorSelectModel _model = MotorSelectModel.GetInstance();

		[Fact]
		public void RotaryReducerConditionsGiveTheMotorSideLoadAndProfile()
		{
			_model.SetMechanismType(MechanismType.RotaryReducer);
			var data = _model.GetMotorSelectDataRotaryReducer();
			data.rotaryReducer.roterInertia = 1;
			data.rotaryReducer.reducerInertia = 2;
			data.rotaryReducer.loadInertia.loadInertia = 5000;
			data.rotaryReducer.loadTorque.loadTorque = 5;
			data.rotaryReducer.gearRatio = 10;
			data.rotaryReducer.reducerEfficiency = 0.5;
			_model.SetMotorSelectData_RotaryReducer(data);
			data.operationCondituon.maxSpeed = 60;          // 出力軸 rpm
			data.operationCondituon.accelerationTime = 100; // ms
			data.operationCondituon.movement = 90;          // deg
			_model.SetMotorSelectDataRotaryReducer_OperationCondition(data);

			Assert.Equal(1 + 2 + 5000 / 100.0, _model.GetCalcResultAxisConversionInertia(), 9);
			Assert.Equal(600, _model.GetCalcResultMaxRpm(), 9);
			Assert.Equal(0.5, _model.GetCalcResultLoadTorque(), 9);
			double omega = 20 * Math.PI;                    // モータ最大角速度 rad/s
			double torque = (53 * 0.001 * omega / 100 + 0.5) / 0.5;
			Assert.Equal(torque, _model.GetCalcResultMaxTorqueWithLoad(), 9);
			Assert.Equal(2 * Math.PI * torque * 600 / 60, _model.GetCalcResultMaxoutput(), 9);

			// 台形：100ms で 60rpm、5π rad を 20π rad/s で移動して 250ms から減速
			var plot = _model.GetCalcMotorPlotDatas();
			Assert.Equal(new[] { 0, 100, 250, 350.0 }, plot.ConvertAll(p => Math.Round(p.x, 6)));
			Assert.Equal(new[] { 0, 60, 60, 0.0 }, plot.ConvertAll(p => Math.Round(p.speed, 6)));
		}
	}
}
