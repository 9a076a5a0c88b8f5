/*
 * Plain data types for waveform handling. They cover draw state for a set of data points, one CSV
 * row with a timestamp and four trace values, and id and label pairs for trigger modes and trigger
 * positions. They carry no behaviour of their own.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows;
using MathNet.Numerics.Financial;
using MotorSupport.Comm;
using OxyPlot;

namespace MotorSupport.Waveform
{
    // 一時的にウェーブフォームの描画情報を保管するクラス
    public class Waveform_DrawInfo
    {
        public Waveform_DataPoints[] dataPoints
        {
            get; set;
        }
        public int startDataPoints
        {
            get; set;
        }
        public bool isDrew
        {
            get; set;
        }
        public bool isFoundTrigger
        {
            get; set;
        }
    }

    /// <summary>
    /// As a DataContract type, only members marked DataMember are serialized, which here is all
    /// five doubles.
    /// </summary>
    [DataContract]
    public class Waveform_CsvElement
    {
        [DataMember]
        public double timestamp
        {
            get; set;
        }
        [DataMember]
        public double trace1
        {
            get; set;
        }
        [DataMember]
        public double trace2
        {
            get; set;
        }
        [DataMember]
        public double trace3
        {
            get; set;
        }
        [DataMember]
        public double trace4
        {
            get; set;
        }
    }

    // トリガモード
    class Waveform_TrigerModes
    {
        public int Id { get; set; }
        public string Mode { get; set; }
    }
    // トリガ位置
    class Waveform_TrigerPositions
    {
        public int Id { get; set; }
        public string Position { get; set; }
        public double Ratio { get; set; }
    }
}
