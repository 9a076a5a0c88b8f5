/*
 * View model for a test panel whose commands run separate trial routines. These round-trip sample
 * data through JSON files, write a random value into ParamManage, save or load Text1 through file
 * dialogs, toggle the servo on axis 0, and pass a list of position commands to CommandActionCp.
 * The constructor binds each command to one method, and Text1 and Text2 carry progress and results
 * back to the view. MakeJSON must run before GetJSON, because GetJSON opens the files MakeJSON
 * writes. TestCp reads the start position, builds one command per offset, and finishes in
 * TestCpCallback, which appends the end position and the run time.
 */
using MotorSupport.Comm;
using MotorSupport.Param;
using MotorSupport.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows.Input;

namespace MotorSupport.ZalvaFen
{
    internal class TrialEtcVM : ViewModelBase
    {
        #region プロパティ 横からの制御

        /// <summary>
        /// Status text for the JSON trials, and also the text that FileSave writes and FileLoad
        /// replaces; starts as "-".
        /// </summary>
        private string _text1 = "-";

        public string Text1
        {
            get
            {
                return _text1;
            }
            set
            {
                SetProperty(ref _text1, value, nameof(Text1));
            }
        }

        /// <summary>
        /// Result text for the servo toggle and the position-list trial; TestCpCallback appends to
        /// it rather than replacing it.
        /// </summary>
        private string _text2 = "-";

        public string Text2
        {
            get
            {
                return _text2;
            }
            set
            {
                SetProperty(ref _text2, value, nameof(Text2));
            }
        }

        #endregion


        #region プロパティ コマンド

        public ICommand Button_MakeJSON
        {
            get;
            private set;
        }

        public ICommand Button_GetJSON
        {
            get;
            private set;
        }

        public ICommand Button_DataChange
        {
            get;
            private set;
        }

        public ICommand Button_FileSave
        {
            get;
            private set;
        }

        public ICommand Button_FileLoad
        {
            get;
            private set;
        }

        public ICommand Button_UtilityServo
        {
            get;
            private set;
        }

        public ICommand Button_TestCp
        {
            get;
            private set;
        }

        #endregion


        #region 関数（コンストラクタ）

        /// <summary>
        /// Each command ignores its parameter and just calls one trial method.
        /// </summary>
        public TrialEtcVM()
        {
            Button_MakeJSON = CreateCommand(v =>
            {
                MakeJSON();
            });

            Button_GetJSON = CreateCommand(v =>
            {
                GetJSON();
            });

            Button_DataChange = CreateCommand(v =>
            {
                DataChange();
            });

            Button_FileSave = CreateCommand(v =>
            {
                FileSave();
            });

            Button_FileLoad = CreateCommand(v =>
            {
                FileLoad();
            });

            Button_UtilityServo = CreateCommand(v =>
            {
                UtilityServo();
            });

            Button_TestCp = CreateCommand(v =>
            {
                TestCp();
            });
        }
        #endregion


        #region 関数

        /// <summary>
        /// Writes the same two sample records three ways: as a plain list, as a SortedList keyed by
        /// Address, and wrapped in a BriefPack with a version and a name. The output goes to
        /// list1.json, list2.json and list3.json in the current working directory.
        /// </summary>
        public void MakeJSON()
        {
            // リスト準備
            var miniList = new List<MiniParam>();
            
            miniList.Add(new MiniParam { Address = 10, Item = "test10", Data = 10.1, IsHide = false });
            miniList.Add(new MiniParam { Address = 20, Item = "test20", Data = 20.2, IsHide = true });

            

            // 出力実験 1
            Text1 = "[出力実験 1] Run...";
            // FileMode.Create overwrites an existing file. If writing throws, Text1 is left at the
            // Run... message for that step.
            using (FileStream fs = new FileStream("./list1.json", System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<MiniParam>));
                ser.WriteObject(fs, miniList);
                Text1 = "[出力実験 1] Success";
            }
            

            // リスト準備
            var sortedList = new SortedList<int, MiniParam>();

            // Keys come from Address (10 and 20). SortedList.Add throws on a duplicate key, so two
            // records that share an Address cannot both be added.
            sortedList.Add(miniList[0].Address, miniList[0]);
            sortedList.Add(miniList[1].Address, miniList[1]);

            // 出力実験 2
            Text1 = "[出力実験 2] Run...";
            using (FileStream fs = new FileStream("./list2.json", System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                // SortedList implements IDictionary, so DataContractJsonSerializer writes it as an
                // array of Key/Value entries rather than as a plain list of records.
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(SortedList<int, MiniParam>));
                ser.WriteObject(fs, sortedList);
                Text1 = "[出力実験 2] Success";
            }

