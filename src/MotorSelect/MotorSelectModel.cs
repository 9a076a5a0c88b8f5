/*
 * Keeps one shared set of motor selection inputs for either a rotary reducer or a ball screw
 * mechanism, feeds them to the CalcMotorSelect calculations, and saves or loads them as JSON. The
 * model is a singleton holding the current mechanism type plus one data object per mechanism.
 * SetMechanismType or a successful file read must run first, because both data objects stay null
 * until initialized. Callers push edits through the Set methods, which copy fields into the
 * existing objects, and every GetCalcResult method then reads the live values of whichever
 * mechanism is current.
 */
using log4net;
using MotorSupport.CalcMotor;
using MotorSupport.Param;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;

namespace MotorSupport.MotorSelect
{
	/// <summary>
	/// All callers share the one instance from GetInstance, so a mechanism switch or file load made
	/// by one caller changes what every other caller reads and calculates.
	/// </summary>
	internal class MotorSelectModel
	{
		/// <summary>インスタンス取得</summary>
		/// <returns>インスタンス</returns>
		public static MotorSelectModel GetInstance() { return _instance; }

		/// <summary>機構種別</summary>
		private MechanismType mechanismType;

		/// <summary>回転機構</summary>
		private MotorSelectDataRotaryReducer motorSelectDataRotaryReducer;

		/// <summary>ボールねじ機構</summary>
		private MotorSelectDataBallScrew motorSelectDataBallScrew;

		/// <summary>計算クラス</summary>
		private CalcMotorSelect _calc = CalcMotorSelect.GetInstance();

		/// <summary>インスタンス</summary>
		private static readonly MotorSelectModel _instance = new MotorSelectModel();

		/// <summary>コンストラクタ</summary>
		private MotorSelectModel() { }

		/// <summary>回転機構データ初期化</summary>
		public void InitMotorSelectDataRotaryReducer()
		{
			// Builds the whole nested object graph, including all three shape objects even though
			// Column is the selected shape. The Set methods later copy into these nested objects
			// field by field, so each must exist beforehand.
			motorSelectDataRotaryReducer = new MotorSelectDataRotaryReducer();
			motorSelectDataRotaryReducer.mechanismType = MechanismType.RotaryReducer;
			motorSelectDataRotaryReducer.rotaryReducer = new MotorSelectDataRotaryReducer.RotaryReducer();
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia = new MotorSelectDataRotaryReducer.RotaryReducer.RotatyReducerLoadInertia();
			// The load inertia is seeded as a plain value here and is not derived from the column,
			// cylinder or cube figures set below.
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.loadInertia = 50000.0;
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.loadShape = LoadShape.Column;
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.column = new MotorSelectDataRotaryReducer.RotaryReducer.RotatyReducerLoadInertia.Column();
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.column.diameter = 200.0;
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.column.mass = 10.0;
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.cylinder = new MotorSelectDataRotaryReducer.RotaryReducer.RotatyReducerLoadInertia.Cylinder();
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.cylinder.outerDiameter = 200.0;
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.cylinder.innerDiamenter = 100.0;
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.cylinder.mass = 10.0;
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.cube = new MotorSelectDataRotaryReducer.RotaryReducer.RotatyReducerLoadInertia.Cube();
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.cube.height = 150.0;
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.cube.width = 150.0;
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.cube.mass = 10.0;
			motorSelectDataRotaryReducer.rotaryReducer.loadTorque = new MotorSelectDataRotaryReducer.RotaryReducer.RotaryRduceerLoadTorque();
			motorSelectDataRotaryReducer.rotaryReducer.loadTorque.diameter = 200.0;
			motorSelectDataRotaryReducer.rotaryReducer.loadTorque.friction = 10.0;
			motorSelectDataRotaryReducer.rotaryReducer.loadTorque.loadTorque = 1.0;
			motorSelectDataRotaryReducer.rotaryReducer.gearRatio = 10.0;
			motorSelectDataRotaryReducer.rotaryReducer.reducerEfficiency = 0.9;
			motorSelectDataRotaryReducer.rotaryReducer.reducerInertia = 20.0;
			motorSelectDataRotaryReducer.rotaryReducer.roterInertia = 40.0;
			motorSelectDataRotaryReducer.operationCondituon = new OperationCondituon();
			motorSelectDataRotaryReducer.operationCondituon.accelerationTime = 30;
			motorSelectDataRotaryReducer.operationCondituon.maxSpeed = 200;
			motorSelectDataRotaryReducer.operationCondituon.movement = 360;
			// Defaults the motor to the first lineup entry, so an empty lineup makes this index
			// fail.
			motorSelectDataRotaryReducer.MotorName = ParamManage.GetInstance().LineupMotor.BriefMotors[0].ShowName;
		}

