/*
 * Reads a parameter-format definition from JSON: a version, a format type number, the list of
 * parameter locations and a list of category names. ParamManage.LoadParam turns each Location
 * entry into a MotorParam keyed by its Address and copies FormatType into the axis info, while
 * GetCategory returns Category as it is. LoadFile logs any exception and returns false, keeping
 * the earlier values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace MotorSupport.Param
{
    [DataContract()]
    public class ParamFormat
    {
        [DataMember(Order=0)]
        public int Version { get; set; }

        [DataMember(Order = 1)]
        public int FormatType { get; set; }

        [DataMember(Order = 2)]
        public List<MotorParam_FileInfo> Location { get; set; }

        [DataMember(Order = 3)]
        public List<string> Category { get; set; }

        public bool LoadFile(string fileName)
        {
            try
            {
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    var ser = new DataContractJsonSerializer(typeof(ParamFormat));
                    var loaded = ser.ReadObject(fs) as ParamFormat;
                    this.Version = loaded.Version;
                    this.FormatType = loaded.FormatType;
                    this.Location = loaded.Location;
                    this.Category = loaded.Category;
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
}
