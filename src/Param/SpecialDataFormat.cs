/*
 * Loads a special-function definition from JSON and exposes it as a version, an id, a
 * NormalPattern flag and a list of MotorParam objects. LoadFile reads the private nested
 * SpecialDataFormat_FileInfo, whose locations are MotorParam_FileInfo records, converts each into
 * a MotorParam, and only then assigns all four members. GetLocationType turns the resulting list
 * into an address-to-type map. ParamManage.SpecialData_LoadFormat picks the file by id and calls
 * LoadFile on a new instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace MotorSupport.Param
{
    /// <summary>
    /// 特殊機能の内容
    /// </summary>
    /// <remarks>
    /// Plusの直接呼び出し結果について扱う
    /// ここでのロード時に、呼出しデータクラス（格納するだけの入れ物）に変更する
    /// </remarks>
    [DataContract()]
    public class SpecialDataFormat
    {
        /// <summary>
        /// バージョン情報
        /// </summary>
        [DataMember(Order = 0)]
        public int Version { get; private set; }

        /// <summary>
        /// PlusまでのID情報
        /// </summary>
        [DataMember(Order = 1)]
        public int Id { get; private set; }

        /// <summary>
        /// 特殊な通信を行うか否か(一般的な通信ならばtrue、特殊ならばfalse）
        /// </summary>
        /// <remarks>
        /// trueの場合、int Writeの呼出しを行う
        /// falseの場合、それ以外（特殊な関数内でWriteを実行する）
        /// </remarks>
        [DataMember(Order = 2)]
        public bool NormalPattern { get; private set; }

        /// <summary>
        /// モータ情報
        /// </summary>
        [DataMember(Order = 3)]
        public List<MotorParam> Location { get; set; }

        /// <summary>
        /// Parameterless constructor; members get values only through LoadFile.
        /// </summary>
        public SpecialDataFormat()
        {
        }


        public void LoadFile(string fileName)
        {
            SpecialDataFormat_FileInfo fileInfo;

            // A read or parse failure is logged and returns before any member is assigned. The
            // object keeps its previous values, which on a new instance means Location is null.
            try
            {
                using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    var ser = new DataContractJsonSerializer(typeof(SpecialDataFormat_FileInfo));
                    fileInfo = ser.ReadObject(fs) as SpecialDataFormat_FileInfo;
                }
            }
            catch (Exception ex)
            {
                var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(ex.Message);
                log.Error(ex.StackTrace);

                return;
            }

            // The converted list is built in full before the four members are set, so they change
            // together.
            var motorParam = new List<MotorParam>();
            foreach (var item in fileInfo.Location)
            {
                motorParam.Add(new MotorParam(item));
            }

            this.Version = fileInfo.Version;
            this.Id = fileInfo.Id;
            this.NormalPattern = fileInfo.NormalPattern;
            this.Location = motorParam;
        }

        /// <summary>
        /// 各アドレスの入出力種類を取得
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, PType> GetLocationType()
        {
            // Needs a loaded Location. Each address becomes a key mapped to its PType, and a
            // repeated address makes Dictionary.Add throw ArgumentException.
            var result = new Dictionary<int, PType>();

            foreach (var data in this.Location)
            {
                result.Add(data.Address, data.Type);
            }

            return result;
        }



        /// <summary>
        /// 特殊機能の内容FileI/O用
        /// </summary>
        [DataContract()]
        class SpecialDataFormat_FileInfo
        {
            /// <summary>
            /// バージョン情報
            /// </summary>
            [DataMember(Order = 0)]
            public int Version { get; private set; }

            /// <summary>
            /// PlusまでのID情報
            /// </summary>
            [DataMember(Order = 1)]
            public int Id { get; private set; }

            /// <summary>
            /// 特殊な通信を行うか否か(一般的な通信ならばtrue、特殊ならばfalse）
            /// </summary>
            /// <remarks>
            /// trueの場合、int Writeの呼出しを行う
            /// falseの場合、それ以外（特殊な関数内でWriteを実行する)
            /// </remarks>
            [DataMember(Order = 2)]
            public bool NormalPattern { get; private set; }

            /// <summary>
            /// モータ情報
            /// </summary>
            [DataMember(Order = 3)]
            public List<MotorParam_FileInfo> Location { get; set; }
        }
    }
}
