/*
 * Static entry points that forward plot requests to the shared calculation singleton and return
 * its speed-versus-time points.
 */
using System.Collections.Generic;

namespace MotorSupport.CalcMotor
{
	/// <summary>
	/// 計算結果を取得
	/// </summary>
	public static class CalcMotorProfile
	{
		/// <summary>
		/// The conversion inside brings the plateau speed back to maxSpeed itself; for example,
		/// maxSpeed 3000 gives a flat segment at 3000.
		/// </summary>
		public static List<CalcMotorPlotData> CalcRotaryReducer(double gearRatio, double maxSpeed, double accelerationTime, double distance)
		{
			var cm = CalcMotorSelect.GetInstance();
			return cm.CalcMotorPlotDatasRotaryReducer(gearRatio, maxSpeed, accelerationTime, distance);
		}
		/// <summary>
		/// Forwards to the pitch-free ball screw plot, so no pitch is taken and the plateau speed
		/// again equals maxSpeed.
		/// </summary>
		public static List<CalcMotorPlotData> CalcBallScew(double gearRatio, double maxSpeed, double accelerationTime, double distance)
		{
			var cm = CalcMotorSelect.GetInstance();
			return cm.CalcMotorPlotDatasBallScewWoPitch(gearRatio, maxSpeed, accelerationTime, distance);
		}
	}
}