		/// <summary>ボールねじ機構データ初期化</summary>
		public void InitMotorSelectDataBallScrew()
		{
			// The diameter, length and density start at zero while the inertia value itself is
			// 20.0. The calculations only read that inertia value, so the zeros do not affect the
			// results. A gear ratio of 1.0 with zero reducer inertia models a direct drive.
			motorSelectDataBallScrew = new MotorSelectDataBallScrew();
			motorSelectDataBallScrew.mechanismType = MechanismType.BallScrew;
			motorSelectDataBallScrew.ballScrew = new MotorSelectDataBallScrew.BallScrew();
			motorSelectDataBallScrew.ballScrew.loadMass = 8.0;
			motorSelectDataBallScrew.ballScrew.tableMass = 2.0;
			motorSelectDataBallScrew.ballScrew.friction = 10.0;
			motorSelectDataBallScrew.ballScrew.gearRatio = 1.0;
			motorSelectDataBallScrew.ballScrew.reducerInertia = 0.0;
			motorSelectDataBallScrew.ballScrew.roterInertia = 40.0;
			motorSelectDataBallScrew.ballScrew.ballScrewPitch = 2.0;
			motorSelectDataBallScrew.ballScrew.ballScrewEfficiency = 0.9;
			motorSelectDataBallScrew.ballScrew.ballScrewInertia = new MotorSelectDataBallScrew.BallScrew.BallScrewInertia();
			motorSelectDataBallScrew.ballScrew.ballScrewInertia.diameter = 0.0;
			motorSelectDataBallScrew.ballScrew.ballScrewInertia.length = 0.0;
			motorSelectDataBallScrew.ballScrew.ballScrewInertia.density = 0.0;
			motorSelectDataBallScrew.ballScrew.ballScrewInertia.ballScrewInertia = 20.0;
			motorSelectDataBallScrew.operationCondituon = new OperationCondituon();
			motorSelectDataBallScrew.operationCondituon.accelerationTime = 30;
			motorSelectDataBallScrew.operationCondituon.maxSpeed = 100;
			motorSelectDataBallScrew.operationCondituon.movement = 10;
			motorSelectDataBallScrew.MotorName = ParamManage.GetInstance().LineupMotor.BriefMotors[0].ShowName;
		}

		/// <summary>機構種別設定処理</summary>
		/// <param name="type">機構種別</param>
		public void SetMechanismType(MechanismType type)
		{
			// Records the type and then resets that mechanism's data to defaults, discarding
			// earlier entries for it even if the type is unchanged. The other mechanism's object
			// is left as it was.
			mechanismType = type;

			// Only RotaryReducer is tested, so every other value is handled as a ball screw.
			if (type == MechanismType.RotaryReducer)
			{
				InitMotorSelectDataRotaryReducer();
			}
			else
			{
				InitMotorSelectDataBallScrew();
			}
		}

		/// <summary>機構種別取得処理</summary>
		/// <returns>機構種別</returns>
		public MechanismType GetMechanismType()
		{
			return mechanismType;
		}

		/// <summary>負荷イナーシャ計算処理</summary>
		/// <returns>負荷イナーシャ</returns>
		public double GetCalcResultAxisConversionInertia()
		{
			double calcResultAxisConversionInertia;
			// Each GetCalcResult method follows this pattern. It reads the current fields at call
			// time, so the result reflects all Set calls made so far. For the ball screw branch,
			// motorSelectDataBallScrew must already be initialized.
			if (mechanismType == MechanismType.RotaryReducer)
			{
				// The arguments are all doubles passed by position, so swapping two of them still
				// compiles but gives wrong results. With the defaults, the call receives rotor 40,
				// reducer 20, ratio 10 and load 50000.
				calcResultAxisConversionInertia = _calc.CalcAxisConversionInertiaRotaryReducer(motorSelectDataRotaryReducer.rotaryReducer.roterInertia, motorSelectDataRotaryReducer.rotaryReducer.reducerInertia, motorSelectDataRotaryReducer.rotaryReducer.gearRatio, motorSelectDataRotaryReducer.rotaryReducer.loadInertia.loadInertia);
			}
			else
			{
				// Only the stored ballScrewInertia value is passed. The screw's diameter, length
				// and density never reach this calculation.
				calcResultAxisConversionInertia = _calc.CalcAxisConversionInertiaBallScerw(motorSelectDataBallScrew.ballScrew.tableMass, motorSelectDataBallScrew.ballScrew.loadMass, motorSelectDataBallScrew.ballScrew.ballScrewPitch, motorSelectDataBallScrew.ballScrew.roterInertia, motorSelectDataBallScrew.ballScrew.reducerInertia, motorSelectDataBallScrew.ballScrew.ballScrewInertia.ballScrewInertia, motorSelectDataBallScrew.ballScrew.gearRatio);
			}
			return calcResultAxisConversionInertia;
		}

