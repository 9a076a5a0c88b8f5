/*
 * Wraps a whole project, a version plus one ProjectAxisParam per axis, and moves it to and from
 * JSON. LoadProject deserializes, copies Version and AxisParam onto this instance, then upgrades
 * files older than Version_Current in memory. SaveProject stamps the current version before
 * writing, so an old file that is saved again becomes current. Both methods log exceptions and
 * return false, and ParamManage converts between these objects and its per-axis lists.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace MotorSupport.Param
{
    [DataContract()]
    public class ProjectParam
    {
        /// <summary>
        /// クラス定義のバージョン
        /// </summary>
        private static readonly int Version_Current = 1;

        /// <summary>
        /// Stays 0 when the JSON has no Version member, because DataContract members are optional
        /// by default, so such files take the upgrade path in LoadProject.
        /// </summary>
        [DataMember(Order = 0)]
        public int Version { get; set; }

        [DataMember(Order = 1)]
        public List<ProjectAxisParam> AxisParam { get; set; }

        public bool LoadProject(string fileName)
        {
            try
            {
                using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    var ser = new DataContractJsonSerializer(typeof(ProjectParam));
                    var loaded = ser.ReadObject(fs) as ProjectParam;
                    this.Version = loaded.Version;
                    this.AxisParam = loaded.AxisParam;
                }
            }
            catch (Exception ex)
            {
                var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(ex.Message);
                log.Error(ex.StackTrace);

                return false;
            }


            //バージョンチェック１０
            if (this.Version < Version_Current)
            {
                //１０
                if (this.Version <= 0)
                {
                    // Files at version 0 or below are treated as the oldest layout: every axis
                    // gets the default motor and board names and format type 1, replacing whatever
                    // names they carried. The file itself is not rewritten.
                    var briefMotor = new BriefMotorFile();

                    var briefBoard = new BriefBoardFile();

                    foreach (var axis in this.AxisParam)
                    {
                        axis.MotorName = briefMotor.Application_GetNameDefault();
                        axis.BoardName = briefBoard.Application_GetNameDefault();
                        axis.FormatType = 1;    //基本的に1で必要な場合に上げる
                    }
                }
            }


            return true;
        }

        public bool SaveProject(string fileName)
        {
            // Set before writing, so the object reads as current even if the write then fails.
            this.Version = Version_Current;

            try
            {
                using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    var ser = new DataContractJsonSerializer(typeof(ProjectParam));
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
    /// Per-axis record in a project file. ParamManage.SaveProject fills it from AxisInfo, MotorInfo
    /// and IoTableInfo at one index. LoadProject feeds the names and mechanism into AddMotor, then
    /// overlays MotorParam and IoTable.
    /// </summary>
    [DataContract()]
    public class ProjectAxisParam
    {
        /// <summary>
        /// 軸番号
        /// </summary>
        [DataMember(Order = 0)]
        public int SlaveAddress { get; set; }

        /// <summary>
        /// 表示名
        /// </summary>
        [DataMember(Order = 1)]
        public string ShowName { get; set; }

        /// <summary>
        /// モータ名
        /// </summary>
        [DataMember(Order = 2)]
        public string MotorName { get; set; }

        /// <summary>
        /// ボード名
        /// </summary>
        [DataMember(Order = 3)]
        public string BoardName { get; set; }
        
        /// <summary>
        /// フォーマットのタイプ番号
        /// </summary>
        [DataMember(Order = 4)]
        public int FormatType { get; set; }

        /// <summary>
        /// 機構の種類
        /// </summary>
        [DataMember(Order = 5)]
        public MachineryType MachineryType { get; set; }
        
        /// <summary>
        /// 軸で使用するパラメータ
        /// </summary>
        [DataMember(Order = 6)]
        public List<ProjectMotorParam> MotorParam { get; set; }

        /// <summary>
        /// IOテーブル情報
        /// </summary>
        [DataMember(Order = 7)]
        public IoTableFile IoTable { get; set; }
    }

    /// <summary>
    /// One parameter value under its address, written in the key order of the axis's sorted list.
    /// </summary>
    [DataContract()]
    public class ProjectMotorParam
    {
        /// <summary>
        /// アドレス番号
        /// </summary>
        [DataMember(Order = 0)]
        public int Address { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        [DataMember(Order = 1)]
        public double Data { get; set; }
    }
}
