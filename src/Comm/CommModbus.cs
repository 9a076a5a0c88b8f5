using System;
using System.IO.Ports;
using System.Reflection;
using System.Timers;
using log4net;
using System.Threading.Tasks;

namespace MotorSupport.Comm
{
    /// <summary>
    /// Singleton serial master: one port and one pending request at a time, with replies matched to
    /// the request by the DataReceived handler or the timeout timer.
    /// </summary>
    public class CommModbus
    {
        /// <summary>
        /// Reply timeout in milliseconds; it starts before the write, so it also covers the time
        /// spent sending.
        /// </summary>
        private static readonly double TimeOut_CommReceive = 200;     // タイムアウト時間
        private static readonly CommModbus _instance = new CommModbus();

        private SerialPort _serialPort = new SerialPort();
        private System.Timers.Timer _receiveTimer;        // タイムアウト用タイマ
        /// <summary>
        /// Replaced for every request; the receive and timeout handlers complete whichever one is
        /// current.
        /// </summary>
        private TaskCompletionSource<CommModbusRetPack> _commTask;

        private readonly object _objLock = new object();

        /// <summary>
        /// Byte count that CheckReceived waits for before it reads a reply.
        /// </summary>
        private int _receiveSize;
        /// <summary>
        /// When set, a silent line at timeout counts as success, since broadcast requests get no
        /// reply.
        /// </summary>
        private bool _broadcast;

        public byte[] SendData { get; private set; }
        public byte[] ReceiveData { get; private set; }
        public static CommModbus GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Turns off every error log written by this class when false.
        /// </summary>
        public bool IsLogOutput = true;     // 　ログ出力の有無


        private class CommModbusRetPack
        {
            public CommModbus_Result Result { get; set; }
            public byte[] ReceiveBytes;
        }

        /// <summary>
        /// Private so that only the shared instance from GetInstance exists.
        /// </summary>
        private CommModbus()
        {
        }

        /// <summary>
        /// Get SerialPort Name List
        /// </summary>
        /// <returns> Serial Port Name List </returns>
        public string[] GetPortNames()
        {
            return SerialPort.GetPortNames();
        }

        public bool IsOpen()
        {
            return _serialPort.IsOpen;
        }