		/// <summary>最高回転数計算処理</summary>
		/// <returns>最高回転数</returns>
		public double GetCalcResultMaxRpm()
		{
			double calcResultMaxRpm;
			if (mechanismType == MechanismType.RotaryReducer)
			{
				// Only the gear ratio and the maximum speed are used, which are 10 and 200 with
				// the defaults.
				calcResultMaxRpm = _calc.CalcMaxRpmRotaryReducer(motorSelectDataRotaryReducer.rotaryReducer.gearRatio, motorSelectDataRotaryReducer.operationCondituon.maxSpeed);
			}
			else
			{
				// With the defaults, the call receives pitch 2.0, ratio 1.0 and speed 100.
				calcResultMaxRpm = _calc.CalcMaxRpmBallScrew(motorSelectDataBallScrew.ballScrew.ballScrewPitch, motorSelectDataBallScrew.ballScrew.gearRatio, motorSelectDataBallScrew.operationCondituon.maxSpeed);
			}
			return calcResultMaxRpm;
		}

		/// <summary>負荷トルク計算処理</summary>
		/// <returns>負荷トルク</returns>
		public double GetCalcResultLoadTorque()
		{
			double calcResultLoadTorque;
			if (mechanismType == MechanismType.RotaryReducer)
			{
				// The diameter and friction stored beside loadTorque are not passed, so only the
				// loadTorque value affects this result.
				calcResultLoadTorque = _calc.CalcLoadTorqueRotaryReducer(motorSelectDataRotaryReducer.rotaryReducer.gearRatio, motorSelectDataRotaryReducer.rotaryReducer.loadTorque.loadTorque);
			}
			else
			{
				// The ball screw load torque uses only the pitch and the thrust friction. The
				// masses and the efficiency are not passed to it.
				calcResultLoadTorque = _calc.CalcLoadTorqueBallScrew(motorSelectDataBallScrew.ballScrew.ballScrewPitch, motorSelectDataBallScrew.ballScrew.friction);
			}
			return calcResultLoadTorque;
		}

		/// <summary>最大トルク負荷計算処理</summary>
		/// <returns>最大トルク負荷</returns>
		public double GetCalcResultMaxTorqueWithLoad()
		{
			double calcResultMaxTorqueWithLoad;
			if (mechanismType == MechanismType.RotaryReducer)
			{
				// This call takes eight positional doubles in this order: rotor, reducer, ratio,
				// speed, efficiency, acceleration time, load inertia and load torque.
				calcResultMaxTorqueWithLoad = _calc.CalcMaxTorqueWithLoadRotaryReducer(motorSelectDataRotaryReducer.rotaryReducer.roterInertia, motorSelectDataRotaryReducer.rotaryReducer.reducerInertia, motorSelectDataRotaryReducer.rotaryReducer.gearRatio, motorSelectDataRotaryReducer.operationCondituon.maxSpeed, motorSelectDataRotaryReducer.rotaryReducer.reducerEfficiency, motorSelectDataRotaryReducer.operationCondituon.accelerationTime, motorSelectDataRotaryReducer.rotaryReducer.loadInertia.loadInertia, motorSelectDataRotaryReducer.rotaryReducer.loadTorque.loadTorque);
			}
			else
			{
				// This call takes eleven positional doubles. The masses, pitch, inertias and ratio
				// come first, followed by efficiency, friction, speed and acceleration time.
				calcResultMaxTorqueWithLoad = _calc.CalcMaxTorqueWithLoadBallScrew(motorSelectDataBallScrew.ballScrew.tableMass, motorSelectDataBallScrew.ballScrew.loadMass, motorSelectDataBallScrew.ballScrew.ballScrewPitch, motorSelectDataBallScrew.ballScrew.roterInertia, motorSelectDataBallScrew.ballScrew.reducerInertia, motorSelectDataBallScrew.ballScrew.ballScrewInertia.ballScrewInertia, motorSelectDataBallScrew.ballScrew.gearRatio, motorSelectDataBallScrew.ballScrew.ballScrewEfficiency, motorSelectDataBallScrew.ballScrew.friction, motorSelectDataBallScrew.operationCondituon.maxSpeed, motorSelectDataBallScrew.operationCondituon.accelerationTime);
			}
			return calcResultMaxTorqueWithLoad;
		}

