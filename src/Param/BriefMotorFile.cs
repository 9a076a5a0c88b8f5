/*
 * Keeps an index of motor definitions as JSON and loads it the same way as the board index: the
 * system list is always loaded, and when a custom index can be read, its entries are placed first.
 * The custom index is rebuilt from the custom folder whenever it is missing or unreadable, or when
 * the number of "*_param.csv" files differs from its entry count. A motor is indexed only when its
 * param CSV has _sp01.csv, _sp02.csv and _tn.html files beside it and the CSV contains addresses
 * 2222 and 2216. Each entry stores file names relative to the custom folder, together with two
 * values taken from the CSV.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;

using CsvHelper;

using log4net;

using MotorSupport.Comm;

namespace MotorSupport.Param
{
	[DataContract]
	public class BriefMotorFile
	{
		private static readonly string BriefFile = "./Param/BriefMotor.json";
		private static readonly string BriefCustomFile = "./Param/BriefMotorCustom.json";
		private static readonly string BriefCustomDir = "./Param/MotorCustom/";
		private static readonly string LastKeywordParam = "_param.csv";
		private static readonly string LastKeywordSp01 = "_sp01.csv";
		private static readonly string LastKeywordSp02 = "_sp02.csv";
		private static readonly string LastKeywordTn = "_tn.html";
		private static readonly string NameDefault = "R17PMK440CSC03";

		[DataMember(Order = 0)]
		public int Version { get; set; }
		[DataMember(Order = 1)]
		public List<BriefMotorInfo> BriefMotors { get; set; }

		public bool Application_LoadFile()
		{
			// 読み込み
			BriefMotorFile briefMotors = new BriefMotorFile();
			// If the system list fails to load, nothing is changed and false is returned.
			bool loadSystem = briefMotors.LoadFile(BriefFile);
			if (!loadSystem)
			{
				return false;
			}

			// カスタムファイルの未作成
			if (!File.Exists(BriefCustomFile))
			{
				Version = briefMotors.Version;
				BriefMotors = briefMotors.BriefMotors;
				return true;
			}

			// 読み込み
			BriefMotorFile briefMotorsCustom = new BriefMotorFile();
			bool loadCustom = briefMotorsCustom.LoadFile(BriefCustomFile);
			if (!loadCustom)
			{
				Version = briefMotors.Version;
				BriefMotors = briefMotors.BriefMotors;
				return true;
			}

			Version = briefMotors.Version;
			// Custom motors come first and system motors follow; Version always comes from the
			// system file.
			BriefMotors = briefMotorsCustom.BriefMotors;
			BriefMotors.AddRange(briefMotors.BriefMotors);
			return true;
		}

		public void Application_MakeBrief()
		{
			// 概要ファイル作成
			bool needBrief = CheckBriefGeneration(BriefCustomFile, BriefCustomDir);
			if (!needBrief)
			{
				return;
			}
			MakeBriefFile(BriefCustomFile, BriefCustomDir);
		}

		public string Application_GetNameDefault()
		{
			return NameDefault;
		}

		/// <summary>JSONファイルの読み込み</summary>
		public bool LoadFile(string fileName)
		{
			try
			{
				using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				{
					DataContractJsonSerializer txtToJson = new DataContractJsonSerializer(typeof(BriefMotorFile));
					BriefMotorFile read = txtToJson.ReadObject(fileStream) as BriefMotorFile;

					Version = read.Version;
					BriefMotors = read.BriefMotors;
				}
			}
			catch (Exception e)
			{
				ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
				log.Error(e.Message);
				log.Error(e.StackTrace);
				return false;
			}
			return true;
		}

		// 概要ファイル再作成の要否確認
		public bool CheckBriefGeneration(string briefFile, string targetDir)
		{
			if (!Directory.Exists(targetDir))
			{
				return false;
			}

			string[] files = Directory.GetFiles(targetDir, "*" + LastKeywordParam);
			int motorCount = files.Length;

			if (motorCount == 0)
			{
				// フォルダにファイルなし
				return false;
			}

			// 概要ファイル存在
			if (!File.Exists(briefFile))
			{
				return true;
			}

			// 概要ファイル読込
			BriefMotorFile briefMotors = new BriefMotorFile();
			bool readRes = briefMotors.LoadFile(briefFile);
			if (!readRes)
			{
				// 読込失敗の場合は無条件で作り直し
				return true;
			}

			// Only counts are compared. If one of 3 param CSVs lacks a companion file, only 2
			// entries are built, so every later check sees 3 ≠ 2 and asks for another rebuild.
			if (motorCount != briefMotors.BriefMotors.Count)
			{
				return true;
			}
			return false;
		}

		// 概要ファイル作成
		public bool MakeBriefFile(string briefFile, string targetDir)
		{
			// 各ファイル読込
			List<BriefMotorInfo> brief = new List<BriefMotorInfo>();
			string[] files = Directory.GetFiles(targetDir, "*" + LastKeywordParam);
			foreach (string file in files)
			{
				// For "./Param/MotorCustom/abc_param.csv" under targetDir "./Param/MotorCustom/",
				// headOfFile becomes "./Param/MotorCustom/abc" and motorName becomes "abc".
				// Removing the prefix relies on each path starting with targetDir exactly as it
				// was passed in.
				int lastKeywordIndex = file.LastIndexOf(LastKeywordParam);
				// ****_param.csv以前のフルパス
				string headOfFile = file.Remove(lastKeywordIndex);
				// フルパスからフォルダ名を除く
				string motorName = headOfFile.Remove(0, targetDir.Length);

				// ファイルの存在確認
				if (!File.Exists(headOfFile + LastKeywordSp01))
				{
					continue;
				}

				if (!File.Exists(headOfFile + LastKeywordSp02))
				{
					continue;
				}

				if (!File.Exists(headOfFile + LastKeywordTn))
				{
					continue;
				}

				// 読込
				SortedList<int, CommAreaRw_CsvElement> param = ReadMotorParam(file);
				// A read failure gives an empty list, so the Count check catches it. Addresses
				// 2222 and 2216 are required because they supply the two values stored below.
				if (param.Count == 0 || !param.ContainsKey(2222) || !param.ContainsKey(2216))
				{
					// 異常があった場合は除外
					continue;
				}

				// 概要ファイル追加
				BriefMotorInfo info = new BriefMotorInfo()
				{
					ShowName = motorName.ToUpper(),
					FilePath = BriefCustomDir,
					FileParam = motorName + LastKeywordParam,
					FileSp01 = motorName + LastKeywordSp01,
					FileSp02 = motorName + LastKeywordSp02,
					FileTorqueSpeed = motorName + LastKeywordTn,
					RotorInertia = param[2222].Data * 1000000,
					RatedTorque = param[2216].Data
				};
				brief.Add(info);
			}

			// 0件ならエラー
			if (brief.Count == 0)
			{
				return false;
			}

			// ファイル作成
			BriefMotorFile briefMotors = new BriefMotorFile()
			{
				Version = 0,
				BriefMotors = brief
			};

			try
			{
				// FileMode.Create truncates an existing index; the output is UTF-8 JSON indented
				// by two spaces.
				using (FileStream fileStream = new FileStream(briefFile, FileMode.Create, FileAccess.Write))
				{
					using (XmlDictionaryWriter jsonWriter = JsonReaderWriterFactory.CreateJsonWriter(fileStream, Encoding.UTF8, true, true, "  "))
					{
						DataContractJsonSerializer jsonToTxt = new DataContractJsonSerializer(typeof(BriefMotorFile));
						jsonToTxt.WriteObject(jsonWriter, briefMotors);
					}
				}
			}
			catch (Exception e)
			{
				ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
				log.Error(e.Message);
				log.Error(e.StackTrace);
				return false;
			}
			return true;
		}

		/// <summary>モータ用のCSVファイル読込</summary>
		public SortedList<int, CommAreaRw_CsvElement> ReadMotorParam(string fileName)
		{
			SortedList<int, CommAreaRw_CsvElement> csvSortList = new SortedList<int, CommAreaRw_CsvElement>();
			try
			{
				using (StreamReader streamReader = new StreamReader(fileName, Encoding.UTF8))
				{
					// The invariant culture makes numbers parse the same way whatever the system
					// locale is.
					using (CsvReader csvReader = new CsvReader(streamReader, System.Globalization.CultureInfo.InvariantCulture))
					{
						IEnumerable<CommAreaRw_CsvElement> records = csvReader.GetRecords<CommAreaRw_CsvElement>();
						foreach (CommAreaRw_CsvElement record in records)
						{
							CommAreaRw_CsvElement csv = new CommAreaRw_CsvElement()
							{
								Address = record.Address,
								Item = record.Item,
								Unit = record.Unit,
								Data = record.Data
							};
							// Rows are keyed by Address. A duplicate address makes Add throw, and
							// the catch then rejects the whole file.
							csvSortList.Add(csv.Address, csv);
						}
					}
				}
			}
			catch (Exception e)
			{
				ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
				log.Error(e.Message);
				log.Error(e.StackTrace);
				// Any error throws away the rows already read and returns an empty list, never
				// null.
				return new SortedList<int, CommAreaRw_CsvElement>();
			}
			return csvSortList;
		}
	}

	[DataContract]
	public class BriefMotorInfo
	{
		[DataMember(Order = 0)]
		public string ShowName { get; set; }

		[DataMember(Order = 1)]
		public string FilePath { get; set; }

		[DataMember(Order = 2)]
		public string FileParam { get; set; }

		[DataMember(Order = 3)]
		public string FileSp01 { get; set; }

		[DataMember(Order = 4)]
		public string FileSp02 { get; set; }

		[DataMember(Order = 5)]
		public string FileTorqueSpeed { get; set; }

		[DataMember(Order = 6)]
		public double RotorInertia { get; set; }

		[DataMember(Order = 7)]
		public double RatedTorque { get; set; }

		/// <summary>
		/// These paths are built by plain concatenation, so FilePath must end with a separator, as
		/// BriefCustomDir does.
		/// </summary>
		public string FileParamPath { get { return FilePath + FileParam; } }

		public string FileSp01Path { get { return FilePath + FileSp01; } }

		public string FileSp02Path { get { return FilePath + FileSp02; } }

		public string FileTorqueSpeedPath { get { return FilePath + FileTorqueSpeed; } }
	}
}
