/*
 * Describes a board definition file stored as JSON: its display name, the path of its format file,
 * an integer-keyed parameter map and several more format file paths. BriefBoardFile reads only the
 * first two when it builds its index.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MotorSupport.Param
{
	/// <summary>指定したJSONファイルを書込・読込</summary>
	[DataContract]
	public class BriefBoardParam
	{
		[DataMember(Order = 0)]
		public string ShowName { get; set; }

		[DataMember(Order = 1)]
		public string FileParamFormat { get; set; }

		// ---- ----

		[DataMember(Order = 2)]
		public Dictionary<int, int> Param { get; set; }

		[DataMember(Order = 3)]
		public string FileSp01Format { get; set; }

		[DataMember(Order = 4)]
		public string FileSp02Format { get; set; }

		[DataMember(Order = 5)]
		public string FileSp03Format { get; set; }

		[DataMember(Order = 6)]
		public string FileSp04Format { get; set; }

		[DataMember(Order = 7)]
		public string FileSp10Format { get; set; }
	}
}