		/// <summary>最大出力計算処理</summary>
		/// <returns>最大出力</returns>
		public double GetCalcResultMaxoutput()
		{
			
			double calcResultMaxoutput;
			if (mechanismType == MechanismType.RotaryReducer)
			{
				// The maximum output uses exactly the same argument list as the maximum torque
				// calculation for this mechanism.
				calcResultMaxoutput = _calc.CalcMaxOutputRotaryReducer(motorSelectDataRotaryReducer.rotaryReducer.roterInertia, motorSelectDataRotaryReducer.rotaryReducer.reducerInertia, motorSelectDataRotaryReducer.rotaryReducer.gearRatio, motorSelectDataRotaryReducer.operationCondituon.maxSpeed, motorSelectDataRotaryReducer.rotaryReducer.reducerEfficiency, motorSelectDataRotaryReducer.operationCondituon.accelerationTime, motorSelectDataRotaryReducer.rotaryReducer.loadInertia.loadInertia, motorSelectDataRotaryReducer.rotaryReducer.loadTorque.loadTorque);
			}
			else
			{
				// The argument list is the same as in the ball screw maximum torque call.
				calcResultMaxoutput = _calc.CalcMaxOutputBallScrew(motorSelectDataBallScrew.ballScrew.tableMass, motorSelectDataBallScrew.ballScrew.loadMass, motorSelectDataBallScrew.ballScrew.ballScrewPitch, motorSelectDataBallScrew.ballScrew.roterInertia, motorSelectDataBallScrew.ballScrew.reducerInertia, motorSelectDataBallScrew.ballScrew.ballScrewInertia.ballScrewInertia, motorSelectDataBallScrew.ballScrew.gearRatio, motorSelectDataBallScrew.ballScrew.ballScrewEfficiency, motorSelectDataBallScrew.ballScrew.friction, motorSelectDataBallScrew.operationCondituon.maxSpeed, motorSelectDataBallScrew.operationCondituon.accelerationTime);
			}

			
			return calcResultMaxoutput;
		}

		/// <summary>回転機構データ設定（負荷イナーシャ）</summary>
		/// <param name="data">モータ選定データ</param>
		public void SetMotorSelectData_RotaryReduceLoadInertia(MotorSelectDataRotaryReducer data)
		{
			// The values are copied into the model's existing objects rather than replacing the
			// reference, so any holder of the object from GetMotorSelectDataRotaryReducer sees the
			// change. The data argument must carry non-null column, cylinder and cube objects.
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.loadInertia = data.rotaryReducer.loadInertia.loadInertia;

			// All three shape parameter sets are copied whatever loadShape says, so values entered
			// for a shape that is not selected are kept.
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.loadShape = data.rotaryReducer.loadInertia.loadShape;
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.column.diameter = data.rotaryReducer.loadInertia.column.diameter;
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.column.mass = data.rotaryReducer.loadInertia.column.mass;
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.cylinder.innerDiamenter = data.rotaryReducer.loadInertia.cylinder.innerDiamenter;
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.cylinder.outerDiameter = data.rotaryReducer.loadInertia.cylinder.outerDiameter;
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.cylinder.mass = data.rotaryReducer.loadInertia.cylinder.mass;
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.cube.height = data.rotaryReducer.loadInertia.cube.height;
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.cube.width = data.rotaryReducer.loadInertia.cube.width;
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.cube.mass = data.rotaryReducer.loadInertia.cube.mass;
		}

		/// <summary>回転機構データ設定（負荷トルク）</summary>
		/// <param name="data">モータ選定データ</param>
		public void SetMotorSelectData_RotaryReducerLoadTorque(MotorSelectDataRotaryReducer data)
		{
			// The diameter and friction are stored so they are saved with the file. The
			// calculations themselves read only loadTorque.
			motorSelectDataRotaryReducer.rotaryReducer.loadTorque.loadTorque = data.rotaryReducer.loadTorque.loadTorque;
			motorSelectDataRotaryReducer.rotaryReducer.loadTorque.diameter = data.rotaryReducer.loadTorque.diameter;
			motorSelectDataRotaryReducer.rotaryReducer.loadTorque.friction = data.rotaryReducer.loadTorque.friction;
		}

