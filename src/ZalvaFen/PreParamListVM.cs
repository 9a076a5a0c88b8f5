/*
 * View model for a window that lists sixteen fixed Modbus register entries and fills their integer
 * values from one axis on request. The constructor builds the table and binds ReadButton to
 * ModbusAction. ModbusAction walks the rows in order, awaits one single-register read per row
 * through the CommModbus instance, and stores each result in that row's DataI. AxisAddress is
 * edited as text and selects the unit the reads go to. A failed read stops the walk and reports
 * the result and the elapsed time in a message box.
 */
using MotorSupport.Comm;
using MotorSupport.ViewModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;


namespace MotorSupport.ZalvaFen
{
    internal class PreParamListVM : ViewModelBase
    {
        #region プロパティ 横からの制御
        /// <summary>
        /// Unit number used for every read; starts at 1 and is stored as an int, while the bound
        /// property exposes it as text.
        /// </summary>
        private int _axisAddress = 1;
        /// <summary>
        /// The setter parses with int.Parse, so a non-numeric or null value throws instead of being
        /// stored. For example, "3" stores 3, and setting "1" while it is already 1 raises no
        /// change notification.
        /// </summary>
        public string AxisAddress
        {
            get
            {
                return _axisAddress.ToString();
            }
            set
            {
                int address = int.Parse(value);
                if (_axisAddress == address) return;
                _axisAddress = address;
                OnPropertyChanged(nameof(AxisAddress));
            }
        }

        public ObservableCollection<MotorRead> _motorData;
        /// <summary>
        /// ModbusAction reads this property again on every loop pass, so the row count and the
        /// entries come from whatever collection it holds at that moment.
        /// </summary>
        public ObservableCollection<MotorRead> MotorData
        {
            get
            {
                return _motorData;
            }
            set
            {
                SetProperty(ref _motorData, value, nameof(MotorData));
            }
        }

        /// <summary>
        /// One register row. Address is the register that is read and DataI receives the raw
        /// integer result; ModbusAction does not touch Title, DataType, Unit or DataF.
        /// </summary>
        public class MotorRead : ViewModelBase
        {
            private int _address;
            public int Address
            {
                get
                {
                    return _address;
                }
                set
                {
                    SetProperty(ref _address, value, nameof(Address));
                }
            }

            private string _title;
            public string Title
            {
                get
                {
                    return _title;
                }
                set
                {
                    SetProperty(ref _title, value, nameof(Title));
                }
            }

            private int _dataType;
            public int DataType
            {
                get
                {
                    return _dataType;
                }
                set
                {
                    SetProperty(ref _dataType, value, nameof(DataType));
                }
            }

            private string _unit;
            public string Unit
            {
                get
                {
                    return _unit;
                }
                set
                {
                    SetProperty(ref _unit, value, nameof(Unit));
                }
            }

            private int _dataI;
            public int DataI
            {
                get
                {
                    return _dataI;
                }
                set
                {
                    SetProperty(ref _dataI, value, nameof(DataI));
                }
            }

            private double _dataF;
            public double DataF
            {
                get
                {
                    return _dataF;
                }
                set
                {
                    SetProperty(ref _dataF, value, nameof(DataF));
                }
            }
        }

        #endregion


        #region プロパティ コマンド

        /// <summary>
        /// Bound to the read button and set once in the constructor to start ModbusAction.
        /// </summary>
        public ICommand ReadButton
        {
            get;
            private set;
        }

        #endregion


        #region 関数（コンストラクタ）

