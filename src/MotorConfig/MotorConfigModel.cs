/*
 * Holds the one in-memory record of a motor configuration as it is built up across the setting
 * pages. A static, eagerly created instance is shared through GetInstance, so every page's view
 * model reads and writes the same MotorConfigData. InitMotorConfigData must run before any reader
 * or setter, because until then MotorConfigData is null and the setters dereference its nested
 * Mechanism, DirectionPosition and Writing objects. Each call to it replaces the whole record with
 * defaults and discards earlier choices.
 */
using System;
using MotorSupport.Param;

namespace MotorSupport.MotorConfig
{
    class MotorConfigModel
    {
        public MotorConfigData MotorConfigData;

        /// <summary>
        /// Created when the type is first used; the private constructor keeps other code from
        /// making a second instance.
        /// </summary>
        private static readonly MotorConfigModel _instance = new MotorConfigModel();

        public static MotorConfigModel GetInstance()
        {
            return _instance;
        }

        private MotorConfigModel()
        {
        }

        public void InitMotorConfigData()
        {
            this.MotorConfigData = new MotorConfigData();

            // An empty name tells the motor selection page to preselect the first listed motor.
            this.MotorConfigData.MotorName = "";

            this.MotorConfigData.Mechanism = new MotorConfigData.MotorConfigMechanism();
            // Defaults are a reducer type with a 1:1 gear ratio (M = 1, N = 1) and pitch 10; pitch
            // only becomes editable once BallScrew is chosen.
            this.MotorConfigData.Mechanism.Type = MachineryType.RotaryReducer;
            this.MotorConfigData.Mechanism.GearRatioM = 1;
            this.MotorConfigData.Mechanism.GearRatioN = 1;
            this.MotorConfigData.Mechanism.Pitch = 10;

            this.MotorConfigData.DirectionPosition = new MotorConfigData.MotorConfigDirectionPosition();
            this.MotorConfigData.DirectionPosition.NormalyRotate = true;

            this.MotorConfigData.Writing = new MotorConfigData.MotorConfigWriting();
            this.MotorConfigData.Writing.SlaveAddress = 1;
            this.MotorConfigData.Writing.AxisName = "A軸";
            this.MotorConfigData.Writing.AdjustmentType = 0;
        }

        public MotorConfigData GetMotorConfigData()
        {
            // Returns the live object rather than a copy, so changes a caller makes through it are
            // seen by every page.
            return this.MotorConfigData;
        }

        public void SetMotorConfigMotorName(string motorName)
        {
            this.MotorConfigData.MotorName = motorName;
        }

        public void SetMotorConfigMechanism(MachineryType type, double m, double n, double pitch)
        {
            this.MotorConfigData.Mechanism.Type = type;
            this.MotorConfigData.Mechanism.GearRatioM = m;
            this.MotorConfigData.Mechanism.GearRatioN = n;
            this.MotorConfigData.Mechanism.Pitch = pitch;
        }

        public void SetMotorConfigDirectionPosition(bool normaly)
        {
            this.MotorConfigData.DirectionPosition.NormalyRotate = normaly;
        }

        public void SetMotorConfigWriting(int slaveAddress, string axisName, int adjustmentType)
        {
            this.MotorConfigData.Writing.SlaveAddress = slaveAddress; 
            this.MotorConfigData.Writing.AxisName = axisName;
            this.MotorConfigData.Writing.AdjustmentType = adjustmentType;
        }
    }

    public class MotorConfigData
    {
        public string MotorName { get; set; }

        public class MotorConfigMechanism
        {
            public MachineryType Type { get; set; }
            public double GearRatioM { get; set; }
            public double GearRatioN { get; set; }
            public double Pitch { get; set; }

            public bool NormalyRotate { get; set; }
        }
        public MotorConfigMechanism Mechanism { get; set; }

        public class MotorConfigDirectionPosition
        {
            public bool NormalyRotate { get; set; }
        }
        public MotorConfigDirectionPosition DirectionPosition { get; set; }

        public class MotorConfigWriting
        {
            public int SlaveAddress { get; set; }
            public string AxisName { get; set; }
            public int AdjustmentType { get; set; }
        }
        public MotorConfigWriting Writing { get; set; }
    }
}