		/// <summary>回転機構データ取得処理</summary>
		/// <returns>回転機構データ</returns>
		public MotorSelectDataRotaryReducer GetMotorSelectDataRotaryReducer()
		{
			// This returns the live instance, not a copy, so a caller's changes to it alter the
			// inputs of the next calculation directly.
			return motorSelectDataRotaryReducer;
		}

		/// <summary>ボールねじ機構データ取得処理</summary>
		/// <returns>ボールねじ機構データ</returns>
		public MotorSelectDataBallScrew GetMotorSelectDataBallScrew()
		{
			return motorSelectDataBallScrew;
		}

		/// <summary>回転機構データ設定</summary>
		/// <param name="data">モータ選定データ</param>
		public void SetMotorSelectData_RotaryReducer(MotorSelectDataRotaryReducer data)
		{
			// Only the scalar values are copied here. The shape details, the torque diameter and
			// friction, the operation condition and the motor name keep their current values.
			motorSelectDataRotaryReducer.rotaryReducer.loadInertia.loadInertia = data.rotaryReducer.loadInertia.loadInertia;
			motorSelectDataRotaryReducer.rotaryReducer.loadTorque.loadTorque = data.rotaryReducer.loadTorque.loadTorque;
			motorSelectDataRotaryReducer.rotaryReducer.gearRatio = data.rotaryReducer.gearRatio;
			motorSelectDataRotaryReducer.rotaryReducer.reducerEfficiency = data.rotaryReducer.reducerEfficiency;
			motorSelectDataRotaryReducer.rotaryReducer.reducerInertia = data.rotaryReducer.reducerInertia;
			motorSelectDataRotaryReducer.rotaryReducer.roterInertia = data.rotaryReducer.roterInertia;
		}

		/// <summary>ボールねじ機構データ設定(ボールねじのイナーシャ)</summary>
		/// <param name="data">モータ選定データ</param>
		public void SetMotorSelectData_BallScrewBallScrewInertia(MotorSelectDataBallScrew data)
		{
			// All four screw inertia fields are copied, including the computed inertia value that
			// the calculations use.
			motorSelectDataBallScrew.ballScrew.ballScrewInertia.diameter = data.ballScrew.ballScrewInertia.diameter;
			motorSelectDataBallScrew.ballScrew.ballScrewInertia.length = data.ballScrew.ballScrewInertia.length;
			motorSelectDataBallScrew.ballScrew.ballScrewInertia.density = data.ballScrew.ballScrewInertia.density;
			motorSelectDataBallScrew.ballScrew.ballScrewInertia.ballScrewInertia = data.ballScrew.ballScrewInertia.ballScrewInertia;
		}

		/// <summary>ボールねじ機構データ設定</summary>
		/// <param name="data">モータ選定データ</param>
		public void SetMotorSelectData_BallScrew(MotorSelectDataBallScrew data)
		{
			// From the nested screw inertia object, only the final inertia value is copied. Its
			// diameter, length and density are left as they were.
			motorSelectDataBallScrew.ballScrew.loadMass = data.ballScrew.loadMass;
			motorSelectDataBallScrew.ballScrew.tableMass = data.ballScrew.tableMass;
			motorSelectDataBallScrew.ballScrew.friction = data.ballScrew.friction;
			motorSelectDataBallScrew.ballScrew.gearRatio = data.ballScrew.gearRatio;
			motorSelectDataBallScrew.ballScrew.reducerInertia = data.ballScrew.reducerInertia;
			motorSelectDataBallScrew.ballScrew.roterInertia = data.ballScrew.roterInertia;
			motorSelectDataBallScrew.ballScrew.ballScrewPitch = data.ballScrew.ballScrewPitch;
			motorSelectDataBallScrew.ballScrew.ballScrewEfficiency = data.ballScrew.ballScrewEfficiency;
			motorSelectDataBallScrew.ballScrew.ballScrewInertia.ballScrewInertia = data.ballScrew.ballScrewInertia.ballScrewInertia;
		}