        public PreParamListVM()
        {
            // Sixteen consecutive registers, 2000–2015, all starting with zero data, so a fully
            // successful ModbusAction pass issues sixteen reads.
            MotorData = new ObservableCollection<MotorRead>
            {
                new MotorRead{ Address = 2000, Title = "拡張用", DataType = 0, Unit = "-", DataI = 0, DataF = 0 },
                new MotorRead{ Address = 2001, Title = "PTP移動時最大速度", DataType = 0, Unit = "RPM", DataI = 0, DataF = 0 },
                new MotorRead{ Address = 2002, Title = "PTP移動時加速時間", DataType = 0, Unit = "ms", DataI = 0, DataF = 0 },
                new MotorRead{ Address = 2003, Title = "位置制御周波数", DataType = 0, Unit = "0.1Hz", DataI = 0, DataF = 0 },
                new MotorRead{ Address = 2004, Title = "速度制御周波数", DataType = 0, Unit = "Hz", DataI = 0, DataF = 0 },
                new MotorRead{ Address = 2005, Title = "電流制御周波数", DataType = 0, Unit = "Hz", DataI = 0, DataF = 0 },
                new MotorRead{ Address = 2006, Title = "オブザーバ周波数", DataType = 0, Unit = "Hz", DataI = 0, DataF = 0 },
                new MotorRead{ Address = 2007, Title = "速度フィードフォワード", DataType = 0, Unit = "%", DataI = 0, DataF = 0 },
                new MotorRead{ Address = 2008, Title = "位置フィードフォワード", DataType = 0, Unit = "%", DataI = 0, DataF = 0 },
                new MotorRead{ Address = 2009, Title = "位置決め完了幅", DataType = 0, Unit = "1/1000度", DataI = 0, DataF = 0 },
                new MotorRead{ Address = 2010, Title = "位置制御のデッドバンド", DataType = 0, Unit = "1/1000度", DataI = 0, DataF = 0 },
                new MotorRead{ Address = 2011, Title = "位置制御積分リミッタ番号", DataType = 0, Unit = "-", DataI = 0, DataF = 0 },
                new MotorRead{ Address = 2012, Title = "(予備)", DataType = 0, Unit = "-", DataI = 0, DataF = 0 },
                new MotorRead{ Address = 2013, Title = "弱め磁束制御", DataType = 0, Unit = "-", DataI = 0, DataF = 0 },
                new MotorRead{ Address = 2014, Title = "モータ機種番号", DataType = 0, Unit = "-", DataI = 0, DataF = 0 },
                new MotorRead{ Address = 2015, Title = "モータ極対数", DataType = 0, Unit = "-", DataI = 0, DataF = 0 },
            };

            ReadButton = CreateCommand(v =>
            {
                ModbusAction();
            });
        }

        #endregion


        #region 関数

        /// <summary>
        /// Declared async void so the command can start it. Each read is awaited before the next
        /// one begins, so requests to the unit never overlap.
        /// </summary>
        public async void ModbusAction ()
        {
            var sw = new Stopwatch();
            sw.Start();
            for (int sequenceNo = 0; sequenceNo < MotorData.Count; sequenceNo++)
            {
                // Reads the unit in AxisAddress with a count of 1.
                var result = await _commModbus.CommFunc03i_Async(_axisAddress, MotorData[sequenceNo].Address, 1);

                // Stops at the first failure. Rows before it keep their new values, this row and
                // later rows keep their old ones, and the box shows the result name and the time
                // so far.
                if (result.Result != CommModbus_Result.Success)
                {
                    sw.Stop();
                    MessageBox.Show($"{result.Result}{System.Environment.NewLine}{sw.ElapsedMilliseconds} ms");
                    return;
                }

                // Only the first returned word is used, which matches the count of 1 requested
                // above; DataF is left as it is.
                MotorData[sequenceNo].DataI = (int)result.ReadData[0];

            }
            sw.Stop();
            MessageBox.Show($"{sw.ElapsedMilliseconds} ms");
        }

        #endregion


        #region 変数

        /// <summary>
        /// Obtained from CommModbus.GetInstance() as a field initializer, which runs before the
        /// constructor body, so it is ready before ReadButton can fire.
        /// </summary>
        readonly CommModbus _commModbus = CommModbus.GetInstance();

        #endregion
    }
}