            // ふたたびリスト準備
            var brief = new BriefPack();

            brief.Version = 3.14;
            brief.Name = "hoge";
            // Location holds the same MiniParam objects as miniList, not copies of them.
            brief.Location = new List<MiniParam>();
            brief.Location.Add(miniList[0]);
            brief.Location.Add(miniList[1]);

            // 出力実験 3
            Text1 = "[出力実験 3] Run...";
            using (FileStream fs = new FileStream("./list3.json", System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(BriefPack));
                ser.WriteObject(fs, brief);
                Text1 = "[出力実験 3] Success";
            }
        }

        /// <summary>
        /// Reads back the three files MakeJSON writes, each with the serializer type it was written
        /// with. A read counts as working only when its step reaches the Success text.
        /// </summary>
        public void GetJSON()
        {
            // 取得実験 1
            Text1 = "[取得実験 1] Run...";
            // FileMode.Open throws FileNotFoundException if MakeJSON has not run in this working
            // directory, and Text1 is then left at this step's Run... message.
            using (FileStream fs = new FileStream("./list1.json", System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<MiniParam>));
                // The as cast yields null instead of throwing when the object read is not of this
                // type.
                var readObj = ser.ReadObject(fs) as List<MiniParam>;
                Text1 = "[取得実験 1] Success";
            }

            // 取得実験 2
            Text1 = "[取得実験 2] Run...";
            using (FileStream fs = new FileStream("./list2.json", System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(SortedList<int, MiniParam>));
                var readObj = ser.ReadObject(fs) as SortedList<int, MiniParam>;
                Text1 = "[取得実験 2] Success";
            }