		/// <summary>回転機構の運転条件設定</summary>
		/// <param name="data">モータ選定データ</param>
		public void SetMotorSelectDataRotaryReducer_OperationCondition(MotorSelectDataRotaryReducer data)
		{
			// Each mechanism keeps its own OperationCondituon, so this changes only the rotary
			// reducer's timing and motion values.
			motorSelectDataRotaryReducer.operationCondituon.accelerationTime = data.operationCondituon.accelerationTime;
			motorSelectDataRotaryReducer.operationCondituon.maxSpeed = data.operationCondituon.maxSpeed;
			motorSelectDataRotaryReducer.operationCondituon.movement = data.operationCondituon.movement;
		}

		/// <summary>ボールねじ機構の運転条件設定</summary>
		/// <param name="data">モータ選定データ</param>
		public void SetMotorSelectDataBallScrew_OperationCondition(MotorSelectDataBallScrew data)
		{
			// This changes only the ball screw's operation condition. The rotary reducer's values
			// are untouched.
			motorSelectDataBallScrew.operationCondituon.accelerationTime = data.operationCondituon.accelerationTime;
			motorSelectDataBallScrew.operationCondituon.maxSpeed = data.operationCondituon.maxSpeed;
			motorSelectDataBallScrew.operationCondituon.movement = data.operationCondituon.movement;
		}

		/// <summary>グラフデータ取得処理</summary>
		/// <returns>グラフデータ</returns>
		public List<CalcMotorPlotData> GetCalcMotorPlotDatas()
		{
			List<CalcMotorPlotData> calcMotorPlotDatas;
			// With the defaults, the rotary plot uses ratio 10, speed 200, acceleration time 30
			// and movement 360.
			if (mechanismType == MechanismType.RotaryReducer)
			{
				calcMotorPlotDatas = _calc.CalcMotorPlotDatasRotaryReducer(motorSelectDataRotaryReducer.rotaryReducer.gearRatio, motorSelectDataRotaryReducer.operationCondituon.maxSpeed, motorSelectDataRotaryReducer.operationCondituon.accelerationTime, motorSelectDataRotaryReducer.operationCondituon.movement);
			}
			else
			{
				// With the defaults, the ball screw plot uses pitch 2.0, ratio 1.0, speed 100,
				// acceleration time 30 and movement 10.
				calcMotorPlotDatas = _calc.CalcMotorPlotDatasBallScew(motorSelectDataBallScrew.ballScrew.ballScrewPitch, motorSelectDataBallScrew.ballScrew.gearRatio, motorSelectDataBallScrew.operationCondituon.maxSpeed, motorSelectDataBallScrew.operationCondituon.accelerationTime, motorSelectDataBallScrew.operationCondituon.movement);
			}
			return calcMotorPlotDatas;
		}

		/// <summary>モータ名取得処理</summary>
		/// <returns>モータ名</returns>
		public string GetMotorName()
		{
			// The motor name is stored on each mechanism's object, so switching the mechanism also
			// switches which name is returned.
			if (mechanismType == MechanismType.RotaryReducer)
			{
				return motorSelectDataRotaryReducer.MotorName;
			}
			else
			{
				return motorSelectDataBallScrew.MotorName;
			}
		}

		/// <summary>モータ名設定処理</summary>
		/// <param name="motorName">モータ名</param>
		public void SetMotorName(string motorName)
		{
			// The name is written only to the current mechanism's data, which is the object that
			// gets saved to file.
			if (mechanismType == MechanismType.RotaryReducer)
			{
				motorSelectDataRotaryReducer.MotorName = motorName;
			}
			else
			{
				motorSelectDataBallScrew.MotorName = motorName;
			}
		}

