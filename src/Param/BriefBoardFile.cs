/*
 * Keeps an index of board definitions as JSON, combining a system list with an optional custom
 * list in which custom entries come first. The custom list is rebuilt from the "*_param.json"
 * files in the custom folder whenever the index is missing or unreadable, or its entry count
 * differs from the number of files. Each built entry records the display name, the format type
 * read through ParamFormat, and the path of the board file; BriefBoardInfo re-reads that board
 * file to find its format file path. Failures are logged and reported through return values
 * instead of exceptions. For newly added custom files to appear, Application_MakeBrief has to run
 * before Application_LoadFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;

using log4net;

using MotorSupport.Comm;
using MotorSupport.Param;

namespace MotorSupport.Param
{
	[DataContract]
	public class BriefBoardFile
	{
		private static readonly string BriefFile = "./Param/BriefBoard.json";
		private static readonly string BriefCustomFile = "./Param/BriefBoardCustom.json";
		private static readonly string BriefCustomDir = "./Param/BoardCustom/";
		/// <summary>
		/// Only files ending in this suffix count as board definitions, both in the count check and
		/// when the index is built.
		/// </summary>
		private static readonly string LastKeywordParam = "_param.json";
		private static readonly string NameDefault = "BOARD1";

		[DataMember(Order = 0)]
		public int Version { get; set; }
		[DataMember(Order = 1)]
		public List<BriefBoardInfo> BriefBoards { get; set; }

		public bool Application_LoadFile()
		{
			// 読み込み
			BriefBoardFile briefBoards = new BriefBoardFile();
			// If the system list fails to load, this instance's Version and BriefBoards are left
			// as they were.
			bool loadSystem = briefBoards.LoadFile(BriefFile);
			if (!loadSystem)
			{
				return false;
			}

			// カスタムファイルの未作成
			if (!File.Exists(BriefCustomFile))
			{
				Version = briefBoards.Version;
				BriefBoards = briefBoards.BriefBoards;
				return true;
			}

			// 読み込み
			BriefBoardFile briefBoardsCustom = new BriefBoardFile();
			// An unreadable custom index is ignored, and the system list is used on its own.
			bool loadCustom = briefBoardsCustom.LoadFile(BriefCustomFile);
			if (!loadCustom)
			{
				Version = briefBoards.Version;
				BriefBoards = briefBoards.BriefBoards;
				return true;
			}

			Version = briefBoards.Version;
			// The custom list comes first and the system entries are appended to it, so 2 custom
			// boards and 5 system boards give 7 entries that begin with the custom ones. Version
			// always comes from the system file.
			BriefBoards = briefBoardsCustom.BriefBoards;
			BriefBoards.AddRange(briefBoards.BriefBoards);
			return true;
		}

		public void Application_MakeBrief()
		{
			// 概要ファイル作成
			bool needBrief = CheckBriefGeneration(BriefCustomFile, BriefCustomDir);
			// No rebuild happens when the folder is missing or empty, or when the index already
			// holds as many entries as there are files.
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
					DataContractJsonSerializer txtToJson = new DataContractJsonSerializer(typeof(BriefBoardFile));
					BriefBoardFile read = txtToJson.ReadObject(fileStream) as BriefBoardFile;

					// On success, both properties are replaced with the file's values. A missing
					// or malformed file is logged and makes the method return false.
					Version = read.Version;
					BriefBoards = read.BriefBoards;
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

			// Only counts are compared, so swapping one board file for another keeps the old
			// index.
			string[] files = Directory.GetFiles(targetDir, "*" + LastKeywordParam);
			int boardCount = files.Length;

			if (boardCount == 0)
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
			BriefBoardFile briefBoards = new BriefBoardFile();
			bool readRes = briefBoards.LoadFile(briefFile);
			if (!readRes)
			{
				// 読込失敗の場合は無条件で作り直し
				return true;
			}

			if (boardCount != briefBoards.BriefBoards.Count)
			{
				return true;
			}
			return false;
		}

		// 概要ファイル作成
		public bool MakeBriefFile(string briefFile, string targetDir)
		{
			// 各ファイル読込
			List<BriefBoardInfo> brief = new List<BriefBoardInfo>();
			string[] files = Directory.GetFiles(targetDir, "*" + LastKeywordParam);
			foreach (string file in files)
			{
				// 読込
				BriefBoardParam param = ReadBoardParam(file);
				// Board files that cannot be read, and boards whose format file fails to load, are
				// left out of the index.
				if (param == null)
				{
					// 異常があった場合は除外
					continue;
				}

				ParamFormat paramFormat = new ParamFormat();
				bool loadResult = paramFormat.LoadFile(param.FileParamFormat);
				if (!loadResult)
				{
					continue;
				}

				// 概要ファイル追加
				BriefBoardInfo info = new BriefBoardInfo()
				{
					ShowName = param.ShowName,
					FormatType = paramFormat.FormatType,
					FileBoard = file
				};
				brief.Add(info);
			}

			// 0件ならエラー
			if (brief.Count == 0)
			{
				// When there are no valid entries, nothing is written and any existing index stays
				// as it is.
				return false;
			}

			// ファイル作成
			BriefBoardFile briefBoards = new BriefBoardFile()
			{
				Version = 0,
				BriefBoards = brief
			};

			try
			{
				// FileMode.Create truncates an existing index. The writer produces UTF-8 JSON
				// indented by two spaces.
				using (FileStream fileStream = new FileStream(briefFile, FileMode.Create, FileAccess.Write))
				{
					using (XmlDictionaryWriter jsonWriter = JsonReaderWriterFactory.CreateJsonWriter(fileStream, Encoding.UTF8, true, true, "  "))
					{
						DataContractJsonSerializer jsonToTxt = new DataContractJsonSerializer(typeof(BriefBoardFile));
						jsonToTxt.WriteObject(jsonWriter, briefBoards);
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

		/// <summary>JSONファイルの読み込み</summary>
		public BriefBoardParam ReadBoardParam(string fileName)
		{
			try
			{
				using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				{
					DataContractJsonSerializer txtToJson = new DataContractJsonSerializer(typeof(BriefBoardParam));
					// Returns null when the file cannot be opened or parsed; the error is logged.
					return txtToJson.ReadObject(fileStream) as BriefBoardParam;
				}
			}
			catch (Exception e)
			{
				ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
				log.Error(e.Message);
				log.Error(e.StackTrace);
				return null;
			}
		}
	}

	[DataContract]
	public class BriefBoardInfo
	{
		[DataMember(Order = 0)]
		public string ShowName { get; set; }
		[DataMember(Order = 1)]
		public int FormatType { get; set; }
		[DataMember(Order = 2)]
		public string FileBoard { get; set; }

		public string FileParamFormat
		{
			get
			{
				// Each read opens and parses the board file again, and returns an empty string if
				// that file cannot be read.
				BriefBoardFile readBrief = new BriefBoardFile();
				BriefBoardParam boardParam = readBrief.ReadBoardParam(FileBoard);
				if (boardParam == null)
				{
					return "";
				}
				return boardParam.FileParamFormat;
			}
		}
	}
}
