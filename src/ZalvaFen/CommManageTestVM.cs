/*
 * Drives a test screen that exercises the communication manager against one of ten preset tables
 * of axis, address and value rows, chosen by stepping a wrapped index up or down. Read and Write
 * send only rows whose address is in the parameter manager's axis 0 map and mark the rest with
 * -9999. ReadEx and WriteEx send every row along with a format loaded by ExId. Each request
 * restarts one shared stopwatch, and a callback later reports the result with the elapsed
 * milliseconds and fills the rows. Waveform capture keeps the first trace of each sample in a
 * 100-slot ring buffer and copies it into the rows when capture ends.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;

using MotorSupport.ViewModel;
using MotorSupport.Comm;
using MotorSupport.Param;



namespace MotorSupport.ZalvaFen
{
    class CommManageTestVM : ViewModelBase
    {
        #region フィールド

        // ＜プロパティ関連＞
        public ObservableCollection<TestItem> _testTable;
        /// <summary>
        /// Shown until the first request, then replaced by "running ..." or by a result name with
        /// the elapsed time.
        /// </summary>
        private string _testResult  = "-";
        private string _testPattern = "";
        private int _exId = 1;
        private int _storeCount = 0;
        /// <summary>
        /// Passed as the interval argument of CommandWaveformStart when a capture starts.
        /// </summary>
        private int _waveformInterval = 10; //10ms
        /// <summary>
        /// TestWaveformStart_StoreProcess checks only for the value 1. Any other value makes it
        /// return false for every sample.
        /// </summary>
        private int _waveformOption = 0;    // 0:start/finish, 1:start, 2:continue(not Impremented)

        // ＜プロパティ＞
        public ObservableCollection<TestItem> TestTable
        {
            get => _testTable;
            set => SetProperty(ref _testTable, value);
        }

        /// <summary>
        /// Has no backing field. The value lives in the ParamManage singleton's AxisInfo[0], so it
        /// is shared with every other user of that object. That is why the change notice is raised
        /// by hand rather than through SetProperty.
        /// </summary>
        public int TargetAxis0
        {
            get => _paramManage.AxisInfo[0].SlaveAddress;
            set
            {
                _paramManage.AxisInfo[0].SlaveAddress = value;
                OnPropertyChanged("TargetAxis0");
            }
        }

        /// <summary>
        /// Same pattern as TargetAxis0, bound to AxisInfo[1].
        /// </summary>
        public int TargetAxis1
        {
            get => _paramManage.AxisInfo[1].SlaveAddress;
            set
            {
                _paramManage.AxisInfo[1].SlaveAddress = value;
                OnPropertyChanged("TargetAxis1");
            }
        }

        /// <summary>
        /// Same pattern as TargetAxis0, bound to AxisInfo[2].
        /// </summary>
        public int TargetAxis2
        {
            get => _paramManage.AxisInfo[2].SlaveAddress;
            set
            {
                _paramManage.AxisInfo[2].SlaveAddress = value;
                OnPropertyChanged("TargetAxis2");
            }
        }

        /// <summary>
        /// Same pattern as TargetAxis0, bound to AxisInfo[3].
        /// </summary>
        public int TargetAxis3
        {
            get => _paramManage.AxisInfo[3].SlaveAddress;
            set
            {
                _paramManage.AxisInfo[3].SlaveAddress = value;
                OnPropertyChanged("TargetAxis3");
            }
        }

        public string TestResult
        {
            get => _testResult;
            set => SetProperty(ref _testResult, value);
        }

        /// <summary>
        /// Label for the current preset, set on each TestConfig call.
        /// </summary>
        public string TestPattern
        {
            get => _testPattern;
            set => SetProperty(ref _testPattern, value);
        }

        /// <summary>
        /// Chooses both the format that GetSpecialDataFormat loads and the id passed to
        /// CommandReadEx and CommandWriteEx. Both calls take it from the same property, so they
        /// always agree.
        /// </summary>
        public int ExId
        {
            get => _exId;
            set => SetProperty(ref _exId, value);
        }

        public int WaveformInterval
        {
            get => _waveformInterval;
            set => SetProperty(ref _waveformInterval, value);
        }

        public int WaveformOption
        {
            get => _waveformOption;
            set => SetProperty(ref _waveformOption, value);
        }


        // ＜参照＞
        private readonly CommManage   _commManage  = CommManage.GetInstance();
        /// <summary>
        /// Used for the axis slave addresses, for the address check in CheckParamAddress, and as
        /// the source of values after a successful TestRead.
        /// </summary>
        private readonly ParamManage  _paramManage = ParamManage.GetInstance();



        // キーによる数値加減算用 ---------------------------------------------------
        int _testNum = 0;
        /// <summary>
        /// Equals the number of cases in TestConfig (0 to 9), so wrapping modulo this value always
        /// lands on a defined preset.
        /// </summary>
        private readonly int _testNumMax = 10;

        // 計時用 ------------------------------
        private readonly Stopwatch _stopWatch = new Stopwatch();

        // 波形取得データ格納用 ----------------
        double[] _storeData = new double[100];

        // 波形取得 動作時間確認用 ------------
        private readonly Stopwatch _waveformWatch = new Stopwatch();
        #endregion




        #region コマンド

        public ICommand Button_TestInc       { get; private set; }
        public ICommand Button_TestDec       { get; private set; }

        public ICommand Button_Read          { get; private set; }
        public ICommand Button_Write         { get; private set; }

        public ICommand Button_ReadEx        { get; private set; }
        public ICommand Button_WriteEx       { get; private set; }

        public ICommand Button_WaveformStart { get; private set; }
        public ICommand Button_WaveformCancel{ get; private set; }

        #endregion




        #region コンストラクタ、デストラクタ
        /// <summary>
        /// TestConfig runs before the commands are created, so TestTable already holds rows when
        /// any command first fires.
        /// </summary>
        public CommManageTestVM()
        {
            // テスト用の項目セットアップ
            TestConfig(_testNum);


            // コマンドのバインド
            Button_TestInc = CreateCommand((object v) => TestInc(), null);
            Button_TestDec = CreateCommand((object v) => TestDec(), null);

            Button_Read = CreateCommand((object v) => TestRead(), null);
            Button_Write = CreateCommand((object v) => TestWrite(), null);

            Button_ReadEx = CreateCommand((object v) => TestReadEx(), null);
            Button_WriteEx = CreateCommand((object v) => TestWriteEx(), null);

            Button_WaveformStart = CreateCommand((object v) => TestWaveformStart(), null);
            Button_WaveformCancel = CreateCommand((object v) => TestWaveformCancel(), null);
        }
        #endregion


        #region テスト用コンフィグ切り替え関数

        /// <summary>
        ///  テスト項目の切り替え操作関数　＜＜＜外部入力用＞＞＞
        /// </summary>
        public void TestInc()
        {
            // Steps forward and wraps. For example, with _testNum = 9: (10 + 9 + 1) % 10 = 0.
            _testNum = (_testNumMax + _testNum + 1) % _testNumMax;
            TestConfig(_testNum);
        }


        /// <summary>
        ///  テスト項目の切り替え操作関数　＜＜＜外部入力用＞＞＞
        /// </summary>
        public void TestDec()
        {
            // Adding _testNumMax keeps the dividend non-negative, because C# % keeps the sign of
            // the dividend. For example, from 0: (10 + 0 - 1) % 10 = 9, where (0 - 1) % 10 would
            // give -1.
            _testNum = (_testNumMax + _testNum - 1) % _testNumMax;
            TestConfig(_testNum);
        }


        /// <summary>
        ///  任意の番号に対応するデータ登録　＜＜＜内部使用用＞＞＞
        /// </summary>
        private void TestConfig(int num)
        {
            // Each case assigns a new collection rather than editing the old one, so values read
            // into the previous table are dropped. A num outside 0 to 9 leaves TestPattern and
            // TestTable unchanged.
            switch (num)
            {
                // 0. Read テスト（９領域全て）
                case 0:
                    // Data = -1 marks a row not yet read. A successful read overwrites it only for
                    // addresses that pass CheckParamAddress.
                    TestPattern = "[0] Read - All erea";
                    TestTable = new ObservableCollection<TestItem>() { 
                        new TestItem { Axis = 0, Address = 0,    Data = -1 },
                        new TestItem { Axis = 0, Address = 1,    Data = -1 },
                        new TestItem { Axis = 0, Address = 2,    Data = -1 },
                        new TestItem { Axis = 0, Address = 3,    Data = -1 },
                        new TestItem { Axis = 0, Address = 9,    Data = -1 },
                        new TestItem { Axis = 0, Address = 1000, Data = -1 },
                        new TestItem { Axis = 0, Address = 1001, Data = -1 },
                        new TestItem { Axis = 0, Address = 1002, Data = -1 },
                        new TestItem { Axis = 0, Address = 1004, Data = -1 },
                        new TestItem { Axis = 0, Address = 2000, Data = -1 },
                        new TestItem { Axis = 0, Address = 2001, Data = -1 },
                        new TestItem { Axis = 0, Address = 2200, Data = -1 },
                        new TestItem { Axis = 0, Address = 2202, Data = -1 },
                        new TestItem { Axis = 0, Address = 3000, Data = -1 },
                        new TestItem { Axis = 0, Address = 3001, Data = -1 },
                        new TestItem { Axis = 0, Address = 3200, Data = -1 },
                        new TestItem { Axis = 0, Address = 3202, Data = -1 },
                    };
                    break;

                // 1. Read テスト（長い連続領域）
                case 1:
                    // Mostly consecutive addresses, so one request covers a long run.
                    TestPattern = "[1] Read - Large size";
                    TestTable = new ObservableCollection<TestItem>() { 
                        new TestItem { Axis = 0, Address = 2000, Data = -1 },
                        new TestItem { Axis = 0, Address = 2001, Data = -1 },
                        new TestItem { Axis = 0, Address = 2002, Data = -1 },
                        new TestItem { Axis = 0, Address = 2003, Data = -1 },
                        new TestItem { Axis = 0, Address = 2004, Data = -1 },
                        new TestItem { Axis = 0, Address = 2005, Data = -1 },
                        new TestItem { Axis = 0, Address = 2006, Data = -1 },
                        new TestItem { Axis = 0, Address = 2007, Data = -1 },
                        new TestItem { Axis = 0, Address = 2008, Data = -1 },
                        new TestItem { Axis = 0, Address = 2009, Data = -1 },
                        new TestItem { Axis = 0, Address = 3200, Data = -1 },
                        new TestItem { Axis = 0, Address = 3202, Data = -1 },
                        new TestItem { Axis = 0, Address = 3204, Data = -1 },
                        new TestItem { Axis = 0, Address = 3206, Data = -1 },
                        new TestItem { Axis = 0, Address = 3208, Data = -1 },
                    };
                    break;

                // 2. Read テスト（バラバラで連続ではない領域）
                case 2:
                    // Addresses with gaps, testing reads of scattered locations.
                    TestPattern = "[2] Read - Skip";
                    TestTable = new ObservableCollection<TestItem>() { 
                        new TestItem { Axis = 0, Address = 2000, Data = -1 },
                        new TestItem { Axis = 0, Address = 2001, Data = -1 },
                        new TestItem { Axis = 0, Address = 2010, Data = -1 },
                        new TestItem { Axis = 0, Address = 2210, Data = -1 },
                        new TestItem { Axis = 0, Address = 2212, Data = -1 },
                        new TestItem { Axis = 0, Address = 2216, Data = -1 },
                        new TestItem { Axis = 0, Address = 2218, Data = -1 },
                        new TestItem { Axis = 0, Address = 3001, Data = -1 },
                        new TestItem { Axis = 0, Address = 3003, Data = -1 },
                        new TestItem { Axis = 0, Address = 3204, Data = -1 },
                        new TestItem { Axis = 0, Address = 3208, Data = -1 },
                        new TestItem { Axis = 0, Address = 3210, Data = -1 },
                    };
                    break;

                // 3. Read テスト（2000～2040の範囲でペア毎に取得する領域）
                case 3:
                    // Same -1 placeholder scheme as case 0, over a different address set.
                    TestPattern = "[3] Read - Pair";
                    TestTable = new ObservableCollection<TestItem>() { 
                        new TestItem { Axis = 0, Address = 0,    Data = -1 },
                        new TestItem { Axis = 0, Address = 1,    Data = -1 },
                        new TestItem { Axis = 0, Address = 2,    Data = -1 },
                        new TestItem { Axis = 0, Address = 3,    Data = -1 },
                        new TestItem { Axis = 0, Address = 9,    Data = -1 },
                        new TestItem { Axis = 0, Address = 2000, Data = -1 },
                        new TestItem { Axis = 0, Address = 2001, Data = -1 },
                        new TestItem { Axis = 0, Address = 2028, Data = -1 },
                        new TestItem { Axis = 0, Address = 2029, Data = -1 },
                        new TestItem { Axis = 0, Address = 2030, Data = -1 },
                        new TestItem { Axis = 0, Address = 2031, Data = -1 },
                        new TestItem { Axis = 0, Address = 2032, Data = -1 },
                        new TestItem { Axis = 0, Address = 2033, Data = -1 },
                        new TestItem { Axis = 0, Address = 2034, Data = -1 },
                        new TestItem { Axis = 0, Address = 2035, Data = -1 },
                        new TestItem { Axis = 0, Address = 2036, Data = -1 },
                        new TestItem { Axis = 0, Address = 2037, Data = -1 },
                        new TestItem { Axis = 0, Address = 2200, Data = -1 },
                        new TestItem { Axis = 0, Address = 2202, Data = -1 },
                        new TestItem { Axis = 0, Address = 2210, Data = -1 },
                        new TestItem { Axis = 0, Address = 2212, Data = -1 },
                        new TestItem { Axis = 0, Address = 2214, Data = -1 },
                        new TestItem { Axis = 0, Address = 2216, Data = -1 },
                        new TestItem { Axis = 0, Address = 2218, Data = -1 },
                        new TestItem { Axis = 0, Address = 2220, Data = -1 },
                    };
                    break;

                // 4. Write テスト
                case 4:
                    // Here Data is the value TestWrite sends, not a placeholder. Some rows carry
                    // fractional values, so a later read shows whether the fraction survives.
                    TestPattern = "[4] Write";
                    TestTable = new ObservableCollection<TestItem>() { 
                        new TestItem { Axis = 0, Address = 0,    Data = 0 },
                        new TestItem { Axis = 0, Address = 1,    Data = 1 },
                        new TestItem { Axis = 0, Address = 2,    Data = 1 },
                        new TestItem { Axis = 0, Address = 3,    Data = 1 },
                        new TestItem { Axis = 0, Address = 9,    Data = 1 },
                        new TestItem { Axis = 0, Address = 2000, Data = 8000 },
                        new TestItem { Axis = 0, Address = 2001, Data = 8001 },
                        new TestItem { Axis = 0, Address = 2028, Data = 8028 },
                        new TestItem { Axis = 0, Address = 2029, Data = 8029 },
                        new TestItem { Axis = 0, Address = 2030, Data = 8030 },
                        new TestItem { Axis = 0, Address = 2031, Data = 8031 },
                        new TestItem { Axis = 0, Address = 2032, Data = 8032 },
                        new TestItem { Axis = 0, Address = 2033, Data = 8033 },
                        new TestItem { Axis = 0, Address = 2034, Data = 8034 },
                        new TestItem { Axis = 0, Address = 2035, Data = 8035 },
                        new TestItem { Axis = 0, Address = 2036, Data = 8036 },
                        new TestItem { Axis = 0, Address = 2037, Data = 8037 },
                        new TestItem { Axis = 0, Address = 2200, Data = 8200.625 },
                        new TestItem { Axis = 0, Address = 2202, Data = 8202.625 },
                        new TestItem { Axis = 0, Address = 2210, Data = 8210.625 },
                        new TestItem { Axis = 0, Address = 2212, Data = 8212.625 },
                        new TestItem { Axis = 0, Address = 2214, Data = 8214.625 },
                        new TestItem { Axis = 0, Address = 2216, Data = 8216.625 },
                        new TestItem { Axis = 0, Address = 2218, Data = 8218.625 },
                        new TestItem { Axis = 0, Address = 2220, Data = 8220.625 },
                    };
                    break;

                // 5. ReadEx テスト（ID=1,2）
                case 5:
                    // For ReadEx, addresses are not checked against the parameter map. Every row
                    // is sent and matched to the reply by position.
                    TestPattern = "[5] ReadEx - ID=1,2";
                    TestTable = new ObservableCollection<TestItem>() { 
                        new TestItem { Axis = 0, Address = 0,    Data = -1 },
                        new TestItem { Axis = 0, Address = 1,    Data = -1 },
                        new TestItem { Axis = 0, Address = 2,    Data = -1 },
                        new TestItem { Axis = 0, Address = 3,    Data = -1 },
                        new TestItem { Axis = 0, Address = 4,    Data = -1 },
                        new TestItem { Axis = 0, Address = 6,    Data = -1 },
                        new TestItem { Axis = 0, Address = 8,    Data = -1 },
                        new TestItem { Axis = 0, Address = 10,   Data = -1 },
                        new TestItem { Axis = 0, Address = 12,   Data = -1 },
                        new TestItem { Axis = 0, Address = 14,   Data = -1 },
                        new TestItem { Axis = 0, Address = 16,   Data = -1 },
                        new TestItem { Axis = 0, Address = 18,   Data = -1 },
                    };
                    break;

                // 6. WriteEx テスト（ID=1,2）
                case 6:
                    // Each Data value is sent as is by TestWriteEx together with the format loaded
                    // for ExId.
                    TestPattern = "[6] WriteEx - ID=1,2";
                    TestTable = new ObservableCollection<TestItem>() { 
                        new TestItem { Axis = 0, Address = 0,    Data = 8000 },
                        new TestItem { Axis = 0, Address = 1,    Data = 8001 },
                        new TestItem { Axis = 0, Address = 2,    Data = 8002 },
                        new TestItem { Axis = 0, Address = 3,    Data = 8003 },
                        new TestItem { Axis = 0, Address = 4,    Data = 8004.625 },
                        new TestItem { Axis = 0, Address = 6,    Data = 8006.625 },
                        new TestItem { Axis = 0, Address = 8,    Data = 8008.625 },
                        new TestItem { Axis = 0, Address = 10,   Data = 8010.625 },
                        new TestItem { Axis = 0, Address = 12,   Data = 8012.625 },
                        new TestItem { Axis = 0, Address = 14,   Data = 8014.625 },
                        new TestItem { Axis = 0, Address = 16,   Data = 8016.625 },
                        new TestItem { Axis = 0, Address = 18,   Data = 8018.625 },
                    };
                    break;

                // 7. ReadEx テスト（ID=4）
                case 7:
                    // Same position-matched ReadEx scheme as case 5, used with a different ExId.
                    TestPattern = "[7] ReadEx - ID=4";
                    TestTable = new ObservableCollection<TestItem>() { 
                        new TestItem { Axis = 0, Address = 0,    Data = -1 },
                        new TestItem { Axis = 0, Address = 2,    Data = -1 },
                        new TestItem { Axis = 0, Address = 4,    Data = -1 },
                        new TestItem { Axis = 0, Address = 6,    Data = -1 },
                        new TestItem { Axis = 0, Address = 7,    Data = -1 },
                    };
                    break;

                // 8. WriteEx テスト（ID=4）
                case 8:
                    // Values for TestWriteEx with a different ExId. Rows mix fractional and whole
                    // numbers.
                    TestPattern = "[8] WriteEx - ID=4";
                    TestTable = new ObservableCollection<TestItem>() { 
                        new TestItem { Axis = 0, Address = 0,    Data = 8000.625 },
                        new TestItem { Axis = 0, Address = 2,    Data = 8002.625 },
                        new TestItem { Axis = 0, Address = 4,    Data = 8004.625 },
                        new TestItem { Axis = 0, Address = 6,    Data = 8006 },
                        new TestItem { Axis = 0, Address = 7,    Data = 8007 },
                    };
                    break;

                // 9. Waveform テスト
                case 9:
                    // Builds one row per _storeData slot (100 rows), so the finish callback can
                    // copy the buffer into the table by index. Address here is just the slot
                    // index.
                    TestPattern = "[9] Waveform";
                    TestTable = new ObservableCollection<TestItem>() {};
                    for(int i=0; i<_storeData.Length; i++)
                    {
                        TestTable.Add(new TestItem { Axis = 0, Address = i,    Data = -1 });
                    }
                    break;
            }
        }
        #endregion






        #region Read/Write（アクセス可能＝登録内容を参照する形式の読み込み関数）
        /// <summary>
        /// The request carries only axis and address. Rows that fail CheckParamAddress get -9999
        /// right away and are left out of the request. The check always uses axis 0's map, whatever
        /// the row's Axis value.
        /// </summary>
        public void TestRead()
        {
            // 登録したアドレスのみ取得コマンドを作成
            List<CommManage_RwParameter> cmd = new List<CommManage_RwParameter>();
            foreach(var it in TestTable)
            {
                if(CheckParamAddress(it.Address))
                {
                    cmd.Add(new CommManage_RwParameter { Axis=it.Axis, Address=it.Address });
                }
                else
                {
                    it.Data = -9999;
                }
            }

            // コマンドリクエスト
            TestResult = "running ...";
            // Restarting just before the request makes the elapsed time span from sending to the
            // callback.
            _stopWatch.Restart();

            // On Success the status waits for TestRead_Callback. Any other return stops the timer
            // and shows that result at once.
            var result = _commManage.CommandRead(cmd.ToArray(), TestRead_Callback);
            if(result != CommManage_Result.Success)
            {
                _stopWatch.Stop();
                TestResult = result.ToString() + TimeStamp();
            }
        }

        /// <summary>
        /// Does not use readData. For each row that passes CheckParamAddress, it takes the value
        /// from _paramManage.GetMotorData. Rows marked -9999 keep that mark, and on failure the
        /// table is left as it was.
        /// </summary>
        private void TestRead_Callback(CommManage_Result result, CommManage_RwParameter[] readData)
        {
            _stopWatch.Stop();
            TestResult = result.ToString() + TimeStamp();

            // 失敗時は何もしない
            if(result != CommManage_Result.Success) return;


            // 取得成功時はパラメータ管理部から有効なアドレスの値を取得して格納する
            foreach(var it in TestTable)
            {
                if(CheckParamAddress(it.Address))
                {
                    it.Data = _paramManage.GetMotorData(it.Axis, it.Address);
                }
            }
        }


        /// <summary>
        /// Same filtering as TestRead, but each sent entry carries the row's Data. An unknown
        /// address loses its Data to -9999 before anything is sent.
        /// </summary>
        public void TestWrite()
        {
            // 登録したアドレスのみ、格納されている値を書き込む
            List<CommManage_RwParameter> cmd = new List<CommManage_RwParameter>();
            foreach(var it in TestTable)
            {
                if(CheckParamAddress(it.Address))
                {
                    cmd.Add(new CommManage_RwParameter { Axis=it.Axis, Address=it.Address, Data=it.Data });
                }
                else
                {
                    it.Data = -9999;
                }
            }

            // コマンドリクエスト
            TestResult = "running ...";
            _stopWatch.Restart();

            var result = _commManage.CommandWrite(cmd.ToArray(), TestWrite_Callback);
            if(result != CommManage_Result.Success)
            {
                _stopWatch.Stop();
                TestResult = result.ToString() + TimeStamp();
            }
        }

        /// <summary>
        /// A write returns no data, so the callback only stops the timer and reports the result.
        /// </summary>
        private void TestWrite_Callback(CommManage_Result result)
        {
            _stopWatch.Stop();
            TestResult = result.ToString() + TimeStamp();
        }


        #endregion






        #region ReadEx/WriteEx（アクセス不可＝フォーマット定義にて登録するスペシャルコマンド形式の読み込み関数）
        /// <summary>
        /// Loads the format for ExId. GetLocationType turns it into an address-to-PType map that
        /// CommandReadEx receives with the request. Every row is sent in table order without the
        /// address check.
        /// </summary>
        public void TestReadEx()
        {
            // 特殊データフォーマット情報の取得確認
            SpecialDataFormat sdformat = GetSpecialDataFormat(ExId);

            // 特殊データフォーマット情報から、「取得領域」と「分割時に使用する型情報」を抽出
            Dictionary<int, PType> locationType = sdformat.GetLocationType();


            // 取得コマンドをすべて作成
            List<CommManage_RwParameter> cmd = new List<CommManage_RwParameter>();
            foreach(var it in TestTable)
            {
                cmd.Add(new CommManage_RwParameter { Axis=it.Axis, Address=it.Address });
            }


            // コマンドリクエスト
            TestResult = "running ...";
            _stopWatch.Restart();

            var result = _commManage.CommandReadEx(cmd.ToArray(), ExId, locationType, TestReadEx_Callback);
            if(result != CommManage_Result.Success)
            {
                _stopWatch.Stop();
                TestResult = result.ToString() + TimeStamp();
            }
        }

        /// <summary>
        /// Copies by position: readData[i] goes to TestTable[i]. The reply must be in request order
        /// and no longer than the table, or the indexer throws ArgumentOutOfRangeException. Rows
        /// past the reply's length keep their old Data.
        /// </summary>
        private void TestReadEx_Callback(CommManage_Result result, CommManage_RwParameter[] readData)
        {
            _stopWatch.Stop();
            TestResult = result.ToString() + TimeStamp();

            // 失敗時は何もしない
            if(result != CommManage_Result.Success) return;


            // 取得成功時は受信データの値を格納する
            for(int i=0; i<readData.Length; i++)
            {
                TestTable[i].Data = readData[i].Data;
            }
        }


        /// <summary>
        /// Mirrors TestReadEx but also sends each row's Data. The map from the loaded format goes
        /// to CommandWriteEx.
        /// </summary>
        public void TestWriteEx()
        {
            // 特殊データフォーマット情報の取得確認
            SpecialDataFormat sdformat = GetSpecialDataFormat(ExId);

            // 特殊データフォーマット情報から、「取得領域」と「分割時に使用する型情報」を抽出
            Dictionary<int, PType> locationType = sdformat.GetLocationType();


            // 取得コマンドをすべて作成
            List<CommManage_RwParameter> cmd = new List<CommManage_RwParameter>();
            foreach(var it in TestTable)
            {
                cmd.Add(new CommManage_RwParameter { Axis=it.Axis, Address=it.Address, Data=it.Data });
            }


            // コマンドリクエスト
            TestResult = "running ...";
            _stopWatch.Restart();

            var result = _commManage.CommandWriteEx(cmd.ToArray(), ExId, locationType, TestWriteEx_Callback);
            if(result != CommManage_Result.Success)
            {
                _stopWatch.Stop();
                TestResult = result.ToString() + TimeStamp();
            }
        }

        /// <summary>
        /// Like TestWrite_Callback, it only stops the timer and shows the result.
        /// </summary>
        private void TestWriteEx_Callback(CommManage_Result result)
        {
            _stopWatch.Stop();
            TestResult = result.ToString() + TimeStamp();
        }
        #endregion






        #region Waveform（アクセス可能＝登録内容を参照する形式の読み込み関数）
        /// <summary>
        /// Asks for four monitored signals on axis 0. TestWaveformStart_StoreProcess keeps only
        /// traces[0], so only the first target reaches the table. Unlike the other requests, the
        /// status shows the start result at once rather than "running ...".
        /// </summary>
        public void TestWaveformStart()
        {
            // 取得情報の作成
            CommManage_WaveformParameter[] wp = new CommManage_WaveformParameter[]
            {
                new CommManage_WaveformParameter { Axis=0, Target=CommManage_WaveformParameter.MonTarget.TorqueCommandRatio },
                new CommManage_WaveformParameter { Axis=0, Target=CommManage_WaveformParameter.MonTarget.MotorPositionFeedback },
                new CommManage_WaveformParameter { Axis=0, Target=CommManage_WaveformParameter.MonTarget.MotorSpeedFeedback },
                new CommManage_WaveformParameter { Axis=0, Target=CommManage_WaveformParameter.MonTarget.VibrationComponentTotal },
            };

            // 取得結果展開用
            _storeCount = 0;
            for(int i=0; i<_storeData.Length; i++)
            {
                _storeData[i] = 0;
            }

            // コマンドリクエスト
            _stopWatch.Restart();

            // Passes two callbacks: TestWaveformStart_Callback for completion and
            // TestWaveformStart_StoreProcess for each sample. The buffer and counter above are
            // reset before this call so a new capture starts at slot 0.
            var result = _commManage.CommandWaveformStart(wp, WaveformInterval, TestWaveformStart_Callback, TestWaveformStart_StoreProcess);
            TestResult = "[Waveform start]  " + result.ToString();

        }

        private void TestWaveformStart_Callback(CommManage_Result result)
        {
            _stopWatch.Stop();
            // Elapsed time is measured from the Restart in TestWaveformStart to this completion
            // call.
            TestResult = "[Waveform finish] " + result.ToString() + "    (" + ((int)_stopWatch.Elapsed.TotalMilliseconds) + " ms)";

            // 成功又は中止であればデータを確定させる
            if(result==CommManage_Result.Success || result==CommManage_Result.Cancel)
            {
                // Runs for Success and also for Cancel, so a cancelled capture still shows what
                // was gathered. Slots never written stay 0. The copy works row by row, so with
                // preset 9 the 100 rows match the 100 slots. A table with more than 100 rows would
                // run past _storeData and throw.
                int i=0;
                foreach(var it in TestTable)
                {
                    it.Data = _storeData[i];
                    i++;
                }
            }
        }

        /// <summary>
        /// Writes each sample into a ring. After 100 samples _storeCount wraps to 0, and sample 101
        /// overwrites slot 0, so after a wrap the slots are not in time order. With WaveformOption
        /// 1 it returns true exactly when the count wraps, the first time after sample 100. The
        /// second argument is not used.
        /// </summary>
        private bool TestWaveformStart_StoreProcess(double[] traces, long dummy)
        {
            _storeData[_storeCount] = traces[0];
            _storeCount = (_storeCount + 1) % _storeData.Length;

            // オプションにより中途終了の判定を行う
            if(WaveformOption == 1 && _storeCount == 0)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Shows CommandWaveformCancel's return at once. If the capture then ends with Cancel,
        /// TestWaveformStart_Callback still copies the buffer.
        /// </summary>
        public void TestWaveformCancel()
        {
            var result = _commManage.CommandWaveformCancel();
            TestResult = "[Waveform cancel] " + result.ToString();
        }
        #endregion







        #region 共通
        /// <summary>
        /// True when the address is a key in MotorInfo[0], the map for axis 0.
        /// </summary>
        private bool CheckParamAddress(int address)
        {
            return _paramManage.MotorInfo[0].ContainsKey(address);
        }

        /// <summary>
        /// Truncates the elapsed time to whole milliseconds. For example, 1234.7 ms gives "
        /// (1234 ms)".
        /// </summary>
        private string TimeStamp()
        {
            return string.Format($"    ({(int)_stopWatch.Elapsed.TotalMilliseconds}") + " ms)";
        }

        /// <summary>
        /// Always loads from axis 0, whatever the rows' Axis values.
        /// </summary>
        private SpecialDataFormat GetSpecialDataFormat(int id)
        {
            return ParamManage.GetInstance().SpecialData_LoadFormat(0, id);
        }
        #endregion




        #region テスト項目
        /// <summary>
        /// Each row raises change notices on its own, so setting Data from a callback updates the
        /// bound display without replacing the collection.
        /// </summary>
        public class TestItem : ViewModelBase
        {
            private int _axis;
            private int _address;
            private double _data;

            public int Axis
            {
                get => _axis;
                set => SetProperty(ref _axis, value);
            }

            public int Address
            {
                get => _address;
                set => SetProperty(ref _address, value);
            }

            public double Data
            {
                get => _data;
                set => SetProperty(ref _data, value);
            }
        }
        #endregion
    }
}