		/// <summary>
		/// モータ選定ファイル保存
		/// </summary>
		/// <returns>結果</returns>
		public bool MotorSelectSaveFile()
		{
			// A null or false dialog result means the user cancelled. The static dialog instance
			// is reused, so its FileName holds the last chosen path.
			bool? result = _saveFileDialog.ShowDialog();
			if (result != true)
			{
				return false;
			}

			// FileMode.Create truncates an existing file. Errors from opening the stream occur
			// before the try, so they reach the caller instead of producing false.
			using (var fs = new FileStream(_saveFileDialog.FileName, FileMode.Create))
			{
				try
				{
					// The writer owns the stream and indents with two spaces. Disposing the writer
					// closes fs, and the later Close and using disposal just repeat that on an
					// already closed stream.
					using (XmlDictionaryWriter writer = JsonReaderWriterFactory.CreateJsonWriter(fs, Encoding.UTF8, true, true, "  "))
					{
						// Only the current mechanism's object is written. Its mechanismType
						// property is what tells the reader which type to load later.
						if (mechanismType == MechanismType.RotaryReducer)
						{
							DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(MotorSelectDataRotaryReducer));
							try
							{
								// If serialization fails, the method logs and returns false, and
								// the file, already truncated, may be left empty or partial.
								serializer.WriteObject(writer, motorSelectDataRotaryReducer);
							}
							catch (Exception ex)
							{
								var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
								log.Error(ex.Message);
								log.Error(ex.StackTrace);

								return false;
							}
						}
						else
						{
							DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(MotorSelectDataBallScrew));
							try
							{
								serializer.WriteObject(writer, motorSelectDataBallScrew);
							}
							catch (Exception ex)
							{
								var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
								log.Error(ex.Message);
								log.Error(ex.StackTrace);

								return false;
							}
						}
					}
				}
				catch (Exception ex)
				{
					// This outer catch covers errors from creating or disposing the writer,
					// including the flush of buffered JSON when it is disposed.
					var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
					log.Error(ex.Message);
					log.Error(ex.StackTrace);

					return false;
				}
				finally
				{
					fs.Close();
				}
			}

