/*
 * Stores an axis's positioning table as a row count plus a list of rows, and reads or writes it as
 * JSON. LoadFile copies RecordNum and Data from a freshly deserialized object onto this instance,
 * and SaveFile overwrites the target file. Each method catches every exception, logs it and
 * returns false. ParamManage keeps one instance per axis and embeds it in project files through
 * ProjectAxisParam.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace MotorSupport.Param
{
    [DataContract()]
    public class IoTableFile
    {
        /// <summary>
        /// Count of rows in use, kept separately from Data.Count: ParamManage seeds Data with 100
        /// rows but sets this to 10, and nothing here ties the two together.
        /// </summary>
        [DataMember(Order = 0)]
        public int RecordNum { get; set; }

        /// <summary>
        /// LoadFile assigns the deserialized list by reference, and ParamManage.SaveProject hands
        /// this same list to the project file rather than a copy.
        /// </summary>
        [DataMember(Order = 1)]
        public List<IoTableFileUnit> Data { get; set; }

        /// <summary>
        /// ファイル読み込み
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool LoadFile(string fileName)
        {
            try
            {
                // A missing file, unreadable JSON or a null result all end in the catch before
                // either property is assigned, so the instance keeps its previous values.
                using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    var ser = new DataContractJsonSerializer(typeof(IoTableFile));
                    var loaded = ser.ReadObject(fs) as IoTableFile;
                    this.RecordNum = loaded.RecordNum;
                    this.Data = loaded.Data;
                }
            }
            catch (Exception ex)
            {
                var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(ex.Message);
                log.Error(ex.StackTrace);

                return false;
            }

            return true;
        }

        /// <summary>
        ///     ファイルへの書き込み
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool SaveFile(string fileName)
        {
            try
            {
                using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    var ser = new DataContractJsonSerializer(typeof(IoTableFile));
                    ser.WriteObject(fs, this);
                }
            }
            catch (Exception ex)
            {
                var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(ex.Message);
                log.Error(ex.StackTrace);

                return false;
            }

            return true;
        }
    }


    /// <summary>
    /// One positioning row. ParamManage's default rows use Num equal to the row index, Position
    /// 90.0, Speed 100.0, 30 and 200 for the two times, NumNext -1 and PositionMethod 0.
    /// </summary>
    [DataContract()]
    public class IoTableFileUnit
    {
        /// <summary>
        /// 位置決め番号
        /// </summary>
        [DataMember(Order = 0)]
        public int Num { get; set; }

        /// <summary>
        /// 移動目標
        /// </summary>
        [DataMember(Order = 1)]
        public double Position { get; set; }

        /// <summary>
        /// 目標速度
        /// </summary>
        [DataMember(Order = 2)]
        public double Speed { get; set; }

        /// <summary>
        /// 加速時間
        /// </summary>
        [DataMember(Order = 3)]
        public int AccelerationTime { get; set; }

        /// <summary>
        /// 待ち時間
        /// </summary>
        [DataMember(Order = 4)]
        public int WaitTime { get; set; }

        /// <summary>
        /// 随後
        /// </summary>
        [DataMember(Order = 5)]
        public int NumNext { get; set; }
        
        /// <summary>
        /// 絶対値か相対値か
        /// </summary>
        [DataMember(Order = 6)]
        public int PositionMethod { get; set; }
    }
}
