using System;
using System.Collections.Generic;

namespace MotorSupport.CalcMotor
{
	/// <summary>
	/// 計算とグラフ作成用のクラス
	/// </summary>
	internal class CalcMotorSelect
	{	
		/// <summary>
		/// シングルトンにする
		/// </summary>
		private static readonly CalcMotorSelect _instance = new CalcMotorSelect();
		public static CalcMotorSelect GetInstance()
		{
			return _instance;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CalcMotorSelect()
		{

		}

		/// <summary>
		/// モータの慣性モーメント計算｜Z軸：円柱の中心
		/// </summary>
		/// <param name="weight">重量</param>
		/// <param name="diameter">直径</param>
		/// <returns></returns>
		public double CalcMotorInertiaColumn(double weight, double diameter)
		{
			// Solid cylinder about its axis: J = m·D²/8. Example: 2 and 0.1 give 0.0025.
			double inertia = (weight * diameter * diameter) / 8;

			return inertia;
		}


		/// <summary>
		/// モータの慣性モーメント計算｜Z軸：円柱の断面の重心
		/// </summary>
		/// <param name="weight">重量</param>
		/// <param name="innerDiameter">断面の穴の直径</param>
		/// <param name="outerDiamenter">断面の外側直径</param>
		/// <returns></returns>
		public double CalcMotorInertiaCylinder(double weight, double innerDiameter, double outerDiamenter)
		{
			// Hollow cylinder: J = m·(Di² + Do²)/8. Example: 2, 0.05, 0.1 give 0.003125.
			double inertia = (weight * (innerDiameter * innerDiameter + outerDiamenter * outerDiamenter)) / 8;

			return inertia;
		}

		/// <summary>
		/// モータの慣性モーメント計算｜Z軸：直方体の断面の重心
		/// </summary>
		/// <param name="weight">重量</param>
		/// <param name="height">直方体の四角の高さ</param>
		/// <param name="width">直方体の四角の幅</param>
		public double CalcMotorInertiaCube(double weight, double height, double width)
		{
			// Rectangular block about the center of its cross-section: J = m·(h² + w²)/12.
			// Example: 12, 1, 2 give 5.
			double inertia = weight * (height * height + width * width) / 12;

			return inertia;
		}
		
		/// <summary>
		/// モータのトルク計算
		/// </summary>
		/// <param name="friction">摩擦力</param>
		/// <param name="diameter">プーリー直径</param>
		public double CalcMotorTorque(double friction, double diameter)
		{
			// The diameter is divided by 1000 before use, so it is given in mm; torque is force
			// times radius. Example: 100 and 50 give 2.5.
			double torque = friction * (diameter / 1000) / 2;

			return torque;
		}
		
		/// <summary>
		/// ボールねじのイナーシャ計算
		/// </summary>
		/// <param name="diameter">ボールねじ直径</param>
		/// <param name="length">ボールねじ長さ</param>
		/// <param name="density">ボールねじ比重</param>
		/// <returns></returns>
		public double CalcBallScrewInertia(double diameter, double length, double density)
		{
			// Solid shaft: J = π/32·ρ·L·D⁴, with /1e9 rescaling the length and diameter units.
			double inertia = (Math.PI / 32) * density * length * Math.Pow(diameter, 4) / 1e9;
			
			return inertia;
		}

		/// <summary>
		/// 回転系の軸変換イナーシャを計算
		/// </summary>
		/// <param name="rotorInertia"></param>
		/// <param name="reducerInertia"></param>
		/// <param name="gearRatio"></param>
		/// <param name="loadInertia"></param>
		/// <returns></returns>
		public double CalcAxisConversionInertiaRotaryReducer(double rotorInertia, double reducerInertia, double gearRatio, double loadInertia)
		{
			// Load inertia is reflected to the motor side by dividing by the square of the gear
			// ratio; rotor and reducer inertia are added unchanged. A gear ratio of zero gives
			// infinity.
			double inertia = rotorInertia + reducerInertia + loadInertia/(gearRatio*gearRatio);

			return inertia;
		}

		/// <summary>
		/// 回転系の最大回転数
		/// </summary>
		/// <param name="gearRatio"></param>
		/// <param name="maxspeed"></param>
		/// <returns></returns>
		public double CalcMaxRpmRotaryReducer(double gearRatio, double maxspeed)
		{
			double angular = CalcMotorMaxSpeedRotaryReducer(gearRatio, maxspeed);
			// Converts rad/s back to rpm. Example: 2π rad/s gives 60.
			double speed = (angular * 60) / (2.0 * Math.PI);

			return speed;
		}

		/// <summary>
		/// 回転系の負荷トルクの計算
		/// </summary>
		/// <param name="gearRatio"></param>
		/// <param name="loadTorque"></param>
		/// <returns></returns>
		public double CalcLoadTorqueRotaryReducer(double gearRatio, double loadTorque)
		{
			// Load torque is reflected to the motor by dividing by the gear ratio.
			double torque = loadTorque / gearRatio;

			return torque;
		}

		/// <summary>
		/// 回転系のモータ最大角速度計算
		/// </summary>
		/// <param name="gearRatio"></param>
		/// <param name="maxspeed"></param>
		/// <returns></returns>
		public double CalcMotorMaxSpeedRotaryReducer(double gearRatio, double maxspeed)
		{
			// Output rpm times gear ratio gives motor rad/s. Example: 60 and ratio 10 give 20π,
			// about 62.83.
			double angular = maxspeed * 2.0 * Math.PI * gearRatio / 60.0;

			return angular;
		}

		/// <summary>
		/// 回転系のモータトルクを計算
		/// </summary>
		/// <param name="rotorInertia"></param>
		/// <param name="reducerInertia"></param>
		/// <param name="gearRatio"></param>
		/// <param name="maxspeed"></param>
		/// <param name="accelerationTime"></param>
		/// <param name="loadInertia"></param>
		/// <returns></returns>
		public double CalcMotorTorqueRotaryReducer(double rotorInertia, double reducerInertia, double gearRatio, double maxspeed, double accelerationTime, double loadInertia)
		{
			double axisConversion = CalcAxisConversionInertiaRotaryReducer(rotorInertia, reducerInertia, gearRatio, loadInertia);
			double angularSpeed = CalcMotorMaxSpeedRotaryReducer(gearRatio, maxspeed);
			// The inertia is scaled by 0.001, then the result is divided by the acceleration time.
			double torque = axisConversion * 0.001 * angularSpeed / accelerationTime;

			return torque;
		}

		/// <summary>
		/// 回転系の必要最大トルク
		/// </summary>
		/// <param name="rotorInertia"></param>
		/// <param name="reducerInertia"></param>
		/// <param name="gearRatio"></param>
		/// <param name="maxspeed"></param>
		/// <param name="accelerationTime"></param>
		/// <param name="loadInertia"></param>
		/// <param name="loadTorque"></param>
		/// <returns></returns>
		public double CalcMaxTorqueRotaryReducer(double rotorInertia, double reducerInertia, double gearRatio, double maxspeed, double accelerationTime, double loadInertia, double loadTorque)
		{
			double torque1 = CalcMotorTorqueRotaryReducer(rotorInertia, reducerInertia, gearRatio, maxspeed, accelerationTime, loadInertia);
			double torque2 = CalcLoadTorqueRotaryReducer(gearRatio, loadTorque);
			double torque = torque1 + torque2;

			return torque;
		}

		/// <summary>
		/// 回転系の最大トルク計算
		/// </summary>
		/// <param name="rotorInertia"></param>
		/// <param name="reducerInertia"></param>
		/// <param name="gearRatio"></param>
		/// <param name="maxspeed"></param>
		/// <param name="reducerEfficiency"></param>
		/// <param name="accelerationTime"></param>
		/// <param name="loadInertia"></param>
		/// <param name="loadTorque"></param>
		/// <returns></returns>
		public double CalcMaxTorqueWithLoadRotaryReducer(double rotorInertia, double reducerInertia, double gearRatio, double maxspeed, double reducerEfficiency, double accelerationTime, double loadInertia, double loadTorque)
		{
			double torque = CalcMaxTorqueRotaryReducer(rotorInertia, reducerInertia, gearRatio, maxspeed, accelerationTime, loadInertia, loadTorque);
			// The reducer efficiency is a fraction; values below 1 raise the required torque, and
			// zero gives infinity.
			double torqueWithLoad = torque / reducerEfficiency;

			return torqueWithLoad;
		}

		/// <summary>
		/// 回転系の最大出力計算
		/// </summary>
		/// <param name="rotorInertia"></param>
		/// <param name="reducerInertia"></param>
		/// <param name="gearRatio"></param>
		/// <param name="maxspeed"></param>
		/// <param name="reduceEfficiency"></param>
		/// <param name="accelerationTime"></param>
		/// <param name="loadInertia"></param>
		/// <param name="loadTorque"></param>
		/// <returns></returns>
		public double CalcMaxOutputRotaryReducer(double rotorInertia, double reducerInertia, double gearRatio, double maxspeed, double reduceEfficiency, double accelerationTime, double loadInertia, double loadTorque)
		{
			double torque = CalcMaxTorqueWithLoadRotaryReducer(rotorInertia, reducerInertia, gearRatio, maxspeed, reduceEfficiency, accelerationTime, loadInertia, loadTorque);
			double rpm = CalcMaxRpmRotaryReducer(gearRatio, maxspeed);
			// Power P = 2π·T·n/60, with n in rpm.
			double output = 2.0 * Math.PI * torque * rpm / 60.0;

			return output;
		}

		/// <summary>
		/// 回転系のモータ移動距離計算
		/// </summary>
		/// <param name="gearRatio"></param>
		/// <param name="movement"></param>
		/// <returns></returns>
		public double CalcMotorMovementRotaryReducer(double gearRatio, double movement)
		{
			// Output degrees times gear ratio gives motor radians. Example: 180 and ratio 2 give
			// 2π.
			double distanceTmp = movement * gearRatio * Math.PI / 180.0;

			return distanceTmp;
		}

		/// <summary>
		/// 回転系の最大角加速度
		/// </summary>
		/// <param name="gearRatio"></param>
		/// <param name="maxspeed"></param>
		/// <param name="accelerationTime"></param>
		/// <returns></returns>
		public double CalcAngularAccelerationRotaryReducer(double gearRatio, double maxspeed, double accelerationTime)
		{
			double angulurMax = CalcMotorMaxSpeedRotaryReducer(gearRatio, maxspeed);
			// The ×1000 means accelerationTime is in milliseconds. Example: 100 rad/s over 50 ms
			// gives 2000 rad/s².
			double angularAcceleration = angulurMax * 1000 / accelerationTime;

			return angularAcceleration;
		}

		/// <summary>
		/// 回転系のプロット値を計算
		/// </summary>
		/// <param name="gearRatio"></param>
		/// <param name="maxspeed"></param>
		/// <param name="accelerationTime"></param>
		/// <param name="movement"></param>
		/// <returns></returns>
		public List<CalcMotorPlotData> CalcMotorPlotDatasRotaryReducer(double gearRatio, double maxspeed, double accelerationTime, double movement)
		{
			double angurarMax = CalcMotorMaxSpeedRotaryReducer(gearRatio, maxspeed);
			double distance = CalcMotorMovementRotaryReducer(gearRatio, movement);
			double angularAcceleration = CalcAngularAccelerationRotaryReducer(gearRatio, maxspeed, accelerationTime);

			var datas = CalcMotorPlotDatas(distance, angurarMax, accelerationTime, angularAcceleration);

			foreach (var data in datas)
			{
				// Converts motor rad/s back to output rpm: ×60/(2π), then ÷ the gear ratio.
				data.speed = data.speed * 30 / (gearRatio * Math.PI);       // (2π Rev)/(min) to (60/2π) min-1
			}


			return datas;
		}


		/// <summary>
		/// ボールねじの減速比計算
		/// </summary>
		/// <param name="pitch"></param>
		/// <returns></returns>
		public double CalcReduceRatioBallScrew(double pitch)
		{
			// Lead in mm becomes metres moved per radian. Example: a 10 mm pitch gives about
			// 0.0015915.
			double ratio = (pitch / 1000) / (2.0 * Math.PI);

			return ratio;
		}

		/// <summary>
		/// ボールねじの負荷イナーシャ計算
		/// </summary>
		/// <param name="tableWeight"></param>
		/// <param name="loadWeight"></param>
		/// <param name="pitch"></param>
		/// <returns></returns>
		public double CalcLoadInertiaBallScrew(double tableWeight, double loadWeight, double pitch)
		{
			double weightAll = tableWeight + loadWeight;
			double reduceRatio = CalcReduceRatioBallScrew(pitch);
			// Linear mass reflected to the screw as m·r², where r is metres per radian; ×1e6
			// scales it to the inertia unit used by the other terms.
			double loadInertia = (weightAll * reduceRatio * reduceRatio) * 1000 * 1000;

			return loadInertia;
		}

		/// <summary>
		/// ボールねじの軸変換イナーシャ計算
		/// </summary>
		/// <param name="tableWeight"></param>
		/// <param name="loadWeight"></param>
		/// <param name="pitch"></param>
		/// <param name="rotorInertia"></param>
		/// <param name="reducerInertia"></param>
		/// <param name="ballScrewInertia"></param>
		/// <param name="gearRatio"></param>
		/// <returns></returns>
		public double CalcAxisConversionInertiaBallScerw(double tableWeight, double loadWeight, double pitch, double rotorInertia, double reducerInertia, double ballScrewInertia, double gearRatio)
		{
			double loadInertia = CalcLoadInertiaBallScrew(tableWeight, loadWeight, pitch);
			double inertia = rotorInertia + reducerInertia + ballScrewInertia + (loadInertia / (gearRatio * gearRatio));

			return inertia;
		}


		/// <summary>
		/// ボールねじのモータ角速度計算
		/// </summary>
		/// <param name="pitch"></param>
		/// <param name="gearRatio"></param>
		/// <param name="maxspeed"></param>
		/// <returns></returns>
		public double CalcMotorMaxSpeedBallScrew(double pitch, double gearRatio, double maxspeed)
		{
			double ratio = CalcReduceRatioBallScrew(pitch);
			// maxspeed in mm/s becomes m/s, is divided by metres per radian to give screw rad/s,
			// then multiplied by the gear ratio.
			double angular = ((maxspeed / 1000) / ratio) * gearRatio;

			return angular;
		}

		/// <summary>
		/// ボールねじ最大回転数
		/// </summary>
		/// <param name="pitch"></param>
		/// <param name="gearRatio"></param>
		/// <param name="maxspeed"></param>
		/// <returns></returns>
		public double CalcMaxRpmBallScrew(double pitch, double gearRatio, double maxspeed)
		{
			double angular = CalcMotorMaxSpeedBallScrew(pitch, gearRatio, maxspeed);
			double speed = (angular * 60) / (2.0 * Math.PI);

			return speed;
		}

		/// <summary>
		/// ボールねじの負荷トルクの計算
		/// </summary>
		/// <param name="pitch"></param>
		/// <param name="friction"></param>
		/// <returns></returns>
		public double CalcLoadTorqueBallScrew(double pitch, double friction)
		{
			double ratio = CalcReduceRatioBallScrew(pitch);
			double torque = friction * ratio;

			return torque;
		}

		/// <summary>
		/// ボールねじのモータトルクを計算
		/// </summary>
		/// <param name="tableWeight"></param>
		/// <param name="loadWeight"></param>
		/// <param name="pitch"></param>
		/// <param name="rotorInertia"></param>
		/// <param name="reducerInertia"></param>
		/// <param name="ballScrewInertia"></param>
		/// <param name="gearRatio"></param>
		/// <param name="maxspeed"></param>
		/// <param name="accelerationTime"></param>
		/// <returns></returns>
		public double CalcMotorTorqueBallScrew(double tableWeight, double loadWeight, double pitch, double rotorInertia, double reducerInertia, double ballScrewInertia, double gearRatio, double maxspeed, double accelerationTime)
		{
			double axisConversion = CalcAxisConversionInertiaBallScerw(tableWeight, loadWeight, pitch, rotorInertia, reducerInertia, ballScrewInertia, gearRatio);
			double angularSpeed = CalcMotorMaxSpeedBallScrew(pitch, gearRatio, maxspeed);   // [1/s]
			double torque = axisConversion * 0.001 * angularSpeed / accelerationTime;

			return torque;
		}

		/// <summary>
		/// ボールねじの必要最大トルク
		/// </summary>
		/// <param name="tableWeight"></param>
		/// <param name="loadWeight"></param>
		/// <param name="pitch"></param>
		/// <param name="rotorInertia"></param>
		/// <param name="reducerInertia"></param>
		/// <param name="ballScrewInertia"></param>
		/// <param name="gearRatio"></param>
		/// <param name="friction"></param>
		/// <param name="maxspeed"></param>
		/// <param name="accelerationTime"></param>
		/// <returns></returns>
		public double CalcMaxTorqueBallScrew(double tableWeight, double loadWeight, double pitch, double rotorInertia, double reducerInertia, double ballScrewInertia, double gearRatio, double friction, double maxspeed, double accelerationTime)
		{
			double torque1 = CalcMotorTorqueBallScrew(tableWeight, loadWeight, pitch, rotorInertia, reducerInertia, ballScrewInertia, gearRatio, maxspeed, accelerationTime);
			double torque2 = CalcLoadTorqueBallScrew(pitch, friction);
			// Only the friction torque is divided by the gear ratio here; torque1 already uses
			// reflected inertia.
			double torque = torque1 + torque2 / gearRatio;

			return torque;
		}

		/// <summary>
		/// ボールねじの最大トルク(損失込み)
		/// </summary>
		/// <param name="tableWeight"></param>
		/// <param name="loadWeight"></param>
		/// <param name="pitch"></param>
		/// <param name="rotorInertia"></param>
		/// <param name="reducerInertia"></param>
		/// <param name="ballScrewInertia"></param>
		/// <param name="gearRatio"></param>
		/// <param name="ballScrewEfficiency"></param>
		/// <param name="friction"></param>
		/// <param name="maxspeed"></param>
		/// <param name="accelerationTime"></param>
		/// <returns></returns>
		public double CalcMaxTorqueWithLoadBallScrew(double tableWeight, double loadWeight, double pitch, double rotorInertia, double reducerInertia, double ballScrewInertia, double gearRatio, double ballScrewEfficiency, double friction, double maxspeed, double accelerationTime)
		{
			double torque = CalcMaxTorqueBallScrew(tableWeight, loadWeight, pitch, rotorInertia, reducerInertia, ballScrewInertia, gearRatio, friction, maxspeed, accelerationTime);
			double torqueWithLoad = torque / ballScrewEfficiency;

			return torqueWithLoad;
		}

		/// <summary>
		/// ボールねじの回転系の最大出力
		/// </summary>
		/// <param name="tableWeight"></param>
		/// <param name="loadWeight"></param>
		/// <param name="pitch"></param>
		/// <param name="rotorInertia"></param>
		/// <param name="reducerInertia"></param>
		/// <param name="ballScrewInertia"></param>
		/// <param name="gearRatio"></param>
		/// <param name="ballScrewEfficiency"></param>
		/// <param name="friction"></param>
		/// <param name="maxspeed"></param>
		/// <param name="accelerationTime"></param>
		/// <returns></returns>
		public double CalcMaxOutputBallScrew(double tableWeight, double loadWeight, double pitch, double rotorInertia, double reducerInertia, double ballScrewInertia, double gearRatio, double ballScrewEfficiency, double friction, double maxspeed, double accelerationTime)
		{
			double torque = CalcMaxTorqueWithLoadBallScrew(tableWeight, loadWeight, pitch, rotorInertia, reducerInertia, ballScrewInertia, gearRatio, ballScrewEfficiency, friction, maxspeed, accelerationTime);
			double rpm = CalcMaxRpmBallScrew(pitch, gearRatio, maxspeed);
			double output = 2.0 * Math.PI * torque * rpm / 60.0;

			return output;
		}

		/// <summary>
		/// ボールねじのモータ移動距離計算
		/// </summary>
		/// <param name="pitch"></param>
		/// <param name="gearRatio"></param>
		/// <param name="movement"></param>
		/// <returns></returns>
		public double CalcMotorMovementBallScrew(double pitch, double gearRatio, double movement)
		{
			double ratio = CalcReduceRatioBallScrew(pitch);
			// Stroke in mm becomes motor radians, using the same conversion as the speed.
			double distance = ((movement / 1000) / ratio) * gearRatio;

			return distance;
		}

		/// <summary>
		/// ボールねじの最大角加速度
		/// </summary>
		/// <param name="pitch"></param>
		/// <param name="maxspeed"></param>
		/// <param name="gearRatio"></param>
		/// <param name="accelerationTime"></param>
		/// <returns></returns>
		public double CalcAngularAccelerationBallScrew(double pitch, double maxspeed, double gearRatio, double accelerationTime)
		{
			double angulurMax = CalcMotorMaxSpeedBallScrew(pitch, gearRatio, maxspeed);
			double angularAcceleration = angulurMax * 1000 / accelerationTime;

			return angularAcceleration;
		}

		/// <summary>
		/// ボールねじのプロット値の計算
		/// </summary>
		/// <param name="pitch"></param>
		/// <param name="gearRatio"></param>
		/// <param name="maxspeed"></param>
		/// <param name="accelerationTime"></param>
		/// <param name="movement"></param>
		/// <returns></returns>
		public List<CalcMotorPlotData> CalcMotorPlotDatasBallScew(double pitch, double gearRatio, double maxspeed, double accelerationTime, double movement)
		{
			double angurarMax = CalcMotorMaxSpeedBallScrew(pitch, gearRatio, maxspeed);
			double distance = CalcMotorMovementBallScrew(pitch, gearRatio, movement);
			// The arguments are passed in the order (pitch, gearRatio, maxspeed, …), but the
			// callee's order is (pitch, maxspeed, gearRatio, …).
			double angularAcceleration = CalcAngularAccelerationBallScrew(pitch, gearRatio, maxspeed, accelerationTime);


			var datas = CalcMotorPlotDatas(distance, angurarMax, accelerationTime, angularAcceleration);

			foreach (var data in datas)
			{
				// Rescales each plotted speed by pitch/(2π·gearRatio).
				data.speed = data.speed * pitch / (2.0 * Math.PI * gearRatio);     // [rad/s] to [mm/s]
			}

			return datas;
		}

		/// <summary>
		/// ボールねじのプロット値の計算 (ピッチは計算に含めない)
		/// </summary>
		/// <param name="gearRatio"></param>
		/// <param name="maxspeed"></param>
		/// <param name="accelerationTime"></param>
		/// <param name="movement"></param>
		/// <returns></returns>
		public List<CalcMotorPlotData> CalcMotorPlotDatasBallScewWoPitch(double gearRatio, double maxspeed, double accelerationTime, double movement)
		{
			// maxspeed is treated as deg/s at the output and converted to motor rad/s, with no
			// pitch involved.
			double angurarMax =  maxspeed * gearRatio * Math.PI / 180.0;
			double distance = (movement * gearRatio * Math.PI) / 180.0; 
			double angularAcceleration = angurarMax * 1000 / accelerationTime;

			var datas = CalcMotorPlotDatas(distance, angurarMax, accelerationTime, angularAcceleration);

			foreach (var data in datas)
			{
				// Converts motor rad/s back to output deg/s.
				data.speed = data.speed * 180 / (gearRatio * Math.PI);     // [rad/s] to [deg/s]
			}

			return datas;
		}

		/// <summary>
		/// プロット値の計算
		/// </summary>
		/// <param name="movment"></param>
		/// <param name="maxSpeed"></param>
		/// <param name="accelerationTime"></param>
		/// <param name="angularAcceleration"></param>
		/// <returns></returns>
		public List<CalcMotorPlotData> CalcMotorPlotDatas(double movment, double maxSpeed, double accelerationTime, double angularAcceleration)
		{
			// Always returns four points (time in ms, speed): start, end of acceleration, start of
			// deceleration, and stop.
			var datas = new List<CalcMotorPlotData>();

			// Forces speed and acceleration to take the sign of the move, so a negative distance
			// plots as negative speed. A zero move counts as positive.
			if (movment < 0)
			{
				if (maxSpeed > 0)
				{
					maxSpeed = maxSpeed * (-1);
				}
				if (angularAcceleration > 0)
				{
					angularAcceleration = angularAcceleration * (-1);
				}
			}
			else
			{
				if (maxSpeed < 0)
				{
					maxSpeed = maxSpeed * (-1);
				}
				if (angularAcceleration < 0)
				{
					angularAcceleration = angularAcceleration * (-1);
				}
			}

			// 三角台形の場合
			if (Math.Abs(movment) < Math.Abs(maxSpeed * accelerationTime / 1000))
			{
				var data1 = new CalcMotorPlotData();
				data1.x = 0;
				data1.speed = 0;
				datas.Add(data1);

				var data2 = new CalcMotorPlotData();
				// Time to the peak, t = √(d/a) in seconds, ×1000 for ms. With a zero move this
				// becomes 0 and the next line gives NaN.
				data2.x = Math.Sqrt((movment) / angularAcceleration) * 1000;
				// Peak speed is d/t. The two middle points coincide, so the plot has a single
				// apex.
				data2.speed = (movment) * 1000 / data2.x;
				datas.Add(data2);

				var data3 = new CalcMotorPlotData();
				data3.x = data2.x;
				data3.speed = data2.speed;
				datas.Add(data3);

				var data4 = new CalcMotorPlotData();
				data4.x = data2.x * 2;
				data4.speed = 0;
				datas.Add(data4);
			}
			else
			{
				var data1 = new CalcMotorPlotData();
				data1.x = 0;
				data1.speed = 0;
				datas.Add(data1);

				var data2 = new CalcMotorPlotData();
				data2.x = accelerationTime;
				data2.speed = maxSpeed;
				datas.Add(data2);

				var data3 = new CalcMotorPlotData();
				// The cruise phase ends at d/v. Total time is d/v plus one acceleration time,
				// because acceleration and deceleration together cover v·t.
				data3.x = (movment) * 1000 / maxSpeed;
				data3.speed = maxSpeed;
				datas.Add(data3);

				var data4 = new CalcMotorPlotData();
				data4.x = data3.x + accelerationTime;
				data4.speed = 0;
				datas.Add(data4);
			}

			return datas;
		}
	}

	public class CalcMotorPlotData
	{
		public double x { get; set; }

		public double speed { get; set; }
	}
}