			// This is reached only after the writer has been disposed without error.
			return true;
		}

		/// <summary>
		/// モータ選定ファイル読み込み
		/// </summary>
		/// <returns>ファイルから取得した機構種別</returns>
		public int MotorSelectReadFile()
		{
			// The method returns -1 on cancel or on any read failure, and otherwise returns the
			// loaded mechanism type as an int.
			bool? result = _openFileDialog.ShowDialog();
            if (result != true)
			{
				return -1;
            }

			// The first pass reads the file as the rotary type only to learn its mechanismType.
			// Members that the type lacks, such as ballScrew, are skipped, so a ball screw file
			// still parses. The two types share that property's name.
			using (var fs = new FileStream(_openFileDialog.FileName, FileMode.Open, FileAccess.Read))
			{
				try
				{
					DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(MotorSelectDataRotaryReducer));
					try
					{
						MotorSelectDataRotaryReducer data = (MotorSelectDataRotaryReducer)serializer.ReadObject(fs);
						// mechanismType is set here, before the second pass. If the second pass
						// then fails, the type has already changed while the data object has not
						// been replaced.
						if (data.mechanismType == MechanismType.RotaryReducer)
						{
							mechanismType = MechanismType.RotaryReducer;
						}
						else
						{
							mechanismType = MechanismType.BallScrew;
						}
					}
					catch (Exception ex)
					{
						var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
						log.Error(ex.Message);
						log.Error(ex.StackTrace);

						return -1;
					}
				}
				catch (Exception ex)
				{
					var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
					log.Error(ex.Message);
					log.Error(ex.StackTrace);

					return -1;
				}
				finally
				{
					fs.Close();
				}
			}

			// The file is reopened because the first read consumed the stream. The result replaces
			// the whole object reference, so objects handed out earlier are no longer the model's
			// state. Any nested object missing from the JSON becomes null.
			using (var fs = new FileStream(_openFileDialog.FileName, FileMode.Open, FileAccess.Read))
			{
				try
				{
					if (mechanismType == MechanismType.RotaryReducer)
					{
						DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(MotorSelectDataRotaryReducer));
						try
						{
							motorSelectDataRotaryReducer = (MotorSelectDataRotaryReducer)serializer.ReadObject(fs);
						}
						catch (Exception ex)
						{
							var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
							log.Error(ex.Message);
							log.Error(ex.StackTrace);

							return -1;
						}
					}
					else
					{
						DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(MotorSelectDataBallScrew));
						try
						{
							motorSelectDataBallScrew = (MotorSelectDataBallScrew)serializer.ReadObject(fs);
						}
						catch (Exception ex)
						{
							var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
							log.Error(ex.Message);
							log.Error(ex.StackTrace);

							return -1;
						}
					}
				}
				catch (Exception ex)
				{
					var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
					log.Error(ex.Message);
					log.Error(ex.StackTrace);

					return -1;
                }
				finally
				{
					fs.Close();
				}
			}

			// The cast gives the enum's underlying value, which callers can tell apart from the -1
			// returned on failure.
			return (int)mechanismType;
		}

		/// <summary>ファイルダイアログ</summary>
		private static readonly Microsoft.Win32.OpenFileDialog _openFileDialog
			= new Microsoft.Win32.OpenFileDialog {
				Title = "機種選定データの読み込み",
				FileName = "MotorSelectInfo.json",
				Filter = "すべてのファイル|*.*|JSON ファイル|*.json",
				FilterIndex = 2,
			};

		/// <summary>ファイルダイアログ</summary>
		private static readonly Microsoft.Win32.SaveFileDialog _saveFileDialog
			= new Microsoft.Win32.SaveFileDialog {
				Title = "機種選定データの出力",
				FileName = "MotorSelectInfo.json",
				Filter = "すべてのファイル|*.*|JSON ファイル|*.json",
				FilterIndex = 2,
			};
	}
	/// <summary>
	/// This class is serialized as a plain object through its public properties, and the property
	/// names become the JSON keys. Renaming one stops saved files from filling that value.
	/// </summary>
	public class MotorSelectDataRotaryReducer
	{
		/// <summary>
		/// DataContractJsonSerializer writes this enum as its numeric value.
		/// </summary>
		public MechanismType mechanismType { get; set; }
		public RotaryReducer rotaryReducer { get; set; }
		public OperationCondituon operationCondituon { get; set; }
		public string MotorName { get; set; }
		public class RotaryReducer
		{
			public RotatyReducerLoadInertia loadInertia { get; set; }
			public RotaryRduceerLoadTorque loadTorque { get; set; }

			/// <summary>
			///  減速機減速比
			/// </summary>
			public double gearRatio { get; set; }
			public double reducerEfficiency { get; set; }
			public double reducerInertia { get; set; }
			public double roterInertia { get; set; }

			public class RotatyReducerLoadInertia
			{
				public LoadShape loadShape { get; set; }
				public Column column { get; set; }
				public Cylinder cylinder { get; set; }
				public Cube cube { get; set; }
				/// <summary>
				/// This is the inertia value that the calculations read. The shape objects above
				/// hold only the inputs stored beside it.
				/// </summary>
				public double loadInertia { get; set; }


				public class Column
				{
					public double diameter { get; set; }
					public double mass { get; set; }
				}
				public class Cylinder
				{
					public double outerDiameter { get; set; }
					public double innerDiamenter { get; set; }
					public double mass { get; set; }
				}
				public class Cube
				{
					public double height { get; set; }
					public double width { get; set; }
					public double mass { get; set; }
				}
			}
			public class RotaryRduceerLoadTorque
			{
				public double diameter { get; set; }
				public double friction { get; set; }
				public double loadTorque { get; set; }
			}
		}
	}
	/// <summary>
	/// The mechanismType, operationCondituon and MotorName names match the rotary class, which is
	/// what lets the reader's first pass, using the rotary type, pick up mechanismType from a ball
	/// screw file.
	/// </summary>
	public class MotorSelectDataBallScrew
	{

		public MechanismType mechanismType { get; set; }
        public BallScrew ballScrew { get; set; }
		public OperationCondituon operationCondituon { get; set; }
		public string MotorName { get; set; }

        public class BallScrew
		{
			/// <summary>
			/// 荷質量
			/// </summary>
			public double loadMass { get; set; }

			/// <summary>
			/// テーブル質量
			/// </summary>
			public double tableMass { get; set; }

			/// <summary>
			/// 推力換算摩擦
			/// </summary>
			public double friction { get; set; }

			/// <summary>
			/// 減速機減速比
			/// </summary>
			public double gearRatio { get; set; }
			public double reducerInertia { get; set; }
			public double roterInertia { get; set; }

			/// <summary>
			/// ボールねじのピッチ
			/// </summary>
			public double ballScrewPitch { get; set; }
			public double ballScrewEfficiency { get; set; }
			public BallScrewInertia ballScrewInertia { get; set; }

			public class BallScrewInertia
			{
				public double diameter { get; set; }
				public double length { get; set; }
				public double density { get; set; }
				/// <summary>
				/// This is the value that the calculations and SetMotorSelectData_BallScrew use.
				/// The three fields above are stored and saved only.
				/// </summary>
				public double ballScrewInertia { get; set; }
			}
        }
    }
	/// <summary>
	/// Both mechanism data classes share this type, and each holds its own instance of it.
	/// </summary>
	public class OperationCondituon
	{
		/// <summary>
		/// 加速時間
		/// </summary>
		public double accelerationTime { get; set; }

		/// <summary>
		/// 最大回転速度
		/// </summary>
		public double maxSpeed { get; set; }

		/// <summary>
		/// 移動量
		/// </summary>
		public double movement { get; set; }
	}
}