            // 取得実験 3
            Text1 = "[取得実験 3] Run...";
            using (FileStream fs = new FileStream("./list3.json", System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(BriefPack));
                var readObj = ser.ReadObject(fs) as BriefPack;
                Text1 = "[取得実験 3] Success";
            }
        }

        /// <summary>
        /// Random.Next(0, 1000) returns a value from 0 to 999, for example 412. The value is logged
        /// to the console and stored in the first entry of the first MotorInfo group.
        /// </summary>
        private void DataChange()
        {
            Random random;

            random = new Random();

            var value = random.Next(0, 1000);

            Console.WriteLine("[Change value] " + value.ToString());

            _paramManage.MotorInfo[0][0].Data = value;
        }

        /// <summary>
        /// Saves only when the dialog returns true; on Cancel nothing happens. The chosen file gets
        /// Text1 as UTF-8 and its earlier content is replaced. Write errors go to log4net and are
        /// not shown to the user.
        /// </summary>
        private void FileSave()
        {
            var result = _saveDialog.ShowDialog();

            if (result == true)
            {
                try
                {
                    File.WriteAllText(_saveDialog.FileName, Text1, System.Text.Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    // The logger is named after the declaring type of the current method, which is
                    // TrialEtcVM.
                    var log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

                    log.Error(ex.Message);
                    log.Error(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Replaces Text1 with the whole chosen file read as UTF-8. On failure Text1 keeps its old
        /// value and the error goes only to the log.
        /// </summary>
        private void FileLoad()
        {
            var result = _openDialog.ShowDialog();

            if (result == true)
            {
                try
                {
                    Text1 = File.ReadAllText(_openDialog.FileName, System.Text.Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    var log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

                    log.Error(ex.Message);
                    log.Error(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Toggles the servo on axis 0, then reports its state from the third entry of the first
        /// MotorInfo group: 0 means off, and any other value means on.
        /// </summary>
        public void UtilityServo()
        {
            // サーボスイッチ入切りの動作テスト
            var result = CommManage.GetInstance().ToggleServo(0);

            // Any result other than Success is shown as a failure, and the servo state is not
            // read.
            if (result != CommManage_Result.Success)
            {
                Text2 = "失敗";
            }
            else if (ParamManage.GetInstance().MotorInfo[0][2].Data == 0)
            {
                Text2 = "サーボOFF";
            }
            else
            {
                Text2 = "サーボON";
            }
        }

        /// <summary>
        /// Each offset in the list below is added to the position read at the start, so the
        /// commanded motion is relative to wherever axis 0 currently is.
        /// </summary>
        public void TestCp()
        {
            var commManager = CommManage.GetInstance();

            CommManage_Result result;

            // 開始位置の読み込み
            result = commManager.ReadLocation(0, out var firstPos);

            // If the start position cannot be read, nothing is sent and Text2 is left unchanged.
            if (result != CommManage_Result.Success)
            {
                return;
            }
            else
            {
                // F3 gives three decimals, so 12.3456 shows as 12.346. This line replaces any
                // earlier Text2, which lets the callback append to a fresh report.
                Text2 = $"開始位置 :  {firstPos:F3} 度";
            }


            // 位置指令リスト
            var keijyouList = new double[] { 0.0, 0.12, 0.48, 1.08, 1.92, 3.0, 4.32, 5.88, 7.68, 9.72, 12.0, 14.52, 17.28, 20.28, 23.52, 27.0, 30.72, 34.68, 38.88, 43.32, 48.0, 52.92, 58.08, 63.48, 69.12, 75.0, 81.12, 87.48, 94.08, 100.92, 108.0, 115.2, 122.4, 129.6, 136.8, 144.0, 151.2, 158.4, 165.6, 172.8, 180.0, 187.2, 194.4, 201.6, 208.8, 216.0, 223.2, 230.4, 237.6, 244.8, 252.0, 259.2, 266.4, 273.6, 280.8, 288.0, 295.2, 302.4, 309.6, 316.8, 324.0, 331.2, 338.4, 345.6, 352.8, 360.0, 367.2, 374.4, 381.6, 388.8, 396.0, 403.2, 410.4, 417.6, 424.8, 432.0, 439.2, 446.4, 453.6, 460.8, 468.0, 475.2, 482.4, 489.6, 496.8, 504.0, 511.2, 518.4, 525.6, 532.8, 540.0, 547.2, 554.4, 561.6, 568.8, 576.0, 583.2, 590.4, 597.6, 604.8, 612.0, 619.2, 626.4, 633.6, 640.8, 648.0, 655.2, 662.4, 669.6, 676.8, 684.0, 691.2, 698.4, 705.6, 712.8, 720.0, 727.2, 734.4, 741.6, 748.8, 756.0, 763.2, 770.4, 777.6, 784.8, 792.0, 799.2, 806.4, 813.6, 820.8, 828.0, 835.2, 842.4, 849.6, 856.8, 864.0, 871.2, 878.4, 885.6, 892.8, 900.0, 907.2, 914.4, 921.6, 928.8, 936.0, 943.2, 950.4, 957.6, 964.8, 972.0, 979.2, 986.4, 993.6, 1000.8, 1008.0, 1015.2, 1022.4, 1029.6, 1036.8, 1044.0, 1051.2, 1058.4, 1065.6, 1072.8, 1080.0, 1087.2, 1094.4, 1101.6, 1108.8, 1116.0, 1123.2, 1130.4, 1137.6, 1144.8, 1152.0, 1159.2, 1166.4, 1173.6, 1180.8, 1188.0, 1195.2, 1202.4, 1209.6, 1216.8, 1224.0, 1231.2, 1238.4, 1245.6, 1252.8, 1260.0, 1267.2, 1274.4, 1281.6, 1288.8, 1296.0, 1303.2, 1310.4, 1317.6, 1324.8, 1332.0, 1339.2, 1346.4, 1353.6, 1360.8, 1368.0, 1375.2, 1382.4, 1389.6, 1396.8, 1404.0, 1411.2, 1418.4, 1425.6, 1432.8, 1440.0, 1447.2, 1454.4, 1461.6, 1468.8, 1476.0, 1483.2, 1490.4, 1497.6, 1504.8, 1512.0, 1519.2, 1526.4, 1533.6, 1540.8, 1548.0, 1555.2, 1562.4, 1569.6, 1576.8, 1584.0, 1591.2, 1598.4, 1605.6, 1612.8, 1620.0, 1627.2, 1634.4, 1641.6, 1648.8, 1656.0, 1663.2, 1670.4, 1677.6, 1684.8, 1692.0, 1699.2, 1706.4, 1713.6, 1720.8, 1728.0, 1735.2, 1742.4, 1749.6, 1756.8, 1764.0, 1771.2, 1778.4, 1785.6, 1792.8, 1800.0, 1807.2, 1814.4, 1821.6, 1828.8, 1836.0, 1843.2, 1850.4, 1857.6, 1864.8, 1872.0, 1879.2, 1886.4, 1893.6, 1900.8, 1908.0, 1915.2, 1922.4, 1929.6, 1936.8, 1944.0, 1951.2, 1958.4, 1965.6, 1972.8, 1980.0, 1987.2, 1994.4, 2001.6, 2008.8, 2016.0, 2023.2, 2030.4, 2037.6, 2044.8, 2052.0, 2059.08, 2065.92, 2072.52, 2078.88, 2085.0, 2090.88, 2096.52, 2101.92, 2107.08, 2112.0, 2116.68, 2121.12, 2125.32, 2129.28, 2133.0, 2136.48, 2139.72, 2142.72, 2145.48, 2148.0, 2150.28, 2152.32, 2154.12, 2155.68, 2157.0, 2158.08, 2158.92, 2159.52, 2159.88, 2160.0, 2160.0 };

            // One command per offset, all sent to axis 0 and address 2200. For example, a start of
            // 10.0 with an offset of 0.12 gives Data 10.12. The final offset appears twice, so the
            // last two commands target the same position.
            var paramList = new List<CommManage_RwParameter>();

            foreach (var keijyou in keijyouList)
            {
                paramList.Add(new CommManage_RwParameter
                {
                    Axis = 0,

                    Address = 2200,

                    Data = firstPos + keijyou
                });
            }

            // ----- し　ん　こ　う -----
            commManager.CommandActionCp(0, paramList.ToArray(), TestCpCallback);
        }

        /// <summary>
        /// Called by CommandActionCp with the run result and the run time. On failure it appends
        /// the result name. Otherwise it reads the end position and appends it with the run time,
        /// so Text2 ends with the start line plus one or two more lines.
        /// </summary>
        private void TestCpCallback(CommManage_Result result, int actionTime)
        {
            if (result != CommManage_Result.Success)
            {
                Text2 += $"{Environment.NewLine}{result}";
                return;
            }

            // 終了位置の読み込み
            result = CommManage.GetInstance().ReadLocation(0, out var lastPos);

            if (result != CommManage_Result.Success)
            {
                Text2 += $"{Environment.NewLine}{result}";
                return;
            }

            Text2 += $"{Environment.NewLine}終了位置 :  {lastPos:F3} 度" + $"{Environment.NewLine}実行時間 :  {actionTime} ms";

        }

        #endregion


        #region 変数

        /// <summary>
        /// Static, so every TrialEtcVM shares this one dialog and it keeps the last chosen FileName
        /// between uses. The csv name and filter are only defaults, since FileSave writes Text1
        /// exactly as it is.
        /// </summary>
        static readonly Microsoft.Win32.SaveFileDialog _saveDialog = new Microsoft.Win32.SaveFileDialog
        {
            //ファイルダイアログのタイトルを指定
            Title = "パラメータのエクスポート",
            //デフォルトのファイル名を指定
            FileName = "sample.csv",
            //どんな種類のフィルタを使用するのかを指定
            Filter = "すべてのファイル|*.*|CSV ファイル|*.csv",
            // 「ファイルの種類」の初期選択を２番目のものにする
            FilterIndex = 2
        };

        /// <summary>
        /// Shared and set up the same way as the save dialog; FileLoad reads whatever file is
        /// picked, whatever its extension.
        /// </summary>
        static readonly Microsoft.Win32.OpenFileDialog _openDialog = new Microsoft.Win32.OpenFileDialog
        {
            //ファイルダイアログのタイトルを指定
            Title = "パラメータのインポート",
            //デフォルトのファイル名を指定
            FileName = "sample.csv",
            //どんな種類のフィルタを使用するのかを指定
            Filter = "すべてのファイル|*.*|CSV ファイル|*.csv",
            // 「ファイルの種類」の初期選択を２番目のものにする
            FilterIndex = 2
        };

        /// <summary>
        /// ParamManage instance obtained at construction. DataChange writes into it, while
        /// UtilityServo reads the servo state through ParamManage.GetInstance().
        /// </summary>
        private readonly ParamManage _paramManage = ParamManage.GetInstance();

        #endregion


        #region クラス

        /// <summary>
        /// Sample record for the JSON trials. Order fixes the member order in the written JSON,
        /// with Address first and IsHide last.
        /// </summary>
        [DataContract]
        class MiniParam
        {
            [DataMember(Order = 0)]
            public int Address
            {
                get;
                set;
            }

            [DataMember(Order = 1)]
            public string Item
            {
                get;
                set;
            }

            [DataMember(Order = 2)]
            public double Data
            {
                get;
                set;
            }

            [DataMember(Order = 3)]
            public bool IsHide
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Wrapper used by the third trial to nest a list of MiniParam inside an object that also
        /// has Version and Name.
        /// </summary>
        [DataContract]
        class BriefPack
        {
            [DataMember(Order = 0)]
            public double Version
            {
                get;
                set;
            }

            [DataMember(Order = 1)]
            public string Name
            {
                get;
                set;
            }

            /// <summary>
            /// Stays null after deserialization if the JSON has no Location member, because
            /// DataContract deserialization does not run constructors or initializers.
            /// </summary>
            [DataMember(Order = 2)]
            public List<MiniParam> Location
            {
                get;
                set;
            }
        }

        #endregion
    }
}