        /// <summary>
        /// Connect Open
        /// </summary>
        /// <param name="port">Select Port</param>
        /// <param name="baudrate">Select BaudRate</param>
        /// <returns></returns>
        public bool Open(string port, int baudrate)
        {
            // A new SerialPort is built on every call, so the old one is closed first and its
            // handlers are left on the discarded object.
            if (_serialPort.IsOpen)
            {
                _serialPort.Close();
            }
            _serialPort = new SerialPort
            {
                PortName = port,
                BaudRate = baudrate,
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One
            };
            // Handlers are attached before Open so no early reply event is lost.
            _serialPort.DataReceived += CheckReceived;
            _receiveTimer = new System.Timers.Timer(TimeOut_CommReceive);
            _receiveTimer.Elapsed += ReceiveTimeout;
            // One-shot timer: each request restarts it, and it must not fire again after a reply.
            _receiveTimer.AutoReset = false;

            try
            {
                _serialPort.Open();
            }
            catch (Exception ex)
            {
                if (IsLogOutput == true)
                {
                    ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    log.Error(ex.Message);
                    log.Error(ex.StackTrace);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Connect Close
        /// </summary>
        public void Close()
        {
            _serialPort.Close();
        }

        /// <summary>
        /// Communicaiton Function
        /// </summary>
        /// <param name="sendData">Send Data</param>
        /// <param name="axis">axis number : if hex is 00, use broadcast</param>
        /// <param name="receiveSize">size expected to come back</param>
        /// <returns></returns>
        private Task<CommModbusRetPack> CommRunAsync(in byte[] sendData, int axis, int receiveSize)
        {
            Task<CommModbusRetPack> commTask;
            // The lock covers the whole exchange, from the write to the reply, so a second request
            // cannot replace _commTask while a reply is outstanding.
            lock (_objLock)
            {
                _commTask = new TaskCompletionSource<CommModbusRetPack>();
                if (_serialPort.IsOpen == false)
                {
                    _commTask.TrySetResult(new CommModbusRetPack
                    {
                        Result = CommModbus_Result.ErrorClosed,
                        ReceiveBytes = null
                    });
                    return _commTask.Task;
                }
                // Axis 0 is broadcast: no reply is expected, so the size is set too large to reach
                // and the exchange ends at the timeout.
                if (axis != 0)
                {
                    _broadcast = false;
                    _receiveSize = receiveSize;
                }
                else
                {
                    _broadcast = true;
                    _receiveSize = 256;     // 受け取り用のバッファを大きめに用意する
                }

                SendData = sendData;                    
                ReceiveData = null;
                // The timer starts before the write so a slow or blocked write still ends in a
                // timeout result.
                _receiveTimer.Start();
                // Stale bytes are dropped so a late reply to an earlier frame is not taken as this
                // reply.
                _serialPort.DiscardInBuffer();
                _serialPort.Write(sendData, 0, sendData.Length);

                commTask = _commTask.Task;

                // Blocks this thread until CheckReceived or ReceiveTimeout sets the result, at
                // most about the 200 ms timeout after the write.
                CommModbusRetPack retPack = commTask.Result;


                // 返事失敗時のログ出力
                if (retPack.Result != CommModbus_Result.Success)
                {
                    if (IsLogOutput == true)
                    {
                        string message = "Modbus communicaion error" + Environment.NewLine +
                                         "    Status       : " + retPack.Result.ToString() + Environment.NewLine +
                                         "    Send data    : " + BitConverter.ToString(sendData) + Environment.NewLine +
                                         "    Receive data : ";
                        if (retPack.ReceiveBytes == null)
                        {
                            message += "-";
                        }
                        else
                        {
                            message += BitConverter.ToString(retPack.ReceiveBytes);
                        }

                        ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                        log.Error(message);
                    }
                }
            }
            return commTask;
        }

        /// <summary>
        /// Receiving Checking
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckReceived(object sender, SerialDataReceivedEventArgs e)
        {
            int size = _serialPort.BytesToRead;
            if (size < _receiveSize)
            {
                return;
            }
            _receiveTimer.Stop();

            byte[] receiveBuf = new byte[_receiveSize];
            // Reads exactly the expected size; any extra bytes stay in the buffer until the next
            // request discards them.
            _serialPort.Read(receiveBuf, 0, _receiveSize);
            ReceiveData = receiveBuf;


            // The CRC is checked first, so a corrupt frame is never read as an exception or data
            // reply.
            if (CheckCrc(receiveBuf) == false)
            {
                _commTask.TrySetResult(new CommModbusRetPack
                {
                    Result = CommModbus_Result.ErrorCrc,
                    ReceiveBytes = receiveBuf
                });
                return;
            }
            // Check Errorcode
            const byte fanctionErr = 128;      //to be flagged in functioncode

            // An exception reply echoes the function code with bit 7 set, for example 3 becomes
            // 0x83.
            if ((SendData[1] | fanctionErr) == receiveBuf[1])       //エラー検出有無
            {
                _commTask.TrySetResult(new CommModbusRetPack
                {
                    Result = CommModbus_Result.ErrorException,
                    ReceiveBytes = receiveBuf
                });
                return;
            }

            // Checking received data error
            if ((SendData[0] != receiveBuf[0]) || (SendData[1] != receiveBuf[1]))
            {
                _commTask.TrySetResult(new CommModbusRetPack
                {
                    Result = CommModbus_Result.ErrorIllegal,
                    ReceiveBytes = receiveBuf
                });
                return;
            }
            _commTask.TrySetResult(new CommModbusRetPack
            {
                Result = CommModbus_Result.Success,
                ReceiveBytes = receiveBuf
            });
        }

        /// <summary>
        /// Timer Timeout
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReceiveTimeout(object sender, ElapsedEventArgs e)   // タイムアウトしたとき
        {
            _receiveTimer.Stop();
            int size;
            byte[] receiveBuf;
            try
            {
                size = _serialPort.BytesToRead;
                receiveBuf = new byte[size];
                if (size != 0)
                {
                    _serialPort.Read(receiveBuf, 0, size);
                    ReceiveData = receiveBuf;
                }
            }
            catch (Exception)
            {
                _commTask.TrySetResult(new CommModbusRetPack
                {
                    Result = CommModbus_Result.ErrorClosed,
                    ReceiveBytes = null
                });
                return;
            }

            // Silence is the expected outcome of a broadcast and an error for every other request.
            if (size == 0)
            {
                // broadcast
                if (_broadcast == true)
                {
                    _commTask.TrySetResult(new CommModbusRetPack
                    {
                        Result = CommModbus_Result.Success,
                        ReceiveBytes = null
                    });
                }
                else
                {
                    _commTask.TrySetResult(new CommModbusRetPack
                    {
                        Result = CommModbus_Result.ErrorTimeout,
                        ReceiveBytes = null
                    });
                }
                return;
            }

            const byte fanctionErr = 128;      //functioncodeに立てるフラグ
            // A Modbus exception reply is 5 bytes (address, code|0x80, exception code, CRC),
            // shorter than the expected size, so it can only be seen here.
            if ((size == 5) && (CheckCrc(receiveBuf) == true))
            {
                if ((SendData[1] | fanctionErr) == receiveBuf[1])
                {
                    _commTask.TrySetResult(new CommModbusRetPack
                    {
                        Result = CommModbus_Result.ErrorException,
                        ReceiveBytes = receiveBuf
                    });
                    return;
                }
            }
            // Any other partial reply is reported as a timeout, with its bytes kept for the log.
            _commTask.TrySetResult(new CommModbusRetPack
            {
                Result = CommModbus_Result.ErrorTimeout,
                ReceiveBytes = receiveBuf
            });
        }

        /// <summary>
        /// Write-only send with no reply tracking, used for broadcast frames that are not awaited.
        /// </summary>
        private CommModbus_Result SendBuffSet(in byte[] sendData)
        {
            lock (_objLock)
            {
                if (_serialPort.IsOpen == false)
                {
                    return CommModbus_Result.ErrorClosed;
                }
                _serialPort.DiscardInBuffer();
                _serialPort.Write(sendData, 0, sendData.Length);
            }
            return CommModbus_Result.Success;
        }

        /// <summary>
        /// Coil Read(Input)
        /// </summary>
        /// <param name="axis">axis number : 2~247</param>
        /// <returns>ResultRead</returns>
        public async Task<CommModbus_ResultRead> CommFunc01_Async(int axis)
        {
            byte[] sendData = new byte[8];
            byte[] addressBuf = ShortToBuf(0);      // address is always 0
            byte[] numBuf = ShortToBuf(16);         // length is always 16

            sendData[0] = (byte)axis;           // axis : no.1 to 247
            sendData[1] = 1;                    // function code
            sendData[2] = addressBuf[0];        // address 16HI
            sendData[3] = addressBuf[1];        // address 16LO
            sendData[4] = numBuf[0];            // num 16HI
            sendData[5] = numBuf[1];            // num 16LO
            byte[] crc = Crc16.CalcCrc(sendData, 0, 6);      // Make CRC
            sendData[6] = crc[0];           // CRC (HI) 
            sendData[7] = crc[1];           // CRC (LO)
            // Reply: address, function, byte count, 2 data bytes, CRC.
            int receiveSize = 7;            // ２＋１＋２＋２

            CommModbusRetPack retPack;
            retPack = await CommRunAsync(in sendData, axis, receiveSize);

            // if read error occur
            if (retPack.Result != CommModbus_Result.Success)
            {
                return new CommModbus_ResultRead
                {
                    Result = retPack.Result,
                    ReadData = null
                };
            }

            double[] readValue = new double[1];
            // Coil bytes come low first, so byte 3 is the low bits and byte 4 the high bits.
            readValue[0] = BufToShort(in retPack.ReceiveBytes, 3);

            return new CommModbus_ResultRead
            {
                Result = retPack.Result,
                ReadData = readValue
            };
        }

        /// <summary>
        /// DiscreteInput(32bit) Read(Input)
        /// </summary>
        /// <param name="axis">axis number : 2~247</param>
        /// <returns></returns>
        public async Task<CommModbus_ResultRead> CommFunc02_Async(int axis)
        {
            byte[] sendData = new byte[8];
            byte[] addressBuf = ShortToBuf(1000);
            byte[] numBuf = ShortToBuf(32);         // length is always 32

            sendData[0] = (byte)axis;           // axis : no.1 to 247            
            sendData[1] = 2;                    // function code
            sendData[2] = addressBuf[0];        // address 32HI
            sendData[3] = addressBuf[1];        // address 32LO
            sendData[4] = numBuf[0];            // num 16HI
            sendData[5] = numBuf[1];            // num 16LO
            byte[] crc = Crc16.CalcCrc(sendData, 0, 6);      // Make CRC
            sendData[6] = crc[0];           // CRC (HI) 
            sendData[7] = crc[1];           // CRC (LO)
            int receiveSize = 9;            // ２＋１＋２＋２＋２

            CommModbusRetPack retPack;
            retPack = await CommRunAsync(in sendData, axis, receiveSize);

            // if read error occur
            if (retPack.Result != CommModbus_Result.Success)
            {
                return new CommModbus_ResultRead
                {
                    Result = retPack.Result,
                    ReadData = null
                };
            }
            double[] readValue = new double[1];
            // Reply bytes 3..6 hold bits 0..31 low first; for example bytes 01 00 00 01 give 1 +
            // 256*65536 = 16777217.
            readValue[0] = BufToShort(in retPack.ReceiveBytes, 3) + BufToShort(in retPack.ReceiveBytes, 5) * 65536d;

            return new CommModbus_ResultRead
            {
                Result = retPack.Result,
                ReadData = readValue
            };
        }

        /// <summary>
        /// Holding Register(16bit):Read
        /// 3X    to register
        /// </summary>
        /// <param name="axis">axis number : 1~247</param>
        /// <param name="address">address to read</param>
        /// <param name="num">the number of registers to read</param>
        /// <returns>ResultRead</returns>
        public async Task<CommModbus_ResultRead> CommFunc03i_Async(int axis, int address, int num)
        {
            byte[] sendData = new byte[8];
            byte[] addressBuf = ShortToBuf(address);
            byte[] numBuf = ShortToBuf(num);            

            sendData[0] = (byte)axis;           // axis : no.1 to 247
            sendData[1] = 3;                    // function code
            sendData[2] = addressBuf[0];        // address 16HI
            sendData[3] = addressBuf[1];        // address 16LO
            sendData[4] = numBuf[0];            // num 16HI
            sendData[5] = numBuf[1];            // num 16LO
            byte[] crc = Crc16.CalcCrc(sendData, 0, 6);      // Make CRC
            sendData[6] = crc[0];           // CRC (HI) 
            sendData[7] = crc[1];           // CRC (LO)
            // For example num = 3 gives 5 + 6 = 11 bytes: address, function, count, 6 data bytes,
            // CRC.
            int receiveSize = 5 + num * 2;            // ２＋１＋２×n＋２

            CommModbusRetPack retPack;
            retPack = await CommRunAsync(in sendData, axis, receiveSize);

            // if read error occur
            if (retPack.Result != CommModbus_Result.Success)
            {
                return new CommModbus_ResultRead
                {
                    Result = retPack.Result,
                    ReadData = null
                };
            }

            double[] readValue = new double[num];
            for (int i = 0; i < num; i++)
            {
                int pos = 3 + i * 2;
                // Decoded low byte first, the reverse of standard Modbus register order, so the
                // device has to use the same layout.
                readValue[i] = BufToShort(in retPack.ReceiveBytes, pos);
            }

            return new CommModbus_ResultRead
            {
                Result = retPack.Result,
                ReadData = readValue
            };
        }

        /// <summary>
        /// Holding Register(32bit):Read
        /// 3X    to register
        /// </summary>
        /// <param name="axis">axis number : 1~247</param>
        /// <param name="address">address to read</param>
        /// <param name="num">the number of registers to read</param>
        /// <returns>ResultRead</returns>
        public async Task<CommModbus_ResultRead> CommFunc03f_Async(int axis, int address, int num)
        {
            byte[] sendData = new byte[8];
            byte[] addressBuf = ShortToBuf(address);
            byte[] numBuf = ShortToBuf(num * 2);            

            sendData[0] = (byte)axis;           // axis : no.1 to 247
            sendData[1] = 3;                    // function code
            sendData[2] = addressBuf[0];        // address 32HI
            sendData[3] = addressBuf[1];        // address 32LO
            sendData[4] = numBuf[0];            // num 16HI
            sendData[5] = numBuf[1];            // num 16LO
            byte[] crc = Crc16.CalcCrc(sendData, 0, 6);      // Make CRC
            sendData[6] = crc[0];           // CRC (HI) 
            sendData[7] = crc[1];           // CRC (LO)
            // For example num = 2 asks for 4 registers and expects 5 + 8 = 13 bytes.
            int receiveSize = 5 + num * 4;            // ２＋１＋４×n＋２

            CommModbusRetPack retPack;
            retPack = await CommRunAsync(in sendData, axis, receiveSize);

            // if read error occur
            if (retPack.Result != CommModbus_Result.Success)
            {
                return new CommModbus_ResultRead
                {
                    Result = retPack.Result,
                    ReadData = null
                };
            }

            double[] readValue = new double[num];
            for (int i = 0; i < num; i++)
            {
                var pos = 3 + i * 4;
                // Each float is 4 bytes in the platform's BitConverter order, the reverse of what
                // FloatToBuf sends.
                readValue[i] = BufToFloat(in retPack.ReceiveBytes, pos);
            }

            return new CommModbus_ResultRead
            {
                Result = retPack.Result,
                ReadData = readValue
            };
        }

        /// <summary>
        /// InputRegister(16-bit):Read
        /// 3X    to register
        /// </summary>
        /// <param name="axis">axis number : 1~247</param>
        /// <param name="address">address to read</param>
        /// <param name="num">the number of registers to read</param>
        /// <returns>ResultRead</returns>
        public async Task<CommModbus_ResultRead> CommFunc04i_Async(int axis, int address, int num)
        {
            byte[] sendData = new byte[8];
            byte[] addressBuf = ShortToBuf(address);
            byte[] numBuf = ShortToBuf(num);

            sendData[0] = (byte)axis;           // axis : no.1 to 247
            sendData[1] = 4;                    // function code
            sendData[2] = addressBuf[0];        // address 16HI
            sendData[3] = addressBuf[1];        // address 16LO
            sendData[4] = numBuf[0];            // num 16HI
            sendData[5] = numBuf[1];            // num 16LO
            byte[] crc = Crc16.CalcCrc(sendData, 0, 6);      // Make CRC
            sendData[6] = crc[0];           // CRC (HI) 
            sendData[7] = crc[1];           // CRC (LO)
            int receiveSize = 5 + num * 2;            // ２＋１＋２×n＋２

            CommModbusRetPack retPack;
            retPack = await CommRunAsync(in sendData, axis, receiveSize);

            // if read error occur
            if (retPack.Result != CommModbus_Result.Success)
            {
                return new CommModbus_ResultRead
                {
                    Result = retPack.Result,
                    ReadData = null
                };
            }

            double[] readValue = new double[num];
            for (int i = 0; i < num; i++)
            {
                int pos = 3 + i * 2;
                readValue[i] = BufToShort(in retPack.ReceiveBytes, pos);
            }

            return new CommModbus_ResultRead
            {
                Result = retPack.Result,
                ReadData = readValue
            };
        }
        
        /// <summary>
        /// InputRegister(32-bit):Read
        /// 3X    to register
        /// </summary>
        /// <param name="axis">axis number : 1~247</param>
        /// <param name="address">address to read</param>
        /// <param name="num">the number of registers to read</param>
        /// <returns>ResultRead</returns>
        public async Task<CommModbus_ResultRead> CommFunc04f_Async(int axis, int address, int num)
        {
            byte[] sendData = new byte[8];
            byte[] addressBuf = ShortToBuf(address);
            byte[] numBuf = ShortToBuf(num * 2);

            sendData[0] = (byte)axis;           // axis : no.1 to 247
            sendData[1] = 4;                    // function code
            sendData[2] = addressBuf[0];        // address 32HI
            sendData[3] = addressBuf[1];        // address 32LO
            sendData[4] = numBuf[0];            // num 16HI
            sendData[5] = numBuf[1];            // num 16LO
            byte[] crc = Crc16.CalcCrc(sendData, 0, 6); // Make CRC
            sendData[6] = crc[0];               // CRC (HI) 
            sendData[7] = crc[1];               // CRC (LO)
            int receiveSize = 5 + num * 4;      // ２＋１＋４×n＋２

            CommModbusRetPack retPack;
            retPack = await CommRunAsync(in sendData, axis, receiveSize);

            // if read error occur
            if (retPack.Result != CommModbus_Result.Success)
            {
                return new CommModbus_ResultRead
                {
                    Result = retPack.Result,
                    ReadData = null
                };
            }

            double[] readValue = new double[num];
            for (int i = 0; i < num; i++)
            {
                var pos = 3 + i * 4;
                readValue[i] = BufToFloat(in retPack.ReceiveBytes, pos);
            }

            return new CommModbus_ResultRead
            {
                Result = retPack.Result,
                ReadData = readValue
            };
        }

        /// <summary>
        /// Coil Write:Single
        /// </summary>
        /// <param name="axis">axis number : 1~247</param>
        /// <param name="address">address to read</param>
        /// <param name="write">write data</param>
        /// <returns>CommModbus_Result</returns>
        public async Task<CommModbus_Result> CommFunc05_Async(int axis, int address, int write)
        {
            byte[] sendData = new byte[8];
            byte[] writeBuf;
            if (write == 0)     // write: 0or1
            {
                writeBuf = ShortToBuf(0);
            }
            else
            {
                // ShortToBuf gives 0x00 then 0xFF here, so the on value goes out low byte first.
                writeBuf = ShortToBuf(Convert.ToInt32("FF00", 16)); ;
            }
            byte[] addressBuf = ShortToBuf(address);

            sendData[0] = (byte)axis;           // axis : no.1 to 247
            sendData[1] = 5;                    // function code
            sendData[2] = addressBuf[0];        // address 16HI
            sendData[3] = addressBuf[1];        // address 16LO            
            sendData[4] = writeBuf[0];          // write 16HI
            sendData[5] = writeBuf[1];          // write 16LO
            byte[] crc = Crc16.CalcCrc(sendData, 0, 6);      // Make CRC
            sendData[6] = crc[0];         // CRC (HI) 
            sendData[7] = crc[1];         // CRC (LO)
            // Single writes echo the whole 8-byte request.
            int receiveSize = 8;            // ２＋２＋２＋２

            CommModbusRetPack retPack;
            retPack = await CommRunAsync(in sendData, axis, receiveSize);
            return retPack.Result;
        }

        /// <summary>
        /// Holding Register(16bit):Write:Single
        /// </summary>
        /// <param name="axis">axis number : 1~247</param>
        /// <param name="address">address to read</param>
        /// <param name="write">write data</param>
        /// <returns>CommModbus_Result</returns>
        public async Task<CommModbus_Result> CommFunc06_Async(int axis, int address, int write)
        {
            byte[] sendData = new byte[8];
            byte[] addressBuf = ShortToBuf(address);
            byte[] writeBuf = ShortToBuf(write);

            sendData[0] = (byte)axis;           // axis : no.1 to 247
            sendData[1] = 6;                    // function code
            sendData[2] = addressBuf[0];        // address 16HI
            sendData[3] = addressBuf[1];        // address 16LO            
            sendData[4] = writeBuf[0];          // write 16HI
            sendData[5] = writeBuf[1];          // write 16LO
            byte[] crc = Crc16.CalcCrc(sendData, 0, 6);      // Make CRC
            sendData[6] = crc[0];           // CRC (HI) 
            sendData[7] = crc[1];           // CRC (LO)
            int receiveSize = 8;            // ２＋２＋２＋２

            CommModbusRetPack retPack;
            retPack = await CommRunAsync(in sendData, axis, receiveSize);
            return retPack.Result;
        }

        /// <summary>
        /// Holding Register(16bit):Write:Multi
        /// </summary>
        /// <param name="axis">axis number : 1~247</param>
        /// <param name="address">address to read</param>
        /// <param name="num">num of write data</param>
        /// <param name="write">write data(length : num)</param>
        /// <returns>CommModbus_Result</returns>
        public async Task<CommModbus_Result> CommFunc16i_Async(int axis, int address, int num, int[] write)
        {
            // The frame is 7 header bytes, 2 per register and 2 CRC bytes; for example num = 2
            // gives 13.
            int len = 9 + num * 2;
            byte[] sendData = new byte[len];
            byte[] addressBuf = ShortToBuf(address);
            byte[] numBuf = ShortToBuf(num);            

            sendData[0] = (byte)axis;           // axis : no.1 to 247
            sendData[1] = 16;                   // function code
            sendData[2] = addressBuf[0];        // address 16HI
            sendData[3] = addressBuf[1];        // address 16LO
            sendData[4] = numBuf[0];            // num 16HI
            sendData[5] = numBuf[1];            // num 16LO
            // The byte count is a single byte, so num must be 127 or less.
            sendData[6] = (byte)(num * 2);      // # of data
            int pos = 7;
            byte[] writeBuf;
            for (int i = 0; i < num; i++)
            {
                writeBuf = ShortToBuf(write[i]);
                sendData[pos] = writeBuf[0];    // write 16HI
                sendData[pos + 1] = writeBuf[1];    // write 16LO
                pos += 2;
            }

            byte[] crc = Crc16.CalcCrc(sendData, 0, len - 2);      // Make CRC
            sendData[len - 2] = crc[0];           // CRC (HI) 
            sendData[len - 1] = crc[1];           // CRC (LO)
            // The write-multiple reply echoes address, function, start and count, plus CRC.
            int receiveSize = 8;            // ２＋２＋２＋２

            CommModbusRetPack retPack;
            retPack = await CommRunAsync(in sendData, axis, receiveSize);
            return retPack.Result;
        }

        /// <summary>
        /// Holding Register(32bit):Write:Multi
        /// </summary>
        /// <param name="axis">axis number : 1~247</param>
        /// <param name="address">address to read</param>
        /// <param name="num">num of write data</param>
        /// <param name="write">write data(length : num)</param>
        /// <returns>CommModbus_Result</returns>
        public async Task<CommModbus_Result> CommFunc16f_Async(int axis, int address, int num, double[] write)
        {
            int len = 9 + num * 4;
            byte[] sendData = new byte[len];
            byte[] addressBuf = ShortToBuf(address);
            byte[] numBuf = ShortToBuf(num * 2);
            

            sendData[0] = (byte)axis;           // axis : no.1 to 247
            sendData[1] = 16;                   // function code
            sendData[2] = addressBuf[0];        // address 32HI
            sendData[3] = addressBuf[1];        // address 32LO
            sendData[4] = numBuf[0];            // num 16HI
            sendData[5] = numBuf[1];            // num 16LO
            // 4*num must fit in one byte, so num must be 63 or less.
            sendData[6] = (byte)(num * 4);      // # of data
            int pos = 7;
            byte[] writeBuf;
            for (int i = 0; i < num; i++)
            {
                writeBuf = FloatToBuf(write[i]);
                sendData[pos] = writeBuf[0];      // write 32HI
                sendData[pos + 1] = writeBuf[1];      // write 32HHO
                sendData[pos + 2] = writeBuf[2];      // write 32LLI
                sendData[pos + 3] = writeBuf[3];      // write 32LO
                pos += 4;
            }

            byte[] crc = Crc16.CalcCrc(sendData, 0, len - 2);      // Make CRC
            sendData[len - 2] = crc[0];           // CRC (HI) 
            sendData[len - 1] = crc[1];           // CRC (LO)
            int receiveSize = 8;            // ２＋２＋２＋２

            CommModbusRetPack retPack;
            retPack = await CommRunAsync(in sendData, axis, receiveSize);
            return retPack.Result;
        }

        /// <summary>
        /// PrivateFunc with id: Holding Register(16bit):Read
        /// </summary>
        /// <param name="axis">axis number : 1~247</param>
        /// <param name="address">address to read</param>
        /// <param name="num">the number of registers to read</param>
        /// <returns>ResultRead</returns>
        public async Task<CommModbus_ResultRead> CommFunc76i_Async(int axis, int address, int num, int id)
        {
            byte[] sendData = new byte[9];
            byte[] addressBuf = ShortToBuf(address);
            byte[] numBuf = ShortToBuf(num);

            sendData[0] = (byte)axis;           // axis : no.1 to 247
            sendData[1] = 76;                   // function code
            sendData[2] = addressBuf[0];        // address 16HI
            sendData[3] = addressBuf[1];        // address 16LO
            sendData[4] = numBuf[0];            // num 16HI
            sendData[5] = numBuf[1];            // num 16LO
            sendData[6] = (byte)id;             // id
            // The CRC covers 7 bytes because of the id byte.
            byte[] crc = Crc16.CalcCrc(sendData, 0, 7);     // Make CRC
            sendData[7] = crc[0];           // CRC (HI) 
            sendData[8] = crc[1];           // CRC (LO)
            int receiveSize = 5 + num * 2;            // ２＋１＋２×n＋２

            CommModbusRetPack retPack;
            retPack = await CommRunAsync(in sendData, axis, receiveSize);

            // if read error occur
            if (retPack.Result != CommModbus_Result.Success)
            {
                return new CommModbus_ResultRead
                {
                    Result = retPack.Result,
                    ReadData = null
                };
            }

            double[] readValue = new double[num];
            for (int i = 0; i < num; i++)
            {
                int pos = 3 + i * 2;
                readValue[i] = BufToShort(in retPack.ReceiveBytes, pos);
            }

            return new CommModbus_ResultRead
            {
                Result = retPack.Result,
                ReadData = readValue
            };
        }

        /// <summary>
        /// PrivateFunc with id: Holding Register(32bit):Read
        /// </summary>
        /// <param name="axis">axis number : 1~247</param>
        /// <param name="address">address to read</param>
        /// <param name="num">the number of registers to read</param>
        /// <returns>ResultRead</returns>
        public async Task<CommModbus_ResultRead> CommFunc76f_Async(int axis, int address, int num, int id)
        {
            byte[] sendData = new byte[9];
            byte[] addressBuf = ShortToBuf(address);
            byte[] numBuf = ShortToBuf(num * 2);

            sendData[0] = (byte)axis;           // axis : no.1 to 247
            sendData[1] = 76;                   // function code
            sendData[2] = addressBuf[0];        // address 32HI
            sendData[3] = addressBuf[1];        // address 32LO
            sendData[4] = numBuf[0];            // num 16HI
            sendData[5] = numBuf[1];            // num 16LO
            sendData[6] = (byte)id;             // id
            byte[] crc = Crc16.CalcCrc(sendData, 0, 7);     // Make CRC
            sendData[7] = crc[0];           // CRC (HI) 
            sendData[8] = crc[1];           // CRC (LO)
            int receiveSize = 5 + num * 4;            // ２＋１＋４×n＋２

            CommModbusRetPack retPack;
            retPack = await CommRunAsync(in sendData, axis, receiveSize);

            // if read error occur
            if (retPack.Result != CommModbus_Result.Success)
            {
                return new CommModbus_ResultRead
                {
                    Result = retPack.Result,
                    ReadData = null
                };
            }

            double[] readValue = new double[num];
            for (int i = 0; i < num; i++)
            {
                var pos = 3 + i * 4;
                readValue[i] = BufToFloat(in retPack.ReceiveBytes, pos);
            }

            return new CommModbus_ResultRead
            {
                Result = retPack.Result,
                ReadData = readValue
            };
        }

        /// <summary>
        /// PrivateFunc with id:Holding Register(16bit):Write:Multi
        /// </summary>
        /// <param name="axis">axis number : 1~247</param>
        /// <param name="address">address to read</param>
        /// <param name="num">num of write data</param>
        /// <param name="write">write data(length : num)</param>
        /// <returns>CommModbus_Result</returns>
        public async Task<CommModbus_Result> CommFunc77i_Async(int axis, int address, int num, int[] write, int id)
        {
            int len = 9 + num * 2;
            byte[] sendData = new byte[len];
            byte[] addressBuf = ShortToBuf(address);
            byte[] numBuf = ShortToBuf(num);
            
            sendData[0] = (byte)axis;           // axis : no.1 to 247
            sendData[1] = 77;                   // function code
            sendData[2] = addressBuf[0];        // address 16HI
            sendData[3] = addressBuf[1];        // address 16LO
            sendData[4] = numBuf[0];            // num 16HI
            sendData[5] = numBuf[1];            // num 16LO
            sendData[6] = (byte)id;             // id
            int pos = 7;
            byte[] writeBuf;
            for (int i = 0; i < num; i++)
            {
                writeBuf = ShortToBuf(write[i]);
                sendData[pos] = writeBuf[0];    // write 16HI
                sendData[pos + 1] = writeBuf[1];    // write 16LO
                pos += 2;
            }

            byte[] crc = Crc16.CalcCrc(sendData,0, len - 2);      // Make CRC
            sendData[len - 2] = crc[0];           // CRC (HI) 
            sendData[len - 1] = crc[1];           // CRC (LO)
            int receiveSize = 8;            // ２＋２＋２＋２

            CommModbusRetPack retPack;
            retPack = await CommRunAsync(in sendData, axis, receiveSize);
            return retPack.Result;
        }

        /// <summary>
        /// PrivateFunc with id:Holding Register(32bit):Write:Multi
        /// </summary>
        /// <param name="axis">axis number : 1~247</param>
        /// <param name="address">address to read</param>
        /// <param name="num">num of write data</param>
        /// <param name="write">write data(length : num)</param>
        /// <returns>CommModbus_Result</returns>
        public async Task<CommModbus_Result> CommFunc77f_Async(int axis, int address, int num, double[] write, int id)
        {
            int len = 9 + num * 4;
            byte[] sendData = new byte[len];
            byte[] addressBuf = ShortToBuf(address);
            byte[] numBuf = ShortToBuf(num * 2);
            
            sendData[0] = (byte)axis;           // axis : no.1 to 247
            sendData[1] = 77;                   // function code
            sendData[2] = addressBuf[0];        // address 32HI
            sendData[3] = addressBuf[1];        // address 32LO
            sendData[4] = numBuf[0];            // num 16HI
            sendData[5] = numBuf[1];            // num 16LO
            sendData[6] = (byte)id;             // id
            int pos = 7;
            byte[] writeBuf;
            for (int i = 0; i < num; i++)
            {
                writeBuf = FloatToBuf(write[i]);
                sendData[pos] = writeBuf[0];      // write 32HI
                sendData[pos + 1] = writeBuf[1];      // write 32HHO
                sendData[pos + 2] = writeBuf[2];      // write 32LLI
                sendData[pos + 3] = writeBuf[3];      // write 32LO
                pos += 4;
            }

            byte[] crc = Crc16.CalcCrc(sendData, 0, len - 2);      // Make CRC
            sendData[len - 2] = crc[0];           // CRC (HI) 
            sendData[len - 1] = crc[1];           // CRC (LO)
            int receiveSize = 8;            // ２＋２＋２＋２

            CommModbusRetPack retPack;
            retPack = await CommRunAsync(in sendData, axis, receiveSize);
            return retPack.Result;
        }

        /// <summary>
        /// PrivateFunc78
        /// </summary>
        /// <param name="axis">axis number : 1~247</param>
        /// <param name="target">target value</param>
        /// <returns>CommModbus_Result</returns>
        public async Task<CommModbus_Result> CommFunc78_Async(int axis, double target)
        {
            int len = 8;
            byte[] sendData = new byte[len];

            sendData[0] = (byte)axis;           // axis : no.1 to 247
            sendData[1] = 78;                   // function code
            byte[] writeBuf = FloatToBuf(target);
            sendData[2] = writeBuf[0];      // write 32HI
            sendData[3] = writeBuf[1];      // write 32HHO
            sendData[4] = writeBuf[2];      // write 32LLI
            sendData[5] = writeBuf[3];      // write 32LO


            byte[] crc = Crc16.CalcCrc(sendData, 0, len - 2);      // Make CRC
            sendData[len - 2] = crc[0];           // CRC (HI) 
            sendData[len - 1] = crc[1];           // CRC (LO)
            int receiveSize = 5;

            CommModbusRetPack retPack;
            retPack = await CommRunAsync(in sendData, axis, receiveSize);
            return retPack.Result;
        }

        /// <summary>
        /// PrivateFunc79
        /// </summary>
        /// <returns>CommModbus_Result</returns>
        public CommModbus_Result CommFunc79_Async()
        {
            const int length = 4;
            byte[] sendData = new byte[length];

            sendData[0] = 0;                    // broadcast
            sendData[1] = 79;                   // function code
            byte[] crc = Crc16.CalcCrc(sendData, 0, length - 2);      // Make CRC
            sendData[length - 2] = crc[0];      // CRC (HI) 
            sendData[length - 1] = crc[1];      // CRC (LO)

            // _commTask only exists while waiting for a response
            return SendBuffSet(sendData);
        }

        /// <summary>
        /// Check CRC
        /// </summary>
        /// <param name="data">Check data</param>
        /// <returns>True : OK, False : Ng</returns>
        private static bool CheckCrc(byte[] data)
        {
            int length = data.Length;
            byte[] crc = Crc16.CalcCrc(data, 0, length - 2);      // Check CRC
            if ((data[length - 2] != crc[0]) || (data[length - 1] != crc[1]))  //CRC is NG
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Convert 2bytesData to 16bitsData
        /// </summary>
        /// <param name="buf">2Bytes Data</param>
        /// <returns>16Bits Data</returns>
        private static int BufToShort(in byte[] buf, int startNum)
        {
            return buf[startNum] + buf[startNum + 1] * 256;
        }

        /// <summary>
        /// Convert 16Bit to 2Bytes Data
        /// </summary>
        /// <param name="value">16bits Data</param>
        /// <returns>2Bytes Data</returns>
        private static byte[] ShortToBuf(int value)
        {
            byte[] buf = new byte[2];
            buf[0] = (byte)(value & 0xFF);
            buf[1] = (byte)((value >> 8) & 0xFF);
            return buf;
        }

        /// <summary>
        /// Convert 4Bytes Data to 32Bit float
        /// </summary>
        /// <param name="buf">4bytes Data</param>
        /// <returns>32Bit float</returns>
        private static double BufToFloat(in byte[] buf, int startNum)
        {
            return BitConverter.ToSingle(buf, startNum);
        }

        /// <summary>
        /// Convert 32Bit float to 4Bytes Data
        /// </summary>
        /// <param name="value">32Bit float</param>
        /// <returns>4Bytes Data</returns>
        private static byte[] FloatToBuf(double value)
        {
            return BitConverter.GetBytes((float)value);
        }
    }
}
