/*
 * Sits between the application and a Modbus serial link (the CommModbus singleton), reading and
 * writing per-axis motor-amplifier parameters and running longer timed operations against them.
 * Read and write requests are cut into chunks: runs of entries on one axis with compatible types
 * and consecutive addresses, each sent as one Modbus request, with results stored in the
 * ParamManage cache and copied back to the caller. Long operations (waveform trace, point-to-point
 * moves, the CSV-driven block sequence, tuning routines) run on pool tasks and report through
 * callbacks. A two-slot run flag allows one action and one waveform capture at a time, and each
 * has its own cancellation source. The block-sequence helpers depend on the Csv and
 * CurrentSequence fields that PtpBlockRun_Task sets before calling them.
 */
using log4net;
using MotorSupport.Common;
using MotorSupport.Param;
using MotorSupport.TestRun;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;

namespace MotorSupport.Comm
{
    /// <summary>
    /// Singleton. The private constructor and the static _instance give every caller the same run
    /// flags, cancellation sources and stopwatches, so a second window cannot start an action while
    /// another is running.
    /// </summary>
    internal class CommManage
    {
        /// <summary>
        /// Trace slot layout: slot i's source selector is written to 2060 + i, and its sample is
        /// read from 3200 + 2*i. For example, the third slot (i = 2) is set at 2062 and read at
        /// 3204.
        /// </summary>
        private static readonly int TraceAddress_SetStart = 2060;
        private static readonly int TraceAddress_SetStartInterval = 1;
        private static readonly int TraceAddress_GetStart = 3200;
        private static readonly int TraceAddress_GetStartInterval = 2;
        /// <summary>
        /// Utility pair used by ReadLocation and the speed test: a selector value is written to
        /// 2067, then the chosen quantity is read back from 3214.
        /// </summary>
        private static readonly int TraceAddress_SetUtility = 2067;
        private static readonly int TraceAddress_GetUtility = 3214;
        /// <summary>
        /// Millisecond periods measured against the Stopwatch ElapsedMilliseconds values: 500
        /// between busy polls while a sequence row is moving, 200 between status polls in the
        /// action waits, and 500 between speed reports.
        /// </summary>
        private static readonly int BusyCheckIntervalTime = 500;
        private static readonly int Polling_IntervalTime = 200;
        private static readonly int Show_IntervalTime = 500;
        /// <summary>
        /// Sixteen-bit two's-complement conversion. A raw register of 32768 or more is read as
        /// negative by subtracting 65536 (65535 becomes -1, 40000 becomes -25536). A negative value
        /// is written by adding 65536 (-100 becomes 65436).
        /// </summary>
        private static readonly int ShortBorder = 32768;
        private static readonly int ShortCalcMax = 65536;
        /// <summary>
        /// Gap in milliseconds between successive register polls inside the block-sequence checks.
        /// </summary>
        private static readonly int PtpBlockAccessIntervalTime = 4;

        /// <summary>
        /// Placeholder unit strings. GetWaveFormUnit swaps them for the axis's machinery distance
        /// or speed unit; any other Unit text is shown as is.
        /// </summary>
        private static readonly string UnitMark_Distance = "#distance";
        private static readonly string UnitMark_Speed = "#speed";

        /// <summary>
        /// Built during type initialisation. The constructor fills the waveform definitions, so
        /// GetWaveFormNames works before any port is opened.
        /// </summary>
        private static readonly CommManage _instance = new CommManage();

        public static CommManage GetInstance()
        {
            return _instance;
        }

        // SharedObject
        private readonly CommModbus _commModbus = CommModbus.GetInstance();
        /// <summary>
        /// Values read or written through this class are cached here with SetMotorData and read
        /// back with GetMotorData or MotorInfo. Formulas below that use cached parameters therefore
        /// depend on an earlier read having filled them.
        /// </summary>
        private readonly ParamManage _paramManage = ParamManage.GetInstance();
        /// <summary>
        /// Assigned at the start of PtpBlockRun_Task and then read by CommandPtpBlockCancel and
        /// every PtpBlock helper. Until a sequence has been started it holds null.
        /// </summary>
        private MotorSupport.TestRun.PtpBlockCSV Csv;
        /// <summary>
        /// Row of the sequence table currently being executed. PtpBlockRun_Task sets it before
        /// calling the helpers, which index its Info and SeqTime lists by the axis position in
        /// Csv.seqAxis.
        /// </summary>
        private PtpBlockSequence CurrentSequence;

        //排他制御フラグ
        private readonly bool[] _isRun = new bool[2];
        /// <summary>
        /// One flag per CommType value, tested and set together under _objLock so that two tasks
        /// cannot both claim the same slot.
        /// </summary>
        private readonly Object _objLock = new Object();

        //波形データ収取管理用
        private CancellationTokenSource _waveformCancelTokenSource = new CancellationTokenSource();
        /// <summary>
        /// The integer value of each member indexes _isRun. Every kind of action (PTP, loop,
        /// sequence, tuning, speed test, c.p.) shares the single Action slot, so only one of them
        /// can run at once, while a waveform capture can run alongside.
        /// </summary>
        private enum CommType
        {
            Action,
            Waveform
        }
        /// <summary>
        /// The list index is the trace Target used by callers. The nine built-in entries occupy 0
        /// to 8, matching the cases in CalcWaveformData, and WaveformInit_AddTrace appends entries
        /// after them.
        /// </summary>
        private List<WaveformConditioner> _waveformConditioners;
        /// <summary>
        /// One selectable trace source. MotorWriteValue is written to the slot's selector address.
        /// MotorReadAddresses lists the cached parameters that CalcWaveformData needs for scaling
        /// and that are read before capture starts; null means none are needed.
        /// </summary>
        private class WaveformConditioner
        {
            public string Name { get; set; }
            public string Unit { get; set; }
            public int MotorWriteValue { get; set; }
            public int[] MotorReadAddresses { get; set; }
        }
        /// <summary>
        /// JSON shape for extra trace definitions. It has no read-address member, so traces loaded
        /// from a file never trigger a pre-read.
        /// </summary>
        [DataContract]
        private class WaveformConditioner_LoadFile
        {
            [DataMember(Order = 0)]
            public string Name { get; set; }
            [DataMember(Order = 1)]
            public string Unit { get; set; }
            [DataMember(Order = 2)]
            public int MotorWriteValue { get; set; }
        }

        //一連動作シーケンス管理用
        private CancellationTokenSource _ptpBlockCancelTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Clock for the waveform loop only. It is restarted at each capture start, so sample
        /// timestamps count from that start.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch _traceTimer = new System.Diagnostics.Stopwatch();

        // その他、トライパラメータ管理用
        private class CommManage_TrimParam
        {
            /// <summary>
            /// One Modbus request: the starting Address, Num values, and the PType that selects the
            /// function code. Num counts values, not registers, and float values advance the
            /// address by 2.
            /// </summary>
            public int Axis { get; set; }
            public int Address { get; set; }
            public int Num { get; set; }
            public PType Type { get; set; }
        }

        // 調整機能管理用
        private CancellationTokenSource _actionCancelTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Clock shared by all action code. CommandAction_WaitBusyAsync,
        /// CommandAction_WaitTimeAsync, the speed test, the c.p. task and PtpBlockRun_Task each
        /// restart it. Any elapsed value kept across one of those calls is therefore on a different
        /// time base afterwards.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch _actionTimer = new System.Diagnostics.Stopwatch();

        private CommManage()
        {
            // サンプリング波形用の初期化
            WaveformInit();

        }

        /// <summary>
        /// These four members pass straight through to CommModbus. Every command below first calls
        /// IsOpen and returns ErrorClosed without touching the port.
        /// </summary>
        public string[] GetPortNames()
        {
            return _commModbus.GetPortNames();
        }

        public bool IsOpen()
        {
            return _commModbus.IsOpen();
        }

        public bool Open(string port, int baudrate)
        {
            return _commModbus.Open(port, baudrate);
        }

        public void Close()
        {
            _commModbus.Close();
        }

        // 状態管理メソッド
        private bool StateManage_Start(CommType type)
        {
            // Test-and-set under the lock: it returns false when the slot is already taken, so of
            // two tasks racing for the same slot only one proceeds.
            lock (_objLock)
            {
                if (_isRun[(int)type])
                    return false;

                _isRun[(int)type] = true;
            }
            return true;
        }
        /// <summary>
        /// Clears the slot. Every task that claimed it must call this on each exit path, or later
        /// starts of that type keep returning ErrorAlreadyRunning.
        /// </summary>
        private void StateManage_Stop(CommType type)
        {
            lock (_objLock)
            {
                _isRun[(int)type] = false;
            }
        }
        /// <summary>
        /// Unlocked snapshot. Callers use it only to decide whether to refresh a token or return
        /// early; the binding claim is StateManage_Start inside the task.
        /// </summary>
        private bool StateManage_Ready(CommType type)
        {
            return !_isRun[(int)type];
        }

        // 読み出し処理
        public CommManage_Result CommandRead(CommManage_RwParameter[] param, Action<CommManage_Result, CommManage_RwParameter[]> callback = null, bool isWait = true)
        {
            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            // With isWait the caller's thread blocks on task.Result until every chunk has been
            // read. Otherwise the work goes to the pool and Success only means it was queued; the
            // real result arrives through the callback.
            if (isWait)
            {
                var task = CommandRead_Task(param, callback);
                return task.Result;
            }
            else
            {
                var task = Task.Run( () => CommandRead_Task(param, callback) );
                return CommManage_Result.Success;
            }
        }
        /// <summary>
        /// Reads param chunk by chunk: CommandRead_ModbusTrim picks the next chunk and advances
        /// point, and the Modbus read stores the values in the cache. The first failed chunk stops
        /// the loop and the callback gets null, but chunks already read stay cached. When every
        /// chunk succeeds, each element's Data is taken from the cache, not from the reply, so bit
        /// and signed values arrive decoded. param needs at least one element, because the first
        /// chunk starts at param[0].
        /// </summary>
        private async Task<CommManage_Result> CommandRead_Task(CommManage_RwParameter[] param, Action<CommManage_Result, CommManage_RwParameter[]> callback)
        {
            int point = 0;
            bool isFinish;
            do
            {
                CommManage_TrimParam trimParam;
                isFinish = CommandRead_ModbusTrim(param, ref point, out trimParam);
                CommModbus_Result result = await CommandRead_ModbusAsync(trimParam);
                if (result != CommModbus_Result.Success)
                {
                    //ポートが閉じれていたら処理終了
                    callback?.Invoke(CommManage_Result.ErrorCommunication, null);
                    return CommManage_Result.ErrorCommunication;
                }
            } while (!isFinish);

            //読み出し値をセット
            foreach (var element in param)
            {
                element.Data = _paramManage.GetMotorData(element.Axis, element.Address);
            }

            callback?.Invoke(CommManage_Result.Success, param);
            return CommManage_Result.Success;
        }
        /// <summary>
        /// Issues the request for one chunk and writes the returned values into the cache. readout
        /// starts as ErrorIllegal, so an unhandled type comes back as a failure and ends the
        /// caller's loop.
        /// </summary>
        private async Task<CommModbus_Result> CommandRead_ModbusAsync(CommManage_TrimParam trimParam)
        {
            CommModbus_ResultRead readout = new CommModbus_ResultRead
            {
                Result = CommModbus_Result.ErrorIllegal,
                ReadData = null
            };
            int SlaveAddress = _paramManage.AxisInfo[trimParam.Axis].SlaveAddress;

            switch (trimParam.Type)
            {
                // A single Func01 read returns a bit word. Every BitRw entry on the axis is
                // refreshed from it, whatever the chunk held, using its Address as the bit
                // position. For example, address 3 gives mask 8, and (word & 8) >> 3 stores 0 or
                // 1.
                case PType.BitRw:
                    //ビット型垣根RW属性処理
                    readout = await _commModbus.CommFunc01_Async(SlaveAddress);
                    if (readout.Result == CommModbus_Result.Success)
                    {
                        int readData = (int)readout.ReadData[0];
                        var updateTarget = _paramManage.MotorInfo[trimParam.Axis].Where((e) => e.Value.Type == PType.BitRw);
                        foreach (var element in updateTarget)
                        {
                            int shiftSize = element.Value.Address;
                            int TargetBit = 1 << shiftSize;
                            _paramManage.SetMotorData(trimParam.Axis, element.Key, (readData & TargetBit) >> shiftSize);
                        }
                    }
                    break;
                // BitRo addresses are bit positions offset by 1000, so 1002 tests bit 2 (mask 4).
                // The loop updates entries typed BitRo only. Address 1004 then receives bits 4 to
                // 7 as one number, so a word of 0x35 stores (0x35 & 0xF0) >> 4 = 3.
                case PType.BitRo:
                case PType.BitRoError:
                    //ビット型垣根RO属性、RoError属性処理
                    readout = await _commModbus.CommFunc02_Async(SlaveAddress);
                    if (readout.Result == CommModbus_Result.Success)
                    {
                        int readData = (int)readout.ReadData[0];
                        var updateTarget = _paramManage.MotorInfo[trimParam.Axis].Where((e) => e.Value.Type == PType.BitRo);
                        foreach (var element in updateTarget)
                        {
                            int shiftSize = element.Value.Address - 1000;
                            int TargetBit = 1 << shiftSize;
                            _paramManage.SetMotorData(trimParam.Axis, element.Key, (readData & TargetBit) >> shiftSize);
                        }
                        _paramManage.SetMotorData(trimParam.Axis, 1004, (readData & 0xf0) >> 4);
                    }
                    break;
                // Unsigned words are stored unchanged at consecutive addresses: Address, Address +
                // 1, and so on.
                case PType.UShortRw:
                    //16bit型符号なし & RW属性
                    readout = await _commModbus.CommFunc03i_Async(SlaveAddress, trimParam.Address, trimParam.Num);
                    if (readout.Result == CommModbus_Result.Success)
                    {
                        for (int i = 0; i < trimParam.Num; i++)
                        {
                            _paramManage.SetMotorData(trimParam.Axis, trimParam.Address + i, readout.ReadData[i]);
                        }
                    }
                    break;
                // Signed words are converted in place before caching, so 40000 is stored as
                // -25536.
                case PType.ShortRw:
                    //16bit型 & RW属性
                    readout = await _commModbus.CommFunc03i_Async(SlaveAddress, trimParam.Address, trimParam.Num);
                    if (readout.Result == CommModbus_Result.Success)
                    {
                        for (int i = 0; i < trimParam.Num; i++)
                        {
                            //マイナスは2 - comBorderの値で判定
                            if (readout.ReadData[i] >= ShortBorder)
                            {
                                readout.ReadData[i] -= ShortCalcMax;
                            }
                            _paramManage.SetMotorData(trimParam.Axis, trimParam.Address + i, readout.ReadData[i]);
                        }
                    }
                    break;
                // Each float takes two register addresses, so value i goes to Address + 2*i. A
                // chunk at 100 with Num 2 fills 100 and 102.
                case PType.FloatRw:
                    //float型 & RW属性
                    readout = await _commModbus.CommFunc03f_Async(SlaveAddress, trimParam.Address, trimParam.Num);
                    if (readout.Result == CommModbus_Result.Success)
                    {
                        for (int i = 0; i < trimParam.Num; i++)
                        {
                            _paramManage.SetMotorData(trimParam.Axis, trimParam.Address + (i * 2), readout.ReadData[i]);
                        }
                    }
                    break;
                // Same handling as UShortRw, but sent with the Func04 read.
                case PType.UShortRo:
                    //16bit型符号なし & RO属性
                    readout = await _commModbus.CommFunc04i_Async(SlaveAddress, trimParam.Address, trimParam.Num);
                    if (readout.Result == CommModbus_Result.Success)
                    {
                        for (int i = 0; i < trimParam.Num; i++)
                        {
                            _paramManage.SetMotorData(trimParam.Axis, trimParam.Address + i, readout.ReadData[i]);
                        }
                    }
                    break;
                // Same sign conversion as ShortRw, sent with the Func04 read.
                case PType.ShortRo:
                    //16bit型符号あり & RO属性
                    readout = await _commModbus.CommFunc04i_Async(SlaveAddress, trimParam.Address, trimParam.Num);
                    if (readout.Result == CommModbus_Result.Success)
                    {
                        for (int i = 0; i < trimParam.Num; i++)
                        {
                            //マイナスは2 - comBorderの値で判定
                            if (readout.ReadData[i] >= ShortBorder)
                            {
                                readout.ReadData[i] -= ShortCalcMax;
                            }
                            _paramManage.SetMotorData(trimParam.Axis, trimParam.Address + i, readout.ReadData[i]);
                        }
                    }
                    break;
                // Same two-address stepping as FloatRw, sent with the Func04f read.
                case PType.FloatRo:
                    //float型 & RO属性
                    readout = await _commModbus.CommFunc04f_Async(SlaveAddress, trimParam.Address, trimParam.Num);
                    if (readout.Result == CommModbus_Result.Success)
                    {
                        for (int i = 0; i < trimParam.Num; i++)
                        {
                            _paramManage.SetMotorData(trimParam.Axis, trimParam.Address + (i * 2), readout.ReadData[i]);
                        }
                    }
                    break;
                // Logged. The result stays ErrorIllegal, which ends the calling read loop.
                default:
                    ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    logger.Error("通信型の異常 - " + trimParam.Type.ToString());
                    break;
            }
            return readout.Result;
        }
        /// <summary>
        /// Cuts the next chunk starting at param[point]. Entries are added while they are on the
        /// same axis, their PType shares a bit with the first one (bitwise AND non-zero), the count
        /// stays below the limit, and the address follows on. point is left on the first entry not
        /// taken, and true is returned only when the array end was reached. Example: shorts at
        /// 2000, 2001, 2002, 2010 give a first chunk at 2000 with Num 3, point 3, false, then a
        /// chunk at 2010 with Num 1 and true.
        /// </summary>
        private bool CommandRead_ModbusTrim(CommManage_RwParameter[] param, ref int point, out CommManage_TrimParam trimParam)
        {
            int axis = param[point].Axis;
            int address = param[point].Address;

            //最初に処理するPropertyとバストライ共通property属性を求める
            int num = 1;
            PType cType = _paramManage.MotorInfo[axis][address].Type;
            int beforeAddress = address;

            //次に処理するpropertyのアドレス
            int nextAddress;

            //属性から特性を判断
            int baseAdder = 1;
            // Sixteen values per request, or eight floats. Since floats step the address by 2,
            // both cases span 16 register addresses. Twenty consecutive shorts go out as chunks of
            // 16 and 4.
            const int COM_MAX_SHORT = 16;
            int comMax = COM_MAX_SHORT;
            if (cType == PType.FloatRw || cType == PType.FloatRo)
            {
                //単精度浮動小数点型の場合	
                baseAdder = 2;
                //FloatはShortの半分のパラメータ数をマキシマムにする
                const int COM_MAX_FLOAT = COM_MAX_SHORT / 2;
                comMax = COM_MAX_FLOAT;
            }

            //自由パラメータ終了判定
            bool finish = false;

            //次パラメータのチェック
            int x;
            // x always equals point + num when the loop exits, because num and x are incremented
            // together and every break comes before num++. The ReadEx task relies on this to
            // locate the chunk start.
            for (x = point + 1; ; x++)
            {
                //パラメータ終端の場合
                if (x >= param.Length)
                {
                    finish = true;
                    break;
                }
                //軸が異なったら抜ける
                if (axis != param[x].Axis)
                {
                    break;
                }
                //次パラメータの属性を取得
                nextAddress = param[x].Address;
                //属性が違ったら抜ける
                if ((cType & _paramManage.MotorInfo[axis][nextAddress].Type) == 0)
                {
                    break;
                }
                //通信上の最大パラメータサイズか
                if (num >= comMax)
                {
                    break;
                }
                // Only the listed types are checked for consecutive addresses. A type outside this
                // mask, such as BitRoError, groups any following entries of a matching type,
                // whatever their addresses.
                if ((cType & (PType.BitRw | PType.BitRo | PType.UShortRw | PType.ShortRw | PType.FloatRw | PType.UShortRo | PType.ShortRo | PType.FloatRo)) != 0)
                {
                    //連続をチェック
                    beforeAddress += baseAdder;
                    if (beforeAddress != nextAddress)
                    {
                        break;
                    }
                }
                num++;
            }

            // point is advanced past the chunk so that the next call starts at the first entry not
            // yet covered.
            point = x;
            trimParam = new CommManage_TrimParam
            {
                Axis = axis,
                Address = address,
                Num = num,
                Type = cType
            };
            return finish;
        }

        //書き込み処理
        public CommManage_Result CommandWrite(CommManage_RwParameter[] param, Action<CommManage_Result> callback = null, bool isWait = true)
        {
            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            // Same blocking and fire-and-forget behaviour as CommandRead. Success from the
            // non-waiting path only means the write was queued.
            if (isWait)
            {
                var task = CommandWrite_Task(param, callback);
                return task.Result;
            }
            else
            {
                var task = Task.Run(() => CommandWrite_Task(param, callback));
                return CommManage_Result.Success;
            }
        }
        /// <summary>
        /// Writes chunk by chunk. A failure stops the loop, but earlier chunks have already been
        /// written to the device and cached. The callback receives only the result code.
        /// </summary>
        private async Task<CommManage_Result> CommandWrite_Task(CommManage_RwParameter[] param, Action<CommManage_Result> callback)
        {
            int point = 0;
            bool isFinish;
            do
            {
                CommManage_TrimParam trimParam;
                double[] writeData;
                isFinish = CommandWrite_ModbusTrim(param, ref point, out trimParam, out writeData);
                CommModbus_Result result = await CommandWrite_ModbusAsync(trimParam, writeData);
                if (result != CommModbus_Result.Success)
                {
                    //ポートが閉じれていたら処理終了
                    callback?.Invoke(CommManage_Result.ErrorCommunication);
                    return CommManage_Result.ErrorCommunication;
                }
            } while (!isFinish);

            callback?.Invoke(CommManage_Result.Success);
            return CommManage_Result.Success;
        }
        /// <summary>
        /// Sends one chunk and, on success, caches the written values. When broadcast is set, slave
        /// address 0 is used, which is the Modbus broadcast address, and the cache entries of the
        /// chunk's axis are updated.
        /// </summary>
        private async Task<CommModbus_Result> CommandWrite_ModbusAsync(CommManage_TrimParam trimParam, double[] writeData, bool broadcast = false)
        {
            CommModbus_Result result = CommModbus_Result.ErrorIllegal;
            int SlaveAddress;
            if (broadcast)
            {
                SlaveAddress = 0;
            }
            else
            {
                SlaveAddress = _paramManage.AxisInfo[trimParam.Axis].SlaveAddress;
            }

            switch (trimParam.Type)
            {
                case PType.BitRw:
                    // BitRw chunks always hold one entry (the write trim stops after the first),
                    // so only writeData[0] is sent with Func05.
                    result = await _commModbus.CommFunc05_Async(SlaveAddress, trimParam.Address, (int)writeData[0]);
                    if (result == CommModbus_Result.Success)
                    {
                        _paramManage.SetMotorData(trimParam.Axis, trimParam.Address, writeData[0]);
                    }
                    break;
                // Values are cast to int, which truncates toward zero (2.9 becomes 2, -2.9 becomes
                // -2), and negatives are wrapped to 16 bits (-2 becomes 65534). The cache keeps
                // the original signed double.
                case PType.UShortRw:
                case PType.ShortRw:
                    int[] writeInt = new int[trimParam.Num];
                    for (int i = 0; i < trimParam.Num; i++)
                    {
                        writeInt[i] = (int)writeData[i];
                        if (writeInt[i] < 0)
                        {
                            writeInt[i] += ShortCalcMax;
                        }
                    }
                    result = await _commModbus.CommFunc16i_Async(SlaveAddress, trimParam.Address, trimParam.Num, writeInt);
                    if (result == CommModbus_Result.Success)
                    {
                        for (int i = 0; i < trimParam.Num; i++)
                        {
                            _paramManage.SetMotorData(trimParam.Axis, trimParam.Address + i, writeData[i]);
                        }
                    }
                    break;
                // The float write is sent as is, and the cache is updated at every second address,
                // as on the read side.
                case PType.FloatRw:
                    result = await _commModbus.CommFunc16f_Async(SlaveAddress, trimParam.Address, trimParam.Num, writeData);
                    if (result == CommModbus_Result.Success)
                    {
                        for (int i = 0; i < trimParam.Num; i++)
                        {
                            _paramManage.SetMotorData(trimParam.Axis, trimParam.Address + (i * 2), writeData[i]);
                        }
                    }
                    break;
                // Read-only and bit-read types have no write path. A write to such an entry
                // returns ErrorIllegal and ends the calling write loop.
                default:
                    ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    logger.Error("通信型の異常 - " + trimParam.Type.ToString());
                    break;
            }
            return result;
        }
        /// <summary>
        /// Same chunking as CommandRead_ModbusTrim, with three differences. BitRw never groups.
        /// Only RW types require consecutive addresses. Only FloatRw gets the eight-value limit,
        /// while FloatRo keeps a step of 1 and a limit of 16. It also copies the chunk's Data
        /// values into writeData.
        /// </summary>
        private bool CommandWrite_ModbusTrim(CommManage_RwParameter[] param, ref int point, out CommManage_TrimParam trimParam, out double[] writeData)
        {
            int axis = param[point].Axis;
            int address = param[point].Address;

            //最初に処理するPropertyとバストライ共通property属性を求める
            int num = 1;
            PType cType = _paramManage.MotorInfo[axis][address].Type;
            int beforeAddress = address;

            //次に処理するpropertyのアドレス
            int nextAddress;

            //属性から特性を判断
            int baseAdder = 1;
            const int COM_MAX_SHORT = 16;
            int comMax = COM_MAX_SHORT;
            if (cType == PType.FloatRw)
            {
                //単精度浮動小数点型の場合	
                baseAdder = 2;
                //FloatはShortの半分のパラメータ数をマキシマムにする
                const int COM_MAX_FLOAT = COM_MAX_SHORT / 2;
                comMax = COM_MAX_FLOAT;
            }
            //自由パラメータ終了判定
            bool finish = false;

            //次パラメータのチェック
            int x;
            for (x = point + 1; ; x++)
            {
                //パラメータ終端の場合
                if (x >= param.Length)
                {
                    finish = true;
                    break;
                }

                //属性やパラメータの違いをチェックして抜けてしまえば、ビット属性が複数あっても次の処理でマスクされるので。
                if (cType == PType.BitRw)
                {
                    break;
                }
                if (axis != param[x].Axis)
                {
                    break;
                }

                nextAddress = param[x].Address;
                if ((cType & _paramManage.MotorInfo[axis][nextAddress].Type) == 0)
                {
                    break;
                }

                //通信上の最大パラメータサイズか	
                if (num >= comMax)
                {
                    break;
                }

                if ((cType & (PType.BitRw | PType.UShortRw | PType.ShortRw | PType.FloatRw)) != 0)
                {
                    //RWパラメータの場合は連続をチェック
                    beforeAddress += baseAdder;
                    if (beforeAddress != nextAddress)
                    {
                        break;
                    }
                }
                num++;
            }

            // Filled before point is moved, because the indexes point + i refer to the chunk's own
            // start.
            writeData = new double[num];
            for (int i = 0; i < num; i++)
            {
                writeData[i] = param[point + i].Data;
            }

            point = x;
            trimParam = new CommManage_TrimParam
            {
                Axis = axis,
                Address = address,
                Num = num,
                Type = cType
            };
            return finish;
        }

        /// <summary>
        /// アンプの特定アドレスを一斉に書き換え
        /// </summary>
        /// <param name="address">アドレス</param>
        /// <param name="data">値</param>
        /// <param name="callback">終了コールバック</param>
        /// <param name="isWait">同期/非同期</param>
        /// <returns>処理結果</returns>
        public CommManage_Result CommandWriteBroadcast(int address, double data, Action<CommManage_Result> callback, bool isWait)
        {
            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            // Blocking or queued, as in CommandWrite. The callback is required here, not optional.
            if (isWait)
            {
                var task = CommandWriteBroadcast_Task(address, data, callback);
                return task.Result;
            }
            else
            {
                var task = Task.Run(() => CommandWriteBroadcast_Task(address, data, callback));
                return CommManage_Result.Success;
            }
        }

        /// <summary>
        /// Builds one entry on axis 0 so that the trim can look up the address type in axis 0's
        /// table. The address must therefore exist there, or the MotorInfo lookup fails. The
        /// request goes to slave 0, and on success only axis 0's cache entry is updated.
        /// </summary>
        private async Task<CommManage_Result> CommandWriteBroadcast_Task(int address, double data, Action<CommManage_Result> callback)
        {
            CommManage_RwParameter[] param = new CommManage_RwParameter[]
            {
                new CommManage_RwParameter(){ Axis = 0, Address = address, Data = data }
            };
            int dummy = 0;
            CommManage_TrimParam trimParam;
            double[] writeData;
            // Motor属性参照のためにaxisは0とする
            CommandWrite_ModbusTrim(param, ref dummy, out trimParam, out writeData);
            CommModbus_Result result = await CommandWrite_ModbusAsync(trimParam, writeData, true);

            if (result != CommModbus_Result.Success)
            {
                //ポートが閉じれていたら処理終了
                callback?.Invoke(CommManage_Result.ErrorCommunication);
                return CommManage_Result.ErrorCommunication;
            }

            callback?.Invoke(CommManage_Result.Success);
            return CommManage_Result.Success;
        }


        // 読み出し処理(複合参照)
        public CommManage_Result CommandReadEx(CommManage_RwParameter[] param, int id, Dictionary<int, PType> locationType, Action<CommManage_Result, CommManage_RwParameter[]> callback = null, bool isWait = true)
        {
            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            // Blocking or queued, as in CommandRead. Here id selects the data set for the Func76
            // request, and locationType supplies the types, not MotorInfo.
            if (isWait)
            {
                var task = CommandReadEx_Task(param, id, locationType, callback);
                return task.Result;
            }
            else
            {
                var task = Task.Run(() => CommandReadEx_Task(param, id, locationType, callback));
                return CommManage_Result.Success;
            }
        }
        /// <summary>
        /// Values go straight into param[i].Data and never into the cache. The chunk's first index
        /// is point - Num, because the trim leaves point exactly Num past the chunk start: a
        /// three-entry chunk ending with point 5 starts at 2. Values are copied in reply order for
        /// as many as the reply holds.
        /// </summary>
        private async Task<CommManage_Result> CommandReadEx_Task(CommManage_RwParameter[] param, int id, Dictionary<int, PType> locationType, Action<CommManage_Result, CommManage_RwParameter[]> callback)
        {
            int point = 0;
            bool isFinish;
            do
            {
                CommManage_TrimParam trimParam;
                isFinish = CommandReadEx_ModbusTrim(param, ref point, locationType, out trimParam);
                CommModbus_ResultRead readout = await CommandReadEx_ModbusAsync(trimParam, id);
                if (readout.Result != CommModbus_Result.Success)
                {
                    //ポートが閉じれていたら処理終了
                    callback?.Invoke(CommManage_Result.ErrorCommunication, null);
                    return CommManage_Result.ErrorCommunication;
                }
                int start = point - trimParam.Num;
                //読み出し値をセット
                foreach (var readValue in readout.ReadData)
                {
                    param[start].Data = readValue;
                    start++;
                }
            } while (!isFinish);

            callback?.Invoke(CommManage_Result.Success, param);
            return CommManage_Result.Success;
        }
        /// <summary>
        /// Unsigned and float replies are returned unchanged. Signed replies are converted in place
        /// with the same 32768/65536 rule before being returned.
        /// </summary>
        private async Task<CommModbus_ResultRead> CommandReadEx_ModbusAsync(CommManage_TrimParam trimParam, int id)
        {
            CommModbus_ResultRead readout = new CommModbus_ResultRead
            {
                Result = CommModbus_Result.ErrorIllegal,
                ReadData = null
            };
            int slaveAddress = _paramManage.AxisInfo[trimParam.Axis].SlaveAddress;

            switch (trimParam.Type)
            {
                case PType.UShortRw:
                case PType.UShortRo:
                    //16bit型符号なし
                    readout = await _commModbus.CommFunc76i_Async(slaveAddress, trimParam.Address, trimParam.Num, id);
                    break;
                case PType.ShortRw:
                case PType.ShortRo:
                    //16bit型符号あり
                    readout = await _commModbus.CommFunc76i_Async(slaveAddress, trimParam.Address, trimParam.Num, id);
                    if (readout.Result == CommModbus_Result.Success)
                    {
                        for (int i = 0; i < readout.ReadData.Length; i++)
                        {
                            //マイナスは2 - comBorderの値で判定
                            if (readout.ReadData[i] >= ShortBorder)
                            {
                                readout.ReadData[i] -= ShortCalcMax;
                            }
                        }
                    }
                    break;
                case PType.FloatRw:
                case PType.FloatRo:
                    //float型
                    readout = await _commModbus.CommFunc76f_Async(slaveAddress, trimParam.Address, trimParam.Num, id);
                    break;
                default:
                    ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    logger.Error("通信型の異常 - " + trimParam.Type.ToString());
                    break;
            }
            return readout;
        }
        /// <summary>
        /// Chunks for the extended read. Types come from locationType, and a missing address counts
        /// as FloatRw. Types must match exactly, not just share a bit, and consecutive addresses
        /// are always required, with a step of 2 for either float type.
        /// </summary>
        private bool CommandReadEx_ModbusTrim(CommManage_RwParameter[] param, ref int point, Dictionary<int, PType> locationType, out CommManage_TrimParam trimParam)
        {
            int axis = param[point].Axis;
            int address = param[point].Address;

            //最初に処理するPropertyとバストライ共通property属性を求める
            int num = 1;
            int beforeAddress = address;

            //次に処理するpropertyのアドレス
            int nextAddress;

            //属性から特性を判断
            int baseAdder = 1;
            const int COM_MAX_SHORT = 16;
            int comMax = COM_MAX_SHORT;
            //Propertyの特性から判断
            PType cType = GetSpecialDataType(address, locationType);
            if (cType == PType.FloatRw || cType == PType.FloatRo)
            {
                //単精度浮動小数点型の場合	
                baseAdder = 2;
                //FloatはShortの半分のパラメータ数をマキシマムにする
                const int COM_MAX_FLOAT = COM_MAX_SHORT / 2;
                comMax = COM_MAX_FLOAT;
            }

            //自由パラメータ終了判定
            bool finish = false;

            //次パラメータのチェック
            int x;
            for (x = point + 1; ; x++)
            {
                //パラメータ終端の場合
                if (x >= param.Length)
                {
                    finish = true;
                    break;
                }

                //軸が異なったら抜ける
                if (axis != param[x].Axis)
                {
                    break;
                }

                //次パラメータの属性を取得
                nextAddress = param[x].Address;
                PType nType = GetSpecialDataType(nextAddress, locationType);
                //属性が違ったら抜ける
                if (cType != nType)
                {
                    break;
                }

                //通信上の最大パラメータサイズか
                if (num >= comMax)
                {
                    break;
                }

                //連続をチェック
                beforeAddress += baseAdder;
                if (beforeAddress != nextAddress)
                {
                    break;
                }

                num++;
            }

            point = x;
            trimParam = new CommManage_TrimParam
            {
                Axis = axis,
                Address = address,
                Num = num,
                Type = cType
            };
            return finish;
        }

        //書き込み処理(複合参照)
        public CommManage_Result CommandWriteEx(CommManage_RwParameter[] param, int id, Dictionary<int, PType> locationType, Action<CommManage_Result> callback = null, bool isWait = true)
        {
            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            // Blocking or queued, as in CommandWrite, with the id and locationType used by the
            // extended write.
            if (isWait)
            {
                var task = CommandWriteEx_Task(param, id, locationType, callback);
                return task.Result;
            }
            else
            {
                var task = Task.Run(() => CommandWriteEx_Task(param, id, locationType, callback));
                return CommManage_Result.Success;
            }
        }
        /// <summary>
        /// Writes chunk by chunk through Func77. Nothing is cached, and a failure leaves earlier
        /// chunks already written.
        /// </summary>
        private async Task<CommManage_Result> CommandWriteEx_Task(CommManage_RwParameter[] param, int id, Dictionary<int, PType> locationType, Action<CommManage_Result> callback)
        {
            int point = 0;
            bool isFinish;
            do
            {
                CommManage_TrimParam trimParam;
                double[] writeData;
                isFinish = CommandWriteEx_ModbusTrim(param, ref point, locationType, out trimParam, out writeData);
                CommModbus_Result result = await CommandWriteEx_ModbusAsync(trimParam, writeData, id);
                if (result != CommModbus_Result.Success)
                {
                    //ポートが閉じれていたら処理終了
                    callback?.Invoke(CommManage_Result.ErrorCommunication);
                    return CommManage_Result.ErrorCommunication;
                }
            } while (!isFinish);

            callback?.Invoke(CommManage_Result.Success);
            return CommManage_Result.Success;
        }
        /// <summary>
        /// Signed and unsigned values get the same truncation and 16-bit wrap as the normal write.
        /// Read-only types fall to the default and fail with ErrorIllegal.
        /// </summary>
        private async Task<CommModbus_Result> CommandWriteEx_ModbusAsync(CommManage_TrimParam trimParam, double[] writeData, int id)
        {
            CommModbus_Result result = CommModbus_Result.ErrorIllegal;
            int SlaveAddress = _paramManage.AxisInfo[trimParam.Axis].SlaveAddress;

            switch (trimParam.Type)
            {
                case PType.UShortRw:
                case PType.ShortRw:
                    int[] writeInt = new int[trimParam.Num];
                    for (int i = 0; i < trimParam.Num; i++)
                    {
                        writeInt[i] = (int)writeData[i];
                        if (writeInt[i] < 0)
                        {
                            writeInt[i] += ShortCalcMax;
                        }
                    }
                    result = await _commModbus.CommFunc77i_Async(SlaveAddress, trimParam.Address, trimParam.Num, writeInt, id);
                    break;
                case PType.FloatRw:
                    result = await _commModbus.CommFunc77f_Async(SlaveAddress, trimParam.Address, trimParam.Num, writeData, id);
                    break;
                default:
                    ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    logger.Error("通信型の異常 - " + trimParam.Type.ToString());
                    break;
            }
            return result;
        }
        /// <summary>
        /// The same chunking rules as the extended read, plus a copy of each chunk's Data into
        /// writeData before point is moved.
        /// </summary>
        private bool CommandWriteEx_ModbusTrim(CommManage_RwParameter[] param, ref int point, Dictionary<int, PType> locationType, out CommManage_TrimParam trimParam, out double[] writeData)
        {
            int axis = param[point].Axis;
            int address = param[point].Address;

            //最初に処理するPropertyとバストライ共通property属性を求める
            int num = 1;
            int beforeAddress = address;

            //次に処理するpropertyのアドレス
            int nextAddress;

            //属性から特性を判断
            int baseAdder = 1;
            const int COM_MAX_SHORT = 16;
            int comMax = COM_MAX_SHORT;
            //Propertyの特性から判断
            PType cType = GetSpecialDataType(address, locationType);
            if (cType == PType.FloatRw || cType == PType.FloatRo)
            {
                //単精度浮動小数点型の場合	
                baseAdder = 2;
                //FloatはShortの半分のパラメータ数をマキシマムにする
                const int COM_MAX_FLOAT = COM_MAX_SHORT / 2;
                comMax = COM_MAX_FLOAT;
            }

            //自由パラメータ終了判定
            bool finish = false;

            //次パラメータのチェック
            int x;
            for (x = point + 1; ; x++)
            {
                //パラメータ終端の場合
                if (x >= param.Length)
                {
                    finish = true;
                    break;
                }

                //軸が異なったら抜ける
                if (axis != param[x].Axis)
                {
                    break;
                }

                //次パラメータの属性を取得
                nextAddress = param[x].Address;
                PType nType = GetSpecialDataType(nextAddress, locationType);
                //属性が違ったら抜ける
                if (cType != nType)
                {
                    break;
                }

                //通信上の最大パラメータサイズか
                if (num >= comMax)
                {
                    break;
                }

                //連続をチェック
                beforeAddress += baseAdder;
                if (beforeAddress != nextAddress)
                {
                    break;
                }

                num++;
            }

            writeData = new double[num];
            for (int i = 0; i < num; i++)
            {
                writeData[i] = param[point + i].Data;
            }

            point = x;
            trimParam = new CommManage_TrimParam
            {
                Axis = axis,
                Address = address,
                Num = num,
                Type = cType
            };
            return finish;
        }


        //波形データ取り込み処理
        public CommManage_Result CommandWaveformStart(CommManage_WaveformParameter[] param, int samplingTime, Action<CommManage_Result> callback, Func<double[], long, bool> storageProcess)
        {
            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            //先に動いてないかだけは見ておく
            if (!StateManage_Ready(CommType.Waveform))
                return CommManage_Result.ErrorAlreadyRunning;

            //sortParam, sortInfoの処理はCommandWavefomrStart内で終わらせる
            CommManage_WaveformParameter[] sortParam;
            int[] sortInfo;
            // Slots are ordered by axis, then by target. Selectors and sample addresses are
            // assigned in this order, so each axis's slots are contiguous and can be read in few
            // requests. sortInfo maps each sorted slot back to the caller's position.
            Waveform_SortParam(param, out sortParam, out sortInfo);

            //波形トレースの事前設定準備
            CommManage_Result resultCM;
            // Refreshes the scale parameters that CalcWaveformData reads from the cache. null
            // means no chosen trace needs any, and the read is skipped.
            CommManage_RwParameter[] command = MakeWaveformParam_PreRead(sortParam);
            if (command != null)
            {
                resultCM = CommandRead(command, null, true);
                if (resultCM != CommManage_Result.Success)
                {
                    return resultCM;
                }
            }

            // Selects each slot's source by writing its MotorWriteValue to 2060 + slot index on
            // that slot's axis. The capture only starts after this blocking write succeeds.
            command = MakeWaveformParam_PreWrite(sortParam);
            if (command != null)
            {
                resultCM = CommandWrite(command, null, true);
                if (resultCM != CommManage_Result.Success)
                {
                    return resultCM;
                }
            }

            //キャンセルトークンを作りなおす
            _waveformCancelTokenSource = new CancellationTokenSource();

            //トレースを開始する
            var task = Task.Run(() => CommandWaveform_Task(sortParam, sortInfo, samplingTime, callback, storageProcess, _waveformCancelTokenSource.Token));

            // Success means only that capture was queued. If another capture claims the slot
            // first, the task reports ErrorAlreadyRunning through the callback instead.
            return CommManage_Result.Success;
        }

        //波形データ取り込み中止
        public CommManage_Result CommandWaveformCancel()
        {
            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            //動いて無ければ何もしないで終了。
            if (StateManage_Ready(CommType.Waveform))
                return CommManage_Result.Success;

            //キャンセルトークンセット
            _waveformCancelTokenSource.Cancel();
            // Cancellation is only a request. The loop notices it after its current read and
            // storage call, then reports Cancel through the callback.
            return CommManage_Result.Success;
        }

        /// <summary>
        /// Claims the waveform slot, builds one read entry per sorted slot, and restarts the trace
        /// clock. Each pass waits for the next sample time, reads all slots, scales each value,
        /// writes it back in the caller's order, and passes the array and timestamp to
        /// storageProcess. The loop ends when storageProcess returns true, on cancellation, or on a
        /// failed read, and then the slot is released and the callback invoked.
        /// </summary>
        private async Task<CommManage_Result> CommandWaveform_Task(CommManage_WaveformParameter[] param, int[] sortInfo, int samplingTime, Action<CommManage_Result> callback, Func<double[], long, bool> storageProcess, CancellationToken cancelToken)
        {
            if (!StateManage_Start(CommType.Waveform))
            {
                callback?.Invoke(CommManage_Result.ErrorAlreadyRunning);
                return CommManage_Result.ErrorAlreadyRunning;
            }

            CommManage_RwParameter[] commParam = new CommManage_RwParameter[param.Length];
            // Sample addresses step by 2 per slot: three slots read 3200, 3202 and 3204, paired
            // with selectors written at 2060, 2061 and 2062 in the same sorted order.
            int address = TraceAddress_GetStart;
            for (int i = 0; i < param.Length; i++)
            {
                commParam[i] = new CommManage_RwParameter
                {
                    Axis = param[i].Axis,
                    Address = address
                };
                address += TraceAddress_GetStartInterval;
            }

            // One array is reused for every sample, so storageProcess must copy the values if it
            // keeps them past its own call.
            double[] traceData = new double[param.Length];

            long beforeTime = 0;
            _traceTimer.Restart();

            CommManage_Result result;
            bool isFinish;
            do
            {
                //時間待ち
                long currentTime = CommandWaveform_TaskWait(beforeTime, samplingTime);

                //リードする
                result = await CommandRead_Task(commParam, null);
                if (result != CommManage_Result.Success)
                {
                    break;
                }

                //ソート順に並びなおす
                for (int i = 0; i < param.Length; i++)
                {
                    // Slot i's scaled value goes to its original position. For example, the input
                    // [axis 1 target 0, axis 0 target 3] sorts to [axis 0 target 3, axis 1 target
                    // 0], giving sortInfo [1, 0], so sorted slot 0 fills traceData[1].
                    traceData[sortInfo[i]] = CalcWaveformData(param[i].Axis, param[i].Target, commParam[i].Data);
                }

                //波形格納 (終了判定を受け取る)
                isFinish = storageProcess(traceData, currentTime);

                //キャンセルならループを抜ける
                if (cancelToken.IsCancellationRequested)
                {
                    // Checked after storage, so a sample taken while cancellation was pending is
                    // still delivered before the loop reports Cancel.
                    isFinish = true;
                    result = CommManage_Result.Cancel;
                }

                //時間管理
                beforeTime = currentTime;
            } while (!isFinish);

            _traceTimer.Stop();
            StateManage_Stop(CommType.Waveform);
            callback?.Invoke(result);

            return result;
        }
        /// <summary>
        /// Spins on the stopwatch instead of sleeping, keeping a pool thread busy for the whole
        /// wait. The next deadline counts from the previous sample's actual time. With samplingTime
        /// 10 and reads that take 25 ms, samples land at about 10, 35, 60 and so on: the period is
        /// the longer of the sampling time and the read time.
        /// </summary>
        private long CommandWaveform_TaskWait(long startTime, int waitTime)
        {
            long waitPoint = startTime + waitTime;
            long currentTime;
            do
            {
                currentTime = _traceTimer.ElapsedMilliseconds;
            } while (currentTime < waitPoint);
            return currentTime;
        }


        //TypeはPTP位置決めは1固定。
        public CommManage_Result CommandActionPtp(int axis, double data, Action<CommManage_Result> callback)
        {
            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            //キャンセルトークンを作りなおす
            if (StateManage_Ready(CommType.Action))
                _actionCancelTokenSource = new CancellationTokenSource();

            //別スレッド実行
            var task = Task.Run(() => CommandActionType1_Task(axis, 2202, data, callback, _actionCancelTokenSource.Token));

            // Writes the target value to 2202, the address CommandActionPtpLoop also uses for
            // destinations, then polls until the axis is no longer busy. The token is refreshed
            // only when no action is running. Otherwise the old token is passed, and the new task
            // fails to claim the slot anyway.
            return CommManage_Result.Success;
        }
        //type1 : アドレスを設定して値を一回だけ書いたら止まる
        private async Task<CommManage_Result> CommandActionType1_Task(int axis, int address, double data, Action<CommManage_Result> callback, CancellationToken cancelToken)
        {
            // Claims the action slot, writes the single value, and on success polls busy status
            // with a stop on cancel. A failed write is reported to AlarmManage. The slot is
            // released before the callback runs, so the callback may start a new action.
            if (!StateManage_Start(CommType.Action))
            {
                callback?.Invoke(CommManage_Result.ErrorAlreadyRunning);
                return CommManage_Result.ErrorAlreadyRunning;
            }

            //作成
            CommManage_RwParameter[] writeParam = new CommManage_RwParameter[]
            {
                new CommManage_RwParameter(){ Axis = axis, Address = address, Data = data }
            };
            //書いたら動くやつ
            CommManage_Result result = await CommandWrite_Task(writeParam, null);
            if (result != CommManage_Result.Success)
            {
                AlarmManage.GetInstance().CommErrorAdd(axis);
            }
            else
            {
                result = await CommandAction_WaitBusyAsync(axis, true, cancelToken);
            }

            StateManage_Stop(CommType.Action);
            callback?.Invoke(result);
            return result;
        }

        //距離、Forward方向、経過時間を指定してPtp反復実行
        public CommManage_Result CommandActionPtpLoop(int axis, double distance, bool directionForward, int oneWayTime, Action<CommManage_Result> callback)
        {
            CommManage_RwParameter[] writeParam;

            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            CommManage_Result result;
            {
                // Reads the current position synchronously first, and stops with that error if it
                // fails. Example: position 10, distance 5 and forward give the pair [15, 10], so
                // the axis moves 10 → 15 → 10 repeatedly, one leg every oneWayTime ms.
                result = ReadLocation(axis, out double currentLocation);
                //位置読み出しがエラーになったら、ここで終了
                if (result != CommManage_Result.Success)
                {
                    return result;
                }

                //目的地
                double destination = 0;
                {
                    if (directionForward) //指定がForwardだったら
                    {
                        destination = currentLocation + distance;
                    }
                    else //指定がReverseだったら
                    {
                        destination = currentLocation - distance;
                    }
                }


                writeParam = new CommManage_RwParameter[]
                {
                    //目的地、現在位置
                    new CommManage_RwParameter(){ Axis = axis, Address = 2202, Data = destination},
                    new CommManage_RwParameter(){ Axis = axis, Address = 2202, Data = currentLocation},
                };
            }

            //キャンセルトークンを作りなおす
            if (StateManage_Ready(CommType.Action))
                _actionCancelTokenSource = new CancellationTokenSource();

            //別スレッド実行
            var task = Task.Run(() => CommandActionType2_Task(writeParam, oneWayTime, callback, _actionCancelTokenSource.Token));

            return CommManage_Result.Success;
        }

        //type2 : パラメータを交互に書き込み、経過時間ごとに切り替える
        private async Task<CommManage_Result> CommandActionType2_Task(CommManage_RwParameter[] param, int intervalTime, Action<CommManage_Result> callback, CancellationToken cancelToken)
        {
            int paramCount = 0;

            // Alternates between the entries of param: it writes one, waits intervalTime ms while
            // polling status, then moves to the next, wrapping from the last back to index 0 (0,
            // 1, 0, 1 for two entries). There is no natural end: only cancellation, a failed write
            // or a failed poll leave the loop.
            if (!StateManage_Start(CommType.Action))
            {
                callback?.Invoke(CommManage_Result.ErrorAlreadyRunning);
                return CommManage_Result.ErrorAlreadyRunning;
            }

            //作成
            CommManage_Result result;
            while (true)
            {
                //書くやつ
                CommManage_RwParameter[] writeParam = new CommManage_RwParameter[]
                {
                    new CommManage_RwParameter(){ Axis = param[paramCount].Axis, Address = param[paramCount].Address, Data = param[paramCount].Data }
                };
                result = await CommandWrite_Task(writeParam, null);
                if (result != CommManage_Result.Success)
                {
                    break; //抜ける
                }

                result = await CommandAction_WaitTimeAsync(param[paramCount].Axis, intervalTime, true, cancelToken);

                if (result != CommManage_Result.Success)
                {
                    if (result != CommManage_Result.Cancel)
                    {
                        break; //抜ける
                    }
                    else
                    {
                        // Cancellation is the normal way to stop the loop, so it is reported as
                        // Success. The wait has already written the stop value because cancelStop
                        // is true.
                        result = CommManage_Result.Success;
                        break; //抜ける
                    }
                }

                //カウンタ更新
                paramCount++;
                if (paramCount >= param.Length)
                {
                    paramCount = 0;
                }
            }
            StateManage_Stop(CommType.Action);
            callback?.Invoke(result);
            return result;
        }


        //一連動作
        public CommManage_Result CommandActionPtpBlock(Action<PtpBlockOperationVM.PtpBlockStatus> callback)
        {
            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            //キャンセルトークンを作りなおす
            if (StateManage_Ready(CommType.Action))
                _ptpBlockCancelTokenSource = new CancellationTokenSource();

            //一連動作を開始する
            var task = Task.Run(() => PtpBlockRun_Task(callback, _ptpBlockCancelTokenSource.Token));

            // The sequence uses _ptpBlockCancelTokenSource, not the action token, so
            // CommandActionCancel does not stop it; CommandPtpBlockCancel does. It still claims
            // the shared Action slot, so no other action can run alongside it.
            return CommManage_Result.Success;
        }

        public CommManage_Result CommandStopPtpBlock()
        {
            // Alias for CommandPtpBlockCancel.
            return CommandPtpBlockCancel();
        }

        /// <summary>
        /// First writes 1 to address 10 on every axis of the last loaded sequence (the same write
        /// as EmergencyStopMotor), blocking and ignoring each result, and then cancels the token.
        /// The running task sees the cancellation at its next check and reports Finish with Cancel.
        /// </summary>
        public CommManage_Result CommandPtpBlockCancel()
        {
            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            //動いて無ければ何もしないで終了。
            if (StateManage_Ready(CommType.Action))
                return CommManage_Result.Success;

            //各装置を停止している
            foreach (var element in Csv.seqAxis)
            {
                CommManage_RwParameter[] parameters = new CommManage_RwParameter[]
                {
                    new CommManage_RwParameter(){ Axis = element.Index, Address = 10, Data = 1}
                };
                CommandWrite(parameters, null, true);
            }

            //キャンセルトークンセット
            _ptpBlockCancelTokenSource.Cancel();
            return CommManage_Result.Success;
        }

        /// <summary>
        /// Runs the sequence table. It claims the action slot, loads Csv, and waits until no axis
        /// is busy. Then for each row it writes the targets, monitors motion for the row's planned
        /// time, waits for busy off, checks for errors, waits for positioning, applies the dwell
        /// time and checks for cancellation. A OneTime cycle runs the table once, and any other
        /// cycle repeats it until cancellation or error. Every exit stops the clock and releases
        /// the slot.
        /// </summary>
        private async Task<CommManage_Result> PtpBlockRun_Task(Action<PtpBlockOperationVM.PtpBlockStatus> callback, CancellationToken cancelToken)
        {
            CommManage_Result result = CommManage_Result.Success;

            PtpBlockOperationModel _ptpBlockOperationModel = PtpBlockOperationModel.GetInstance();
            PtpBlockOperationVM.PtpBlockStatus status = new PtpBlockOperationVM.PtpBlockStatus();

            if (!StateManage_Start(CommType.Action))
            {
                status.status = PtpBlockOperationVM.PtpBlockStatusType.Error;
                status.result = CommManage_Result.ErrorAlreadyRunning;
                callback?.Invoke(status);
                return CommManage_Result.ErrorAlreadyRunning;
            }

            //軸表示用データリストの作成
            Csv = _ptpBlockOperationModel.GetptpBlockCSV();

            bool Continue;
            // Decides between one pass and repeating until cancelled. Continue is set false only
            // at the cancellation exit, which returns immediately.
            if (Csv.sequenceCycle == PtpBlockSequenceCycle.OneTime)
            {
                Continue = false;
            }
            else
            {
                Continue = true;
            }
            // None of the PtpBlock helpers restart _actionTimer, so all sequence times, including
            // each axis's RealOpertionTime, are on this one clock.
            _actionTimer.Restart();
            long currentTime = _actionTimer.ElapsedMilliseconds;
            long beforeTime = currentTime;
            long startTime = currentTime;

            // Blocks until every axis reads 0 at address 1002. Only a read failure or cancellation
            // ends it early.
            result = await PtpBlockCheckAllSlaveReadyAsync(cancelToken);
            //開始時にBusyの場合はエラー
            if (result != CommManage_Result.Success && result != CommManage_Result.Cancel)
            {
                _actionTimer.Stop();
                StateManage_Stop(CommType.Action);
                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error("実行開始時にモータBUSY状態");
                return result;
            }
            else if (result == CommManage_Result.Cancel)
            {
                _actionTimer.Stop();
                StateManage_Stop(CommType.Action);
                status.status = PtpBlockOperationVM.PtpBlockStatusType.Finish;
                status.result = result;
                callback?.Invoke(status);
                return result;
            }

            do
            {
                //シーケンステーブルを１行ずつ読み込む
                foreach (var seq in Csv.Sequece)
                {
                    //destination, speed, accel設定
                    CurrentSequence = seq;
                    //Busyの設定
                    foreach (var element in Csv.seqAxis)
                    {
                        // Each row starts with every axis marked busy and its check times at -1.
                        // With BusyCheckIntervalTime 500, an axis is first polled once 499 ms of
                        // the row have passed.
                        element.busy = true;
                        element.busyCheckTime = -1;
                        element.statusCheckTime = -1;
                        element.positionCheckTime = -1;
                    }

                    // Writes speed, acceleration time and target for every axis that has a pattern
                    // in this row. Any failure ends the whole sequence with an Error status.
                    result = await PtpBlockSetSequence();
                    if (result != CommManage_Result.Success)
                    {
                        ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                        logger.Error("動作設定書き込みエラー");
                        status.status = PtpBlockOperationVM.PtpBlockStatusType.Error;
                        status.result = result;
                        _actionTimer.Stop();
                        StateManage_Stop(CommType.Action);
                        callback?.Invoke(status);
                        return result;
                    }

                    //Busy ONと走行中の確認
                    currentTime = _actionTimer.ElapsedMilliseconds;
                    beforeTime = currentTime;
                    startTime = currentTime;

                    // currentTime and startTime are the same reading, so monitoring measures from
                    // the moment the row's writes finished.
                    result = await PtpBlockCheckRunningAtBusyAsync(currentTime, startTime);
                    if (result != CommManage_Result.Success)
                    {
                        status.status = PtpBlockOperationVM.PtpBlockStatusType.Error;
                        status.result = result;
                        _actionTimer.Stop();
                        StateManage_Stop(CommType.Action);
                        callback?.Invoke(status);
                        return result;
                    }

                    //Busy監視
                    result = await PtpBlockWaitBusyOffAsync(currentTime, cancelToken);
                    // Cancellation during the busy wait ends the sequence with a Finish status.
                    // Any other failure ends it with Error.
                    if (result != CommManage_Result.Success && result != CommManage_Result.Cancel)
                    {
                        status.status = PtpBlockOperationVM.PtpBlockStatusType.Error;
                        status.result = result;
                        _actionTimer.Stop();
                        StateManage_Stop(CommType.Action);
                        callback?.Invoke(status);
                        return result;
                    }
                    else if (result == CommManage_Result.Cancel)
                    {
                        status.status = PtpBlockOperationVM.PtpBlockStatusType.Finish;
                        status.result = result;
                        _actionTimer.Stop();
                        StateManage_Stop(CommType.Action);
                        callback?.Invoke(status);
                        return result;
                    }
                    //ステータス確認
                    status = PtpBlockCheckStatusAsync();
                    // The error check has already stopped every axis and posted alarms before it
                    // returns an Error status.
                    if (status.status == PtpBlockOperationVM.PtpBlockStatusType.Error)
                    {
                        _actionTimer.Stop();
                        StateManage_Stop(CommType.Action);
                        callback?.Invoke(status);
                        return result;
                    }


                    //位置決め完了確認
                    result = await PtpBlockCheckPositionAsync(cancelToken);
                    // Same split as the busy wait: Cancel finishes the run, and other failures are
                    // errors.
                    if (result != CommManage_Result.Success && result != CommManage_Result.Cancel)
                    {
                        status.status = PtpBlockOperationVM.PtpBlockStatusType.Error;
                        status.result = result;
                        _actionTimer.Stop();
                        StateManage_Stop(CommType.Action);
                        callback?.Invoke(status);
                        return result;
                    }
                    else if (result == CommManage_Result.Cancel)
                    {
                        status.status = PtpBlockOperationVM.PtpBlockStatusType.Finish;
                        status.result = result;
                        _actionTimer.Stop();
                        StateManage_Stop(CommType.Action);
                        callback?.Invoke(status);
                        return result;
                    }

                    //待機時間
                    status = PtpBlockWaitTime();
                    // Waits out the longest remaining per-axis dwell time.
                    if (status.status == PtpBlockOperationVM.PtpBlockStatusType.Error)
                    {
                        _actionTimer.Stop();
                        StateManage_Stop(CommType.Action);
                        callback?.Invoke(status);
                        return result;
                    }

                    //キャンセルならループを抜ける
                    if (cancelToken.IsCancellationRequested)
                    {
                        // Checked once per row, so cancellation requested mid-row takes effect
                        // only after the dwell of the current row.
                        Continue = false;

                        _actionTimer.Stop();
                        StateManage_Stop(CommType.Action);

                        result = CommManage_Result.Cancel;
                        status.status = PtpBlockOperationVM.PtpBlockStatusType.Finish;
                        status.result = result;
                        callback?.Invoke(status);
                        return result;
                    }
                }

            } while (Continue);

            // Reached only after a OneTime table has finished. result holds the value left by the
            // last row's position check.
            _actionTimer.Stop();
            StateManage_Stop(CommType.Action);
            status.status = PtpBlockOperationVM.PtpBlockStatusType.Finish;
            status.result = result;
            callback?.Invoke(status);
            return result;
        }

        /// <summary>
        /// Polls address 1002 on each axis in turn, 4 ms apart, and repeats full passes while any
        /// axis reads non-zero; busy axes are logged on every pass. A read failure posts alarm 102
        /// against that axis's slave address and returns the error. Cancellation is checked only
        /// after a complete pass.
        /// </summary>
        public async Task<CommManage_Result> PtpBlockCheckAllSlaveReadyAsync(CancellationToken cancelToken)
        {
            AlermManage alermManage = AlermManage.GetInstance();

            CommManage_Result result = CommManage_Result.Success;
            long startTime = _actionTimer.ElapsedMilliseconds;
            long beforeTime = startTime;
            long currentTime = startTime;
            bool Ready;
            do
            {
                Ready = true;
                //全ての軸のBusyの状態確認
                foreach (var LoopAxis in Csv.seqAxis)
                {
                    CommManage_RwParameter[] readParam = new CommManage_RwParameter[]
                    {
                        new CommManage_RwParameter(){ Axis = LoopAxis.Index, Address = 1002}
                    };
                    result = await CommandRead_Task(readParam, null);
                    if (result != CommManage_Result.Success)
                    {
                        alermManage.addCurrentAlerm(LoopAxis.Axis.SlaveAddress, 102);
                        return result;
                    }

                    if (readParam[0].Data != 0)
                    {
                        Ready = false;
                        ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                        logger.Error("開始前に軸[" + LoopAxis.axisName + "]がBUSYの状態です");

                    }
                    //タイマー待ち
                    currentTime = CommandAction_TaskWait(beforeTime, PtpBlockAccessIntervalTime);
                    // The spacing counts from the previous poll's time, so a read slower than 4 ms
                    // moves straight on to the next axis.
                    beforeTime = currentTime;

                }

                // Checked once per pass, so a cancel returns Cancel even if this pass found every
                // axis ready.
                if (cancelToken.IsCancellationRequested)
                {
                    result = CommManage_Result.Cancel;
                    return result;
                }
            } while (Ready == false);

            return result;
        }

        /// <summary>
        /// For each axis, the entry at the same position in CurrentSequence.Info holds its
        /// settings, and a null pattern means the axis stays put this row. The target is the
        /// Movement value itself for Absolute, otherwise Location plus Movement: Location 100 and
        /// Movement 20 give 120 relative, 20 absolute. Location tracks the commanded position and
        /// is updated only after a successful write, without reading the motor. Speed (2224),
        /// acceleration time (2002) and target (2202) go out as three requests, since the addresses
        /// are not consecutive, with the target last.
        /// </summary>
        public async Task<CommManage_Result> PtpBlockSetSequence()
        {
            AlermManage alermManage = AlermManage.GetInstance();
            CommManage_Result result = CommManage_Result.Success;
            //シーケンスデータ一行入力
            int describeIndex = 0;
            foreach (var LoopAxis in Csv.seqAxis)
            {
                if (CurrentSequence.Info[describeIndex].pattren != null)
                {
                    //次の移動位置を算出
                    double nextLocation;
                    if (CurrentSequence.Info[describeIndex].pattren.MoveSpecify == PtpBlockMoveSpecify.Absolute)
                    {
                        nextLocation = CurrentSequence.Info[describeIndex].pattren.Movement;
                    }
                    else
                    {
                        nextLocation = LoopAxis.Location + CurrentSequence.Info[describeIndex].pattren.Movement;
                    }
                    //最高速度、加速時間、移動位置設定
                    double maxSpeed = _paramManage.ChangeMachinerySpeed_ToInside(CurrentSequence.Info[describeIndex].pattren.Maxspeed, LoopAxis.Index);
                    CommManage_RwParameter[] writeParam = new CommManage_RwParameter[]
                    {
                        new CommManage_RwParameter(){ Axis = LoopAxis.Index, Address = 2224, Data = maxSpeed},
                        new CommManage_RwParameter(){ Axis = LoopAxis.Index, Address = 2002, Data = CurrentSequence.Info[describeIndex].pattren.AccelerationTime},
                        new CommManage_RwParameter(){ Axis = LoopAxis.Index, Address = 2202, Data = nextLocation},
                    };
                    result = await CommandWrite_Task(writeParam, null);
                    if (result != CommManage_Result.Success)
                    {
                        alermManage.addCurrentAlerm(LoopAxis.Axis.SlaveAddress, 102);
                        break;
                    }
                    LoopAxis.Location = nextLocation;
                    //異常発生の確認
                    if (alermManage.ExecErrorCheck(-1))
                    {
                        result = CommManage_Result.ErrorCommunication;
                        break;
                    }
                }
                describeIndex++;
            }
            return result;

        }

        /// <summary>
        /// Watches the row for its longest planned OperationTime. Each axis is polled at most every
        /// 500 ms and only while still inside its own planned time. A busy-off reading during that
        /// window is logged once but does not stop the run. A read failure, or a true
        /// ExecErrorCheck for the axis, ends the row, the latter after stopping every motor.
        /// Example: times [1200, 800] poll axis 0 at about 499 and 999 ms, axis 1 only at about 499
        /// ms, and return at 1200 ms.
        /// </summary>
        public async Task<CommManage_Result> PtpBlockCheckRunningAtBusyAsync(long currentTime, long startTime)
        {

            AlermManage alermManage = AlermManage.GetInstance();
            CommManage_Result result = CommManage_Result.Success;
            bool ErrorOut = false;

            //可動時間最大値
            double maxtime = 0;
            foreach (var LoopAxis in Csv.seqAxis)
            {
                // IndexOf gives the axis's position in Csv.seqAxis, which is also its index into
                // SeqTime and Info. The entries must be distinct, or every duplicate maps to the
                // first position.
                if (maxtime < CurrentSequence.SeqTime[Csv.seqAxis.IndexOf(LoopAxis)].OperationTime)
                {
                    maxtime = CurrentSequence.SeqTime[Csv.seqAxis.IndexOf(LoopAxis)].OperationTime;
                }
            }


            bool Finish;
            do
            {
                Finish = false;
                //Busyの状態監視
                foreach (var LoopAxis in Csv.seqAxis)
                {
                    //タイマー待ち。前回チェック時間+X > 現在の時間　かつ　現在の時間が移動終了時間内
                    if ((currentTime - startTime) >= (LoopAxis.busyCheckTime + BusyCheckIntervalTime) && (currentTime - startTime) < CurrentSequence.SeqTime[Csv.seqAxis.IndexOf(LoopAxis)].OperationTime)
                    {
                        CommManage_RwParameter[] readParam = new CommManage_RwParameter[]
                        {
                            new CommManage_RwParameter(){ Axis = LoopAxis.Index, Address = 1002}
                        };
                        result = await CommandRead_Task(readParam, null);
                        if (result != CommManage_Result.Success)
                        {
                            alermManage.addCurrentAlerm(LoopAxis.Axis.SlaveAddress, 102);
                            ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                            logger.Error("Busy Read Error");
                            return result;
                        }


                        if (readParam[0].Data == 0)//Busy OFF
                        {
                            LoopAxis.busy = false;
                            if (!ErrorOut)
                            {
                                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                                logger.Error("動作中だがBUSYのOFF状態となっています。");
                                //表示は一回のみ
                                ErrorOut = true;
                            }
                        }
                        else
                        {
                            LoopAxis.busy = true;
                        }

                        //異常発生の確認
                        if (alermManage.ExecErrorCheck(LoopAxis.Index))
                        {
                            EmergencyStopAllMotor();
                            result = CommManage_Result.ErrorCommunication;
                            return result;
                        }

                        // Stored as an offset from startTime, so the next poll of this axis comes
                        // no earlier than 500 ms later.
                        LoopAxis.busyCheckTime = currentTime - startTime;
                    }
                }
                //終了チェック
                currentTime = _actionTimer.ElapsedMilliseconds;
                // Re-read on every pass. With every OperationTime at 0, maxtime is 0 and the
                // method returns after one pass without polling.
                if (currentTime >= startTime + maxtime)
                {
                    Finish = true;
                }

            } while (Finish == false);
            return result;
        }

        //Busy監視
        public async Task<CommManage_Result> PtpBlockWaitBusyOffAsync(long currentTime, CancellationToken cancelToken)
        {
            // Repeats passes over all axes until one pass finds every axis at 0 on address 1002;
            // there is no time limit. RealOpertionTime is rewritten on every pass in which the
            // axis reads 0, so an axis that stopped early ends up with the time of the final pass.
            // The still-busy message is logged once per call.
            AlermManage alermManage = AlermManage.GetInstance();

            CommManage_Result result = CommManage_Result.Success;
            bool ErrorOut = false;

            bool Finish;
            do
            {
                Finish = true;
                //Busyの状態監視
                foreach (var LoopAxis in Csv.seqAxis)
                {
                    CommManage_RwParameter[] readParam = new CommManage_RwParameter[]
                    {
                        new CommManage_RwParameter(){ Axis = LoopAxis.Index, Address = 1002}
                    };
                    result = await CommandRead_Task(readParam, null);
                    if (result != CommManage_Result.Success)
                    {
                        alermManage.addCurrentAlerm(LoopAxis.Axis.SlaveAddress, 102);
                        ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                        logger.Error("Busy Read Error");
                        return result;
                    }

                    if (readParam[0].Data == 0)//Busy OFF
                    {
                        LoopAxis.busy = false;
                        //終了時間をとる BUSYをおとしたときの時間
                        CurrentSequence.SeqTime[Csv.seqAxis.IndexOf(LoopAxis)].RealOpertionTime = _actionTimer.ElapsedMilliseconds;
                    }
                    else
                    {
                        LoopAxis.busy = true;
                        Finish = false;
                        if (!ErrorOut)
                        {
                            ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                            logger.Error("本動作シーケンスID[" + CurrentSequence.Id + "]の終了時間を過ぎても軸[" + LoopAxis.axisName + "]がBUSYです");
                            //表示は一回のみ
                            ErrorOut = true;
                        }
                    }
                }

                if (cancelToken.IsCancellationRequested)
                {
                    result = CommManage_Result.Cancel;
                    return result;
                }

                //タイマー待ち。全部完了するまで待つ
                currentTime = CommandAction_TaskWait(currentTime, PtpBlockAccessIntervalTime);

            } while (Finish == false);

            return result;
        }

        /// <summary>
        /// Runs synchronously. It reads address 1004 on each axis through CheckErrorInfo and
        /// returns a Start/Success status when every axis reads 0. If any axis reports an error or
        /// a failed read, every axis is stopped, its seven-entry error history is posted as alarms,
        /// and the status becomes Error with ErrorCommunication.
        /// </summary>
        public PtpBlockOperationVM.PtpBlockStatus PtpBlockCheckStatusAsync()
        {

            AlermManage alermManage = AlermManage.GetInstance();
            PtpBlockOperationVM.PtpBlockStatus result = new PtpBlockOperationVM.PtpBlockStatus();
            result.result = CommManage_Result.Success;
            result.status = PtpBlockOperationVM.PtpBlockStatusType.Start;

            bool ErrorOut = false;

            //エラーチェック
            foreach (var LoopAxis in Csv.seqAxis)
            {
                int err;
                string errorMsg;
                if (CheckErrorInfo(LoopAxis.Index, out err, out errorMsg))
                {
                    //異常発生
                    ErrorOut = true;
                    alermManage.addCurrentAlerm(LoopAxis.Axis.SlaveAddress, err);
                    ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    logger.Error(errorMsg);
                    logger.Error("動作シーケンス[" + CurrentSequence.Id + "]で軸[" + LoopAxis.axisName + "]に" + err + "エラーが発生しています");
                }
            }
            //エラーの場合シャットダウンして抜ける
            if (ErrorOut)
            {
                // A failed stop posts alarm 102. History entries of -1 (failed reads) also post
                // 102, zero entries are skipped, and positive entries are posted as their own
                // codes.
                foreach (var LoopAxis in Csv.seqAxis)
                {
                    CommManage_Result shutdwnActionResult = EmergencyStopMotor(LoopAxis.Index);
                    if (shutdwnActionResult != CommManage_Result.Success)
                    {
                        alermManage.addCurrentAlerm(LoopAxis.Axis.SlaveAddress, 102);
                    }

                    //エラー表示
                    List<int> error = GetErrorHistory(LoopAxis.Index);
                    if (error != null)
                    {
                        foreach (int parameter in error)
                        {
                            if (parameter < 0)
                            {
                                alermManage.addCurrentAlerm(LoopAxis.Axis.SlaveAddress, 102);
                            }
                            else if (parameter > 0)
                            {
                                alermManage.addCurrentAlerm(LoopAxis.Axis.SlaveAddress, parameter);
                            }
                        }
                    }
                    result.result = CommManage_Result.ErrorCommunication;
                    result.status = PtpBlockOperationVM.PtpBlockStatusType.Error;
                }
            }


            return result;
        }

        /// <summary>
        /// For axes whose pattern has PositioningCheck set, polls address 1001 until it reads
        /// exactly 1, repeating passes with a 4 ms gap. There is no time limit: only success on
        /// every checked axis, a read failure or cancellation ends it. Cancellation is checked
        /// after each axis, even one with nothing to check. As in the busy wait, RealOpertionTime
        /// is rewritten on each pass that finds the axis complete.
        /// </summary>
        public async Task<CommManage_Result> PtpBlockCheckPositionAsync(CancellationToken cancelToken)
        {
            AlermManage alermManage = AlermManage.GetInstance();

            CommManage_Result result = CommManage_Result.Success;
            bool ErrorOut = false;

            //終了チェック
            bool Finish;
            do
            {
                Finish = true;
                //位置決め完了の状態監視
                foreach (var LoopAxis in Csv.seqAxis)
                {
                    //位置確認と指定かつ 目的地設定があれば、位置決め完了をチェック
                    if (CurrentSequence.Info[Csv.seqAxis.IndexOf(LoopAxis)].pattren != null)
                    {
                        if (CurrentSequence.Info[Csv.seqAxis.IndexOf(LoopAxis)].pattren.PositioningCheck == true)
                        {
                            CommManage_RwParameter[] readParam = new CommManage_RwParameter[]
                            {
                            new CommManage_RwParameter(){ Axis = LoopAxis.Index, Address = 1001}
                            };
                            result = await CommandRead_Task(readParam, null);
                            if (result != CommManage_Result.Success)
                            {
                                alermManage.addCurrentAlerm(LoopAxis.Axis.SlaveAddress, 102);
                                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                                logger.Error("Position Check Read Error");
                                return result;
                            }
                            if (readParam[0].Data != 1)
                            {
                                Finish = false;

                                //表示は一回のみ
                                if (!ErrorOut)
                                {
                                    ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                                    logger.Error("動作シーケンス[" + CurrentSequence.Id + "]で軸[" + LoopAxis.axisName + "]で位置決め完了していません");
                                    ErrorOut = true;
                                }
                            }
                            else
                            {
                                //終了時間をとる 位置決め完了したときの時間
                                CurrentSequence.SeqTime[Csv.seqAxis.IndexOf(LoopAxis)].RealOpertionTime = _actionTimer.ElapsedMilliseconds;
                            }
                        }
                    }

                    if (cancelToken.IsCancellationRequested)
                    {
                        result = CommManage_Result.Cancel;
                        return result;
                    }
                }

                //タイマー待ち。全部完了するまで待つ
                long currentTime = _actionTimer.ElapsedMilliseconds;
                // Starting from a fresh reading, this gives a fixed gap of at least 4 ms between
                // passes.
                currentTime = CommandAction_TaskWait(currentTime, PtpBlockAccessIntervalTime);
            } while (Finish == false);
            return result;
        }

        /// <summary>
        /// The remaining dwell for an axis is its RealOpertionTime plus its WaitTime minus now.
        /// RealOpertionTime 1500, WaitTime 300 and now 1600 give 200. The largest positive value is
        /// waited by spinning, and axes whose dwell has already passed count as 0. The result is
        /// always Start/Success.
        /// </summary>
        public PtpBlockOperationVM.PtpBlockStatus PtpBlockWaitTime()
        {
            PtpBlockOperationVM.PtpBlockStatus result = new PtpBlockOperationVM.PtpBlockStatus();
            result.status = PtpBlockOperationVM.PtpBlockStatusType.Start;
            result.result = CommManage_Result.Success;

            long maxWaitTime = 0;
            long startTime = _actionTimer.ElapsedMilliseconds;
            foreach (var LoopAxis in Csv.seqAxis)
            {
                if (CurrentSequence.Info[Csv.seqAxis.IndexOf(LoopAxis)].pattren != null)
                {
                    long restTime = CurrentSequence.SeqTime[Csv.seqAxis.IndexOf(LoopAxis)].RealOpertionTime + (long)CurrentSequence.Info[Csv.seqAxis.IndexOf(LoopAxis)].pattren.WaitTime - startTime;
                    if (restTime > maxWaitTime)
                    {
                        maxWaitTime = restTime;
                    }
                }
            }
            if (maxWaitTime > 0)
            {
                CommandAction_TaskWait(startTime, (int)maxWaitTime);
            }
            return result;
        }

        //試験機能　イナーシャ推定
        public CommManage_Result CommandActionInertiaEstimation(int axis, CommManage_InertiaEstimationParameter param, Action<CommManage_Result, double> callback)
        {
            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            //キャンセルトークンを作りなおす
            if (StateManage_Ready(CommType.Action))
                _actionCancelTokenSource = new CancellationTokenSource();

            //別スレッド実行
            var task = Task.Run(() => CommandActionInertiaEstimation_Task(axis, param, callback, _actionCancelTokenSource.Token));

            return CommManage_Result.Success;
        }
        /// <summary>
        /// Writes the estimation settings and then 9 = 0, grouped into requests by the usual
        /// chunking, and polls until busy ends, stopping the axis on cancel. On success it reads
        /// 0x0C92 as the estimate. estimatedInertia stays -1 unless every step succeeds.
        /// </summary>
        private async Task<CommManage_Result> CommandActionInertiaEstimation_Task(int axis, CommManage_InertiaEstimationParameter param, Action<CommManage_Result, double> callback, CancellationToken cancelToken)
        {
            double estimatedInertia = -1;
            CommManage_RwParameter[] writeParam = new CommManage_RwParameter[]
            {
                new CommManage_RwParameter(){ Axis = axis, Address = 0x0000, Data = param.PositionControl },
                new CommManage_RwParameter(){ Axis = axis, Address = 0x0805, Data = param.RotorInertiaRatio },
                new CommManage_RwParameter(){ Axis = axis, Address = 0x0806, Data = param.Distance },
                new CommManage_RwParameter(){ Axis = axis, Address = 0x0807, Data = param.MaxSpeed },
                new CommManage_RwParameter(){ Axis = axis, Address = 0x0808, Data = param.Acceleration },
                new CommManage_RwParameter(){ Axis = axis, Address = 0x0809, Data = param.PositionControlFrequency },
                new CommManage_RwParameter(){ Axis = axis, Address = 0x080A, Data = param.SpeedControlFrequency },
                new CommManage_RwParameter(){ Axis = axis, Address = 9, Data = 0 }
            };
            if (param.GearRatio < 0)
            {
                // A negative gear ratio reverses the test distance, so 100 is written as -100.
                writeParam[2].Data *= -1;
            }
            CommManage_RwParameter[] readParam = new CommManage_RwParameter[]
            {
                new CommManage_RwParameter(){ Axis = axis, Address = 0x0C92 }
            };

            if (!StateManage_Start(CommType.Action))
            {
                callback?.Invoke(CommManage_Result.ErrorAlreadyRunning, estimatedInertia);
                return CommManage_Result.ErrorAlreadyRunning;
            }

            CommManage_Result result = await CommandWrite_Task(writeParam, null);
            if (result != CommManage_Result.Success)
            {
                AlarmManage.GetInstance().CommErrorAdd(axis);
            }
            else
            {
                result = await CommandAction_WaitBusyAsync(axis, true, cancelToken);
                if (result == CommManage_Result.Success)
                {
                    result = await CommandRead_Task(readParam, null);
                    if (result != CommManage_Result.Success)
                    {
                        AlarmManage.GetInstance().CommErrorAdd(axis);
                    }
                    else
                    {
                        estimatedInertia = readParam[0].Data;
                    }
                }
            }

            StateManage_Stop(CommType.Action);
            callback?.Invoke(result, estimatedInertia);
            return result;
        }

        //原点復帰動作開始
        public CommManage_Result CommandActionOriginReturn(int axis, CommManage_OriginReturnParameter param, Action<CommManage_Result, double> callback)
        {
            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            //キャンセルトークンを作りなおす
            if (StateManage_Ready(CommType.Action))
                _actionCancelTokenSource = new CancellationTokenSource();

            //別スレッド実行
            var task = Task.Run(() => CommandActionOriginReturn_Task(axis, param, callback, _actionCancelTokenSource.Token));

            return CommManage_Result.Success;
        }
        /// <summary>
        /// Writes the homing settings and then 3 = 1, and polls until busy ends without writing a
        /// stop on cancel. Whatever happened, it then writes 3 = 0 and ignores that write's result.
        /// location stays -1 unless the final read succeeds.
        /// </summary>
        private async Task<CommManage_Result> CommandActionOriginReturn_Task(int axis, CommManage_OriginReturnParameter param, Action<CommManage_Result, double> callback, CancellationToken cancelToken)
        {
            double location = -1;

            List<CommManage_RwParameter> writeParam = new List<CommManage_RwParameter>
            {
                new CommManage_RwParameter(){ Axis = axis, Address = 2016, Data = param.OriginReturnMethod },
                new CommManage_RwParameter(){ Axis = axis, Address = 2226, Data = param.Speed },
                new CommManage_RwParameter(){ Axis = axis, Address = 2026, Data = param.OverDistance },
                new CommManage_RwParameter(){ Axis = axis, Address = 2068, Data = param.CurrentLimitRatio },
                new CommManage_RwParameter(){ Axis = axis, Address = 2069, Data = param.DetectedTime },
                new CommManage_RwParameter(){ Axis = axis, Address = 2070, Data = param.DetectedRange },
                new CommManage_RwParameter(){ Axis = axis, Address = 3, Data = 1 }
            };

            if (!StateManage_Start(CommType.Action))
            {
                callback?.Invoke(CommManage_Result.ErrorAlreadyRunning, location);
                return CommManage_Result.ErrorAlreadyRunning;
            }

            CommManage_Result result = await CommandWrite_Task(writeParam.ToArray(), null);
            if (result != CommManage_Result.Success)
            {
                AlarmManage.GetInstance().CommErrorAdd(axis);
            }
            else
            {
                result = await CommandAction_WaitBusyAsync(axis, false, cancelToken);
                //エラーが無い場合のみ位置を読み出す
                if (result == CommManage_Result.Success && _paramManage.GetMotorData(axis, 0x03EC) == 0)
                {
                    CommManage_RwParameter[] readList = new CommManage_RwParameter[]
                    {
                            new CommManage_RwParameter(){ Axis = axis, Address = 0x0BBA },
                            new CommManage_RwParameter(){ Axis = axis, Address = 0x0C90 }
                    };
                    result = await CommandRead_Task(readList, null);
                    if (result != CommManage_Result.Success)
                    {
                        AlarmManage.GetInstance().CommErrorAdd(axis);
                    }
                    else
                    {
                        location = readList[0].Data;
                    }
                }
            }

            CommManage_RwParameter[] writeStop = new CommManage_RwParameter[]
            {
                new CommManage_RwParameter(){ Axis = axis, Address = 3, Data = 0 },
            };
            await CommandWrite_Task(writeStop, null);

            StateManage_Stop(CommType.Action);
            callback?.Invoke(result, location);
            return result;
        }

        //自動振動抑制動作開始
        public CommManage_Result CommandActionAutoAdjustment(int axis, int adjustMode, Action<CommManage_Result> callback, bool isWait)
        {
            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            //キャンセルトークンを作りなおす
            if (StateManage_Ready(CommType.Action))
                _actionCancelTokenSource = new CancellationTokenSource();
            // The blocking path waits on task.Result, and the task itself performs blocking
            // writes, so the caller's thread is held through all three writes and the whole busy
            // wait.
            if (isWait)
            {
                var task = CommandActionAutoAdjustment_Task(axis, adjustMode, callback, _actionCancelTokenSource.Token);
                return task.Result;
            }
            else
            {
                //別スレッド実行
                Task.Run(() => CommandActionAutoAdjustment_Task(axis, adjustMode, callback, _actionCancelTokenSource.Token));
                return CommManage_Result.Success;
            }
        }
        private async Task<CommManage_Result> CommandActionAutoAdjustment_Task(int axis, int adjustMode, Action<CommManage_Result> callback, CancellationToken cancelToken)
        {
            // Three writes in a fixed order, each blocking: the mode to 0x082C, then 7 = 1, then
            // 11 = 0. The first failure is reported to AlarmManage and skips the rest. After all
            // three succeed, it polls until busy ends, stopping on cancel.
            if (!StateManage_Start(CommType.Action))
            {
                callback?.Invoke(CommManage_Result.ErrorAlreadyRunning);
                return CommManage_Result.ErrorAlreadyRunning;
            }

            CommManage_RwParameter[] writeParam = new CommManage_RwParameter[]
            {
                new CommManage_RwParameter(){ Axis = axis, Address = 0x082C, Data = adjustMode }
            };
            CommManage_Result result = CommandWrite(writeParam, null, true);
            if (result != CommManage_Result.Success)
            {
                AlarmManage.GetInstance().CommErrorAdd(axis);
            }
            else
            {
                writeParam = new CommManage_RwParameter[]
                {
                        new CommManage_RwParameter(){ Axis = axis, Address = 7, Data = 1 }
                };
                result = CommandWrite(writeParam, null, true);
                if (result != CommManage_Result.Success)
                {
                    AlarmManage.GetInstance().CommErrorAdd(axis);
                }
                else
                {
                    writeParam = new CommManage_RwParameter[]
                    {
                            new CommManage_RwParameter(){ Axis = axis, Address = 11, Data = 0 },
                    };
                    result = CommandWrite(writeParam, null, true);
                    if (result != CommManage_Result.Success)
                    {
                        AlarmManage.GetInstance().CommErrorAdd(axis);
                    }
                    else
                    {
                        result = await CommandAction_WaitBusyAsync(axis, true, cancelToken);
                    }
                }
            }

            StateManage_Stop(CommType.Action);
            callback?.Invoke(result);
            return result;
        }

        //振動抑制動作パラメータをフラッシュメモリに保存
        public CommManage_Result CommandActionAutoAdjustment_FlashSave(int axis)
        {
            // Loads format 4's address map and reads back its highest address, plus the address
            // below it when the highest is not a float. The values are read with the extended read
            // and written back unchanged with the extended write. Example: keys {10: UShortRw, 11:
            // UShortRw} give a read and rewrite of 10 and 11. The map must not be empty, since Max
            // needs at least one key.
            var specialData = ParamManage.GetInstance().SpecialData_LoadFormat(axis, 4);
            var locationType = specialData.GetLocationType();

            CommManage_RwParameter[] param;
            // 付加情報の先頭アドレスを求める
            int adrHead = locationType.Keys.Max();

            if (locationType[adrHead] == PType.FloatRo || locationType[adrHead] == PType.FloatRw)
            {
                // Float型: アドレス分のみ
                param = new CommManage_RwParameter[] { new CommManage_RwParameter { Axis = axis, Address = adrHead } };
            }
            else
            {
                // それ以外: 1つ前のアドレス + 先頭アドレス
                param = new CommManage_RwParameter[]
                {
                    new CommManage_RwParameter { Axis = axis, Address = adrHead -1 },
                    new CommManage_RwParameter { Axis = axis, Address = adrHead },
                };
            }

            CommManage_Result result = CommandReadEx(param, 4, locationType, null, true);
            if (result != CommManage_Result.Success)
            {
                return result;
            }

            result = CommandWriteEx(param, 4, locationType, null, true);
            if (result != CommManage_Result.Success)
            {
                return result;
            }

            return CommManage_Result.Success;
        }

        //速度試運転
        public CommManage_Result CommandAction_Speed(int axis, double speed, double acceleration, Action<double> callinterval, Action<CommManage_Result> callback)
        {
            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            //キャンセルトークンを作りなおす
            if (StateManage_Ready(CommType.Action))
                _actionCancelTokenSource = new CancellationTokenSource();

            //別スレッド実行
            Task.Run(() => CommandAction_Speed_Task(axis, speed, acceleration, _actionCancelTokenSource.Token, callinterval, callback));
            
            // No task is handed back. The outcome is reported only through callback, and speed
            // readings through callinterval.
            return CommManage_Result.Success;
        }

        /// <summary>
        /// Claims the action slot and writes selector 3 to 2067, the speed to 2206 and the
        /// acceleration to 2230. It then loops every 500 ms: the wait polls status, and if
        /// callinterval is set, the utility register 3214 is read and converted to a speed. Only
        /// cancellation or a failure ends the loop; on cancellation 2206 is set to 0, because the
        /// wait was asked not to write its own stop.
        /// </summary>
        private async void CommandAction_Speed_Task(int axis, double speed, double acceleration, CancellationToken cancelToken, Action<double> callinterval, Action<CommManage_Result> callback)
        {
            CommManage_RwParameter[] readParam = new CommManage_RwParameter[]
            {
                new CommManage_RwParameter(){ Axis = axis, Address = TraceAddress_GetUtility }
            };

            if (!StateManage_Start(CommType.Action))
            {
                callback?.Invoke(CommManage_Result.ErrorAlreadyRunning);
                return;
            }

            CommManage_RwParameter[] writeParam = new CommManage_RwParameter[]
            {
                new CommManage_RwParameter(){ Axis = axis, Address = TraceAddress_SetUtility, Data = 3 },
                new CommManage_RwParameter(){ Axis = axis, Address = 2206, Data = speed },
                new CommManage_RwParameter(){ Axis = axis, Address = 2230, Data = acceleration },
            };
            CommManage_Result result = await CommandWrite_Task(writeParam, null);
            if (result != CommManage_Result.Success)
            {
                StateManage_Stop(CommType.Action);
                callback?.Invoke(result);
                return;
            }

            _actionTimer.Restart();
            while (true)
            {
                result = await CommandAction_WaitTimeAsync(axis, Show_IntervalTime, false, cancelToken);
                if (result != CommManage_Result.Success)
                {
                    if (result != CommManage_Result.Cancel)
                    {
                        break; //抜ける
                    }
                    else //STOPボタンを押して抜けてきた時は明示的に止める
                    {
                        CommManage_RwParameter[] stopParam = new CommManage_RwParameter[]
                        {
                            new CommManage_RwParameter(){ Axis = axis, Address = 2206, Data = 0 }
                        };
                        await CommandWrite_Task(stopParam, null);
                        break;
                    }
                }

                if (callinterval != null)
                {
                    result = await CommandRead_Task(readParam, null);
                    if (result != CommManage_Result.Success)
                    {
                        break; //抜ける
                    }

                    // 2015 and 2210 are 0x07DF and 0x08A2, so this is the same conversion as
                    // CalcWaveformData's speed cases. It uses cached values and does not read them
                    // here. With both cached as 1, a raw reading of 6.2832 gives 60.0 before the
                    // machinery conversion.
                    double detectionSpeed = 60.0 * _paramManage.GetMotorData(axis, TraceAddress_GetUtility) / (2.0 * Math.PI * _paramManage.GetMotorData(axis, 2015) * _paramManage.GetMotorData(axis, 2210));
                    detectionSpeed = _paramManage.ChangeMachinerySpeed_ToOutside(detectionSpeed, axis);

                    callinterval(detectionSpeed);
                }
            }

            _actionTimer.Stop();
            StateManage_Stop(CommType.Action);
            callback?.Invoke(result);
        }
        /// <summary>
        /// Cancels only _actionCancelTokenSource. A running block sequence or waveform capture is
        /// not affected.
        /// </summary>
        public CommManage_Result CommandActionCancel()
        {
            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            //動いて無ければ何もしないで終了。
            if (StateManage_Ready(CommType.Action))
                return CommManage_Result.Success;
            //キャンセルトークンセット
            _actionCancelTokenSource.Cancel();
            return CommManage_Result.Success;
        }

        //<summary>
        //startTimeから指定時間だけ待つ
        //返り値　現在の時間
        //</summary>
        private long CommandAction_TaskWait(long startTime, int waitTime)
        {
            // Spins until the action clock reaches startTime + waitTime and returns the reading it
            // stopped on, which may be later: startTime 100 and waitTime 4 return the first
            // reading of 104 or more. A zero or negative wait returns on the first reading.
            long waitPoint = startTime + waitTime;
            long currentTime;
            do
            {
                currentTime = _actionTimer.ElapsedMilliseconds;
            } while (currentTime < waitPoint);

            return currentTime;
        }

        //Busy処理　取り消し可能版
        private async Task<CommManage_Result> CommandAction_WaitBusyAsync(int axis, bool cancelStop, CancellationToken cancelToken)
        {
            // Restarts the action clock and polls every 200 ms, so the first read comes 200 ms in,
            // even if the axis is already idle. Addresses 1000, 1001, 1002 and 1004 are read each
            // time, and 1004 is passed to AlarmManage.Check_ActionRun. The loop ends when 1002
            // reads 0, on a read failure or on cancellation, and has no time limit. Cancellation
            // is tested before the read and, when cancelStop is set, writes 10 = 0 first.
            CommManage_RwParameter[] param = new CommManage_RwParameter[]
            {
                    new CommManage_RwParameter(){ Axis = axis, Address = 1000},
                    new CommManage_RwParameter(){ Axis = axis, Address = 1001},
                    new CommManage_RwParameter(){ Axis = axis, Address = 1002},
                    new CommManage_RwParameter(){ Axis = axis, Address = 1004},
            };

            long currentTime = 0;
            AlarmManage alarmManage = AlarmManage.GetInstance();
            _actionTimer.Restart();
            CommManage_Result result;
            while (true)
            {
                long beforeTime = currentTime;
                currentTime = CommandAction_TaskWait(beforeTime, Polling_IntervalTime);

                //キャンセル状態をチェック
                if (cancelToken.IsCancellationRequested)
                {
                    if (cancelStop)
                    {
                        CommManage_RwParameter[] writeParam = new CommManage_RwParameter[]
                        {
                                new CommManage_RwParameter(){ Axis = axis, Address = 10, Data = 0}
                        };
                        await CommandWrite_Task(writeParam, null);
                    }
                    result = CommManage_Result.Cancel;
                    break;
                }

                result = await CommandRead_Task(param, null);
                if (result != CommManage_Result.Success)
                {
                    alarmManage.CommErrorAdd(axis);
                    break;
                }

                alarmManage.Check_ActionRun(axis, (int)param[3].Data);

                if (param[2].Data == 0)
                {
                    //Busy OFFによる完了
                    break;
                }
            }

            _actionTimer.Stop();
            return result;
        }

        //指定時間待ち処理　取り消し可能版
        private async Task<CommManage_Result> CommandAction_WaitTimeAsync(int axis, int planTime, bool cancelStop, CancellationToken cancelToken)
        {
            //必要なデータ読み出し
            CommManage_RwParameter[] param = new CommManage_RwParameter[]
            {
                    new CommManage_RwParameter(){ Axis = axis, Address = 1000},
                    new CommManage_RwParameter(){ Axis = axis, Address = 1001},
                    new CommManage_RwParameter(){ Axis = axis, Address = 1002},
                    new CommManage_RwParameter(){ Axis = axis, Address = 1004},
            };

            // Polls like the busy wait but ends after planTime ms instead of on busy off. With
            // planTime 500, the waits end near 200, 400 and 500, and the pass at 500 does a final
            // status read before leaving with Success.
            long currentTime = 0;
            bool IsTimeout = false;

            AlarmManage alarmManage = AlarmManage.GetInstance();
            _actionTimer.Restart();
            CommManage_Result result;
            while (true)
            {
                long beforeTime = currentTime;

                //待ち時間　経過時間までの残りで判断
                int intervalTime = Polling_IntervalTime;
                // The last interval is shortened to land on planTime. beforeTime is the actual
                // previous reading, so a late poll shortens it further, and a plan under 200 ms
                // (say 150) waits only that long once.
                if ((beforeTime + intervalTime) > planTime)
                {
                    intervalTime = planTime - (int)beforeTime;
                    IsTimeout = true;
                }
                currentTime = CommandAction_TaskWait(beforeTime, intervalTime);

                //キャンセルをチェック
                if (cancelToken.IsCancellationRequested)
                {
                    if (cancelStop)
                    {
                        CommManage_RwParameter[] writeParam = new CommManage_RwParameter[]
                        {
                                new CommManage_RwParameter(){ Axis = axis, Address = 10, Data = 0}
                        };
                        await CommandWrite_Task(writeParam, null);
                    }
                    result = CommManage_Result.Cancel;
                    break;
                }

                result = await CommandRead_Task(param, null);
                if (result != CommManage_Result.Success)
                {
                    alarmManage.CommErrorAdd(axis);
                    break;
                }

                alarmManage.Check_ActionRun(axis, (int)param[3].Data);

                if (IsTimeout)
                {
                    //TIME OVERによる完了
                    break;
                }
            }

            _actionTimer.Stop();
            return result;
        }

        //特殊型から特性値を逆生成する処理 ←特殊型のタイプが返却値になる
        private PType GetSpecialDataType(int address, Dictionary<int, PType> locationType)
        {
            // An address missing from the map is treated as FloatRw, which makes the chunking use
            // a step of 2 and a limit of 8.
            if (locationType.TryGetValue(address, out PType type))
            {
                return type;
            }
            return PType.FloatRw;
        }

        // 波形表示用の項目定義
        private void WaveformInit()
        {
            // Insertion order fixes the Target index, 0 to 8, matching CalcWaveformData's cases.
            // Three entries share one selector value and read the same raw word, from which
            // CalcWaveformData takes bit 1, bit 2 or bits 4 to 7. Each read list names the cached
            // parameters the matching formula uses.
            _waveformConditioners = new List<WaveformConditioner>();

            //指令速度
            _waveformConditioners.Add(new WaveformConditioner { Name = "指令速度", Unit = UnitMark_Speed, MotorWriteValue = 4, MotorReadAddresses = new int[] { 0x07DF, 0x08A2 } });
            //検出速度
            _waveformConditioners.Add(new WaveformConditioner { Name = "検出速度", Unit = UnitMark_Speed, MotorWriteValue = 3, MotorReadAddresses = new int[] { 0x07DF, 0x08A2 } });
            //指令トルク
            _waveformConditioners.Add(new WaveformConditioner { Name = "指令トルク", Unit = "[Nm]", MotorWriteValue = 7, MotorReadAddresses = new int[] { 0x08A2, 0x08A8 } });
            //位置偏差
            _waveformConditioners.Add(new WaveformConditioner { Name = "位置偏差", Unit = UnitMark_Distance, MotorWriteValue = 2, MotorReadAddresses = new int[] { 0x08A2 } });
            //位置決め完了
            _waveformConditioners.Add(new WaveformConditioner { Name = "位置決め完了", Unit = "", MotorWriteValue = 0x15, MotorReadAddresses = null });
            //位置
            _waveformConditioners.Add(new WaveformConditioner { Name = "位置情報", Unit = UnitMark_Distance, MotorWriteValue = 1, MotorReadAddresses = new int[] { 0x08A2, 0x0C90 } });
            //母線電圧
            _waveformConditioners.Add(new WaveformConditioner { Name = "母線電圧", Unit = "[V]", MotorWriteValue = 9, MotorReadAddresses = null });
            //BUSY
            _waveformConditioners.Add(new WaveformConditioner { Name = "BUSY状態", Unit = "", MotorWriteValue = 0x15, MotorReadAddresses = null });
            //エラー
            _waveformConditioners.Add(new WaveformConditioner { Name = "エラー状態", Unit = "", MotorWriteValue = 0x15, MotorReadAddresses = null });
        }
        /// <summary>
        /// Appends the file's definitions as Targets 9 and up. With no read addresses and no
        /// matching case, their samples pass through CalcWaveformData unscaled. Each call appends
        /// again, so loading a file twice duplicates its entries.
        /// </summary>
        public void WaveformInit_AddTrace(string fileName)
        {
            List<WaveformConditioner_LoadFile> addList = WaveformInit_LoadFile(fileName);
            foreach (WaveformConditioner_LoadFile loopAdd in addList)
            {
                // とりあえず表示だけしたいので、定義しなおす必要ない場合は empty
                _waveformConditioners.Add(new WaveformConditioner{ Name = loopAdd.Name, Unit = loopAdd.Unit, MotorWriteValue = loopAdd.MotorWriteValue, MotorReadAddresses = null });
            }
        }

        /// <summary>
        /// A missing file, or any read or parse exception (which is logged), yields an empty list,
        /// so the caller adds nothing.
        /// </summary>
        private List<WaveformConditioner_LoadFile> WaveformInit_LoadFile(string fileName)
        {
            // ファイルが無い場合は空データ返却
            if (!File.Exists(fileName))
            {
                return new List<WaveformConditioner_LoadFile>();
            }

            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    var s = new DataContractJsonSerializer(typeof(List<WaveformConditioner_LoadFile>));
                    return s.ReadObject(fs) as List<WaveformConditioner_LoadFile>;
                }
            }
            catch (Exception ex)
            {
                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error(ex.Message);
                logger.Error(ex.StackTrace);
                return new List<WaveformConditioner_LoadFile>();
            }
        }

        //波形取り込みを行うデータ計算
        private double CalcWaveformData(int axis, int target, double readValue)
        {
            // Converts a raw trace sample for the given Target, using scale parameters already in
            // the cache from the pre-read.
            switch (target)
            {
                // 60 * raw / (2π * [0x07DF] * [0x08A2]), then the machinery conversion. With both
                // parameters at 1, a raw value of 2π gives 60.
                case 0:     //指令速度
                    double commandSpeed = 60.0 * readValue / (2.0 * Math.PI * _paramManage.MotorInfo[axis][0x07DF].Data * _paramManage.MotorInfo[axis][0x08A2].Data);
                    return _paramManage.ChangeMachinerySpeed_ToOutside(commandSpeed, axis);
                case 1:     //検出速度
                    double detectionSpeed = 60.0 * readValue / (2.0 * Math.PI * _paramManage.MotorInfo[axis][0x07DF].Data * _paramManage.MotorInfo[axis][0x08A2].Data);
                    return _paramManage.ChangeMachinerySpeed_ToOutside(detectionSpeed, axis);
                // The torque sign follows the sign of 0x08A2: [0x08A8] 0.5, raw 10 and [0x08A2] -3
                // give -5.
                case 2:     //指令トルク
                    double commandTorque = _paramManage.MotorInfo[axis][0x08A8].Data * readValue;
                    return (_paramManage.MotorInfo[axis][0x08A2].Data >= 0) ? commandTorque : -commandTorque;
                // raw * 360 / (2π * [0x08A2]). With [0x08A2] at 1, a raw value of π gives 180.
                case 3:     //位置偏差
                    return readValue * 360.0 / (2.0 * Math.PI * _paramManage.MotorInfo[axis][0x08A2].Data);
                // Bit 1 of the status word: raw 6 gives (6 & 2) >> 1 = 1.
                case 4:     //位置決め完了
                    return ((uint)readValue & 0x0002) >> 1;
                // The offset at 0x0C90 is removed before scaling, the same formula ReadLocation
                // applies to addresses 2210 and 3216 (0x08A2 and 0x0C90).
                case 5:     //位置
                    return (readValue - _paramManage.MotorInfo[axis][0x0C90].Data) * 360.0 / (2.0 * Math.PI * _paramManage.MotorInfo[axis][0x08A2].Data);
                case 6:     //母線電圧
                    return readValue;
                // Bit 2 of the same word: raw 6 gives (6 & 4) >> 2 = 1.
                case 7:     //BUSY
                    return ((uint)readValue & 0x0004) >> 2;
                // Bits 4 to 7 as one number, the same mask the BitRo read uses for address 1004:
                // raw 0x35 gives 3.
                case 8:     //エラー
                    return ((uint)readValue & 0x00F0) >> 4;
                // Targets added from a file land here and are returned unscaled.
                default:
                    return readValue;
            }
        }

        public string[] GetWaveFormNames()
        {
            // Position in the returned array is the Target index callers pass back to the capture
            // methods and GetWaveFormUnit.
            string[] names = new string[_waveformConditioners.Count];
            for (int i = 0; i < _waveformConditioners.Count; i++)
            {
                names[i] = _waveformConditioners[i].Name;
            }
            return names;
        }

        public string GetWaveFormUnit(int axis, int target)
        {
            // target must be a valid list index. The distance and speed placeholders are resolved
            // per axis, and literal units such as "[V]" are returned unchanged.
            string unit = _waveformConditioners[target].Unit;
            if (unit == UnitMark_Distance)
            {
                unit = _paramManage.GetMachineryInfo(axis).DistanceUnit;
            }
            else if (unit == UnitMark_Speed)
            {
                unit = _paramManage.GetMachineryInfo(axis).SpeedUnit;
            }
            return unit;
        }

        /// <summary>
        /// Slot i's selector goes to 2060 + i on that slot's own axis, so slots on axis 0 and axis
        /// 1 use 2060 and 2061 on their respective axes. The input is sorted by axis, so the write
        /// chunking sends each axis's run as its own request.
        /// </summary>
        private CommManage_RwParameter[] MakeWaveformParam_PreWrite(CommManage_WaveformParameter[] traceParam)
        {
            List<CommManage_RwParameter> list = new List<CommManage_RwParameter>();

            int address = TraceAddress_SetStart;
            foreach (var loopTrace in traceParam)
            {
                list.Add(new CommManage_RwParameter { Axis = loopTrace.Axis, Address = address, Data = _waveformConditioners[loopTrace.Target].MotorWriteValue });
                address += TraceAddress_SetStartInterval;
            }

            return list.ToArray();
        }
        /// <summary>
        /// Collects every scale address the chosen traces need, once per axis and address. The list
        /// is sorted by axis and then address, so the read chunking can merge neighbours. Targets 0
        /// and 2 on axis 0, for example, give 0x07DF, 0x08A2 and 0x08A8. An empty result becomes
        /// null, so the caller skips the read.
        /// </summary>
        private CommManage_RwParameter[] MakeWaveformParam_PreRead(CommManage_WaveformParameter[] traceParam)
        {
            List<CommManage_RwParameter> list = new List<CommManage_RwParameter>();

            bool isExist;
            foreach (var loopTrace in traceParam)
            {
                //処理なしのものが混じっていたら無視
                if (_waveformConditioners[loopTrace.Target].MotorReadAddresses == null)
                {
                    continue;
                }
                foreach (var readAddress in _waveformConditioners[loopTrace.Target].MotorReadAddresses)
                {
                    //重複を省く
                    isExist = false;
                    foreach (var loopList in list)
                    {
                        if (loopList.Axis == loopTrace.Axis && loopList.Address == readAddress)
                        {
                            isExist = true;
                        }
                    }

                    if (!isExist)
                    {
                        list.Add(new CommManage_RwParameter { Axis = loopTrace.Axis, Address = readAddress });
                    }
                }
            }

            CommManage_RwParameter[] param;
            //処理するパラメータがない場合
            if (list.Count == 0)
            {
                param = null;
            }
            else
            {
                //リストを並び変えて配列にして返却
                list.Sort((a, b) =>
                {
                    if (a.Axis < b.Axis) return -1;
                    if (a.Axis > b.Axis) return 1;
                    if (a.Address < b.Address) return -1;
                    if (a.Address > b.Address) return 1;
                    return 0;
                });
                param = list.ToArray();
            }

            return param;
        }

        /// <summary>
        /// DefaultNum remembers the caller's original position of each slot across the sort.
        /// </summary>
        private class Waveform_SortParam_Helper
        {
            public int Axis { get; set; }
            public int Target { get; set; }
            public int DefaultNum { get; set; }
        }

        /// <summary>
        /// Entries with the same axis and target compare equal, and List.Sort does not keep their
        /// input order, so such duplicates may swap their DefaultNum values.
        /// </summary>
        private void Waveform_SortParam(CommManage_WaveformParameter[] inParam, out CommManage_WaveformParameter[] outParam, out int[] sortInfo)
        {
            //ソート用に変換
            List<Waveform_SortParam_Helper> list = new List<Waveform_SortParam_Helper>();
            for (int i = 0; i < inParam.Length; i++)
            {
                list.Add(new Waveform_SortParam_Helper { Axis = inParam[i].Axis, Target = inParam[i].Target, DefaultNum = i });
            }

            list.Sort((a, b) =>
            {
                if (a.Axis < b.Axis) return -1;
                if (a.Axis > b.Axis) return 1;
                if (a.Target < b.Target) return -1;
                if (a.Target > b.Target) return 1;
                return 0;
            });

            outParam = new CommManage_WaveformParameter[inParam.Length];
            sortInfo = new int[inParam.Length];
            for (int i = 0; i < inParam.Length; i++)
            {
                outParam[i] = new CommManage_WaveformParameter { Axis = list[i].Axis, Target = list[i].Target };
                sortInfo[i] = list[i].DefaultNum;
            }
        }

        //渡したパラメータに含まれる軸数を返す
        public int Waveform_GetAxisNum(CommManage_WaveformParameter[] param)
        {
            // Counts distinct axes by linear search: axes [0, 1, 0] give 2, and an empty array
            // gives 0.
            List<int> axisNumList = new List<int>();
            int axisNum = 0;

            bool isExist;
            foreach (var loopParam in param)
            {
                isExist = false;
                foreach (var loopCheck in axisNumList)
                {
                    if (loopParam.Axis == loopCheck)
                    {
                        isExist = true;
                        break;
                    }
                }
                if (!isExist)
                {
                    axisNum++;
                    axisNumList.Add(loopParam.Axis);
                }
            }
            return axisNum;
        }

        //周波数特性のサンプルを取得する
        public CommManage_Result CommandAction_GetFreqSamples(int axis, Action<CommManage_Result> callback)
        {
            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            //キャンセルトークンを作りなおす
            if (StateManage_Ready(CommType.Action))
                _actionCancelTokenSource = new CancellationTokenSource();

            //別スレッド実行
            var task = Task.Run(() => CommandActionType1_Task(axis, 13, 1, callback, _actionCancelTokenSource.Token));
            // Reuses the single-write task: writes 1 to address 13 and then polls until busy ends,
            // stopping on cancel.
            return CommManage_Result.Success;
        }

        public CommManage_Result WriteServo(int axis, bool servoOn)
        {
            // Blocking write of 1 or 0 to address 2, cached on success.
            CommManage_RwParameter[] writeParam = new CommManage_RwParameter[]
            {
            new CommManage_RwParameter(){ Axis = axis, Address = 2, Data = servoOn?1:0 }
            };
            return CommandWrite(writeParam, null, true);
        }

        public CommManage_Result ToggleServo(int axis)
        {
            // Decides from the cached value of address 2 without reading it first. The cache
            // changes only when a write or read of that address succeeds.
            if (_paramManage.GetMotorData(axis, 2) == 0)
            {
                //OFFだったらONへ
                return WriteServo(axis, true);
            }

            //ONだったらOFFへ
            return WriteServo(axis, false);
        }

        public bool GetServoStatus(int axis)
        {
            // Any non-zero cached value counts as on.
            if (_paramManage.GetMotorData(axis, 2) == 0)
            {
                //OFFだったらOFF
                return false;
            }

            //ONだったらON
            return true;
        }
        public string GetServoMsg(int axis)
        {
            if (_paramManage.MotorInfo[axis][2].Data == 0)
            {
                //OFFだったら
                return "ステータス :  サーボOFF";
            }

            //ONだったら
            return "ステータス :  サーボON";
        }

        /// <summary>
        /// Returns true either when the blocking read of 1004 fails, with err 102 and the result in
        /// the message (a closed port included), or when 1004 is non-zero, with err set to that
        /// value (3 gives err 3). It returns false with a null message when the axis reports 0.
        /// </summary>
        public bool CheckErrorInfo(int axis, out int err, out string errorMsg)
        {
            err = 0;

            CommManage_RwParameter[] readParam = new CommManage_RwParameter[]
            {
                new CommManage_RwParameter(){ Axis = axis, Address = 1004}
            };

            CommManage_Result result = CommandRead(readParam, null, true);
            if (result != CommManage_Result.Success)
            {
                //読み出しエラー
                errorMsg = "ステータス :  " + result;
                err = 102;
                return true;
            }

            err = (int)readParam[0].Data;
            if (readParam[0].Data != 0)
            {
                //モーターエラー有り
                errorMsg = "ステータス :  ERR0-3 = " + readParam[0].Data;
                return true;
            }

            errorMsg = null;
            return false;
        }

        /// <summary>
        /// Writes selector 1 to 2067, then reads 2210 (0x08A2), 3214 and 3216 (0x0C90). The
        /// location is (utility - offset) * 360 / (2π * [2210]), the same formula as trace Target
        /// 5. If 2210 reads 0, double division gives infinity or NaN rather than an exception.
        /// </summary>
        public CommManage_Result ReadLocation(int axis, out double location)
        {
            CommManage_Result result;
            CommManage_RwParameter[] writeParam = new CommManage_RwParameter[]
            {
                new CommManage_RwParameter(){ Axis = axis, Address = TraceAddress_SetUtility, Data = 1 }
            };
            result = CommandWrite(writeParam, null, true);
            if (result != CommManage_Result.Success)
            {
                location = 0;
                return result;
            }

            CommManage_RwParameter[] readParam = new CommManage_RwParameter[]
            {
                new CommManage_RwParameter(){ Axis = axis, Address = 0x08A2},
                new CommManage_RwParameter(){ Axis = axis, Address = TraceAddress_GetUtility},
                new CommManage_RwParameter(){ Axis = axis, Address = 0x0C90},
            };
            result = CommandRead(readParam, null, true);
            if (result != CommManage_Result.Success)
            {
                location = 0;
                return result;
            }

            location = (readParam[1].Data - readParam[2].Data) * 360.0 / (2.0 * Math.PI * readParam[0].Data);
            return CommManage_Result.Success;
        }

        public CommManage_Result WritePtpConfig(int axis, double maxSpeed, double accelerationTime)
        {
            // 0x08B0 and 0x07D2 are 2224 and 2002, the same speed and acceleration addresses
            // PtpBlockSetSequence writes. They are not consecutive, so they go out as two
            // requests.
            CommManage_RwParameter[] writeParam = new CommManage_RwParameter[]
            {
                new CommManage_RwParameter(){ Axis = axis, Address = 0x08B0, Data = maxSpeed },
                new CommManage_RwParameter(){ Axis = axis, Address = 0x07D2, Data = accelerationTime }
            };
            return CommandWrite(writeParam, null, true);
        }

        public CommManage_Result CheckBusy(int axis, out bool busy)
        {
            busy = false;

            CommManage_RwParameter[] readParam = new CommManage_RwParameter[]
            {
                    new CommManage_RwParameter(){ Axis = axis, Address = 1002}
            };
            CommManage_Result result = CommandRead(readParam, null, true);
            if (result != CommManage_Result.Success)
            {
                ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error("Busy Read Error");
                return result;
            }

            // Only exactly 1 counts as busy here, while the sequence helpers treat any non-zero
            // value at 1002 as busy.
            if (readParam[0].Data == 1)
            {
                busy = true;
            }
            else
            {
                busy = false;
            }
            return CommManage_Result.Success;
        }

        public CommManage_Result EmergencyStopMotor(int axis)
        {
            // Blocking write of 1 to address 10. The action waits write 0 to the same address when
            // cancelled with cancelStop.
            CommManage_RwParameter[] writeParam = new CommManage_RwParameter[]
            {
                    new CommManage_RwParameter(){ Axis = axis, Address = 10, Data = 1}
            };

            return CommandWrite(writeParam, null, true);
        }

        public void EmergencyStopAllMotor()
        {
            // Stops axes 0 to AxisInfo.Count - 1 one after another with blocking writes. A failure
            // on one axis does not skip the others, and no result is returned.
            for (int i = 0; i < _paramManage.AxisInfo.Count; i++)
            {
                EmergencyStopMotor(i);
            }
        }

        public CommManage_Result ErrorReset(int axis)
        {
            // Blocking write of 1 to address 14.
            CommManage_RwParameter[] param = new CommManage_RwParameter[]
            {
                new CommManage_RwParameter(){Axis = axis, Address=14, Data = 1}
            };

            return CommandWrite(param, null, true);
        }

        public List<int> GetErrorHistory(int axis)
        {
            // Reads 0x0BC3 to 0x0BC9 inclusive, one request each, so the list always has seven
            // entries. A failed read adds -1 in its place, and the method never returns null.
            List<int> result = new List<int>();

            for (int address = 0x0BC3; address <= 0x0BC9; address++)
            {
                CommManage_RwParameter[] readParam = new CommManage_RwParameter[]
                {
                new CommManage_RwParameter(){ Axis = axis, Address = address}
                };
                CommManage_Result read = CommandRead(readParam, null, true);
                if (read != CommManage_Result.Success)
                {
                    result.Add(-1);
                    continue;
                }
                result.Add((int)readParam[0].Data);
            }
            return result;
        }

        public void DriverReset(int axis)
        {
            // CommModbus logging is turned off for this single write and then set back to true,
            // whatever it was before. The write's result is ignored. A running trace is then
            // cancelled.
            _commModbus.IsLogOutput = false;
            CommManage_RwParameter[] writeParam = new CommManage_RwParameter[]
            {
                    new CommManage_RwParameter(){ Axis = axis, Address = 0x0826, Data = 42241}
            };

            CommandWrite(writeParam, null, true);
            _commModbus.IsLogOutput = true;
            //トレース機能を動かしている場合は停止
            if (!StateManage_Ready(CommType.Waveform))
            {
                _waveformCancelTokenSource.Cancel();
            }
        }

        public CommManage_Result DriverReset_AfterRead(int axis)
        {
            CommAreaRw commAreaRw = new CommAreaRw(axis);
            // Refreshes the axis through CommAreaRw's normal read, blocking until it finishes.
            return commAreaRw.ReadNormal(null, true);
        }

        public string ActionSave(int axis)
        {
            // アラームチェック
            bool isOk = AlarmManage.GetInstance().Check_ActionBefore(axis, AlarmManage_CheckBasic.Non, AlarmManage_CheckMode.Non, AlarmManage_CheckServo.ServoOff);
            if (!isOk)
            {
                return ActionSave_MsgInit();
            }
            // モータ通信処理
            CommAreaRw commAreaRw = new CommAreaRw(axis);
            CommManage_Result result = commAreaRw.WriteFlash(null, true);
            if (result != CommManage_Result.Success)
            {
                AlarmManage.GetInstance().CommErrorSequence(axis);
                return ActionSave_MsgInit();
            }

            // ユーザプログラムの情報をプロジェクトに反映させる
            if (!_paramManage.SaveProject(_paramManage.ProjectFilePath))
            {
                AlarmManage.GetInstance().CustomErrorSequence(0, 210);
                return ActionSave_MsgInit();
            }

            return "ステータス :  Flash保存/プロジェクト保存 成功";
        }

        public string ActionSave_MsgInit()
        {
            return ("ステータス :  -");
        }

        //Comm->アプリケーション　シーケンス管理
        public IoTableFile ToIoTable_FromCommData(CommManage_RwParameter[] data, int size)
        {
            // Expects data sorted by ascending address with every address present. Each lookup
            // starts at the previous hit, and an absent address leaves -1, which fails the next
            // index. Record i sits at base 10 + 10*i: position at +0, speed at +2 (converted to
            // machinery units with that entry's axis), acceleration at +4, wait at +5, next at +6,
            // method at +9. Record 2 thus uses 30, 32, 34, 35, 36 and 39. size sets the record
            // count, not the value read at address 0.
            IoTableFile result = new IoTableFile();
            int address = 0;
            int findIndex = Array.FindIndex(data, (x) => x.Address == address);
            result.RecordNum = (int)data[findIndex].Data;

            result.Data = new List<IoTableFileUnit>();
            for (int i = 0; i < size; i++)
            {
                IoTableFileUnit ioUnit = new IoTableFileUnit();
                int writeAddressBase = 10 + 10 * i;

                address = writeAddressBase;
                findIndex = Array.FindIndex(data, findIndex, (x) => x.Address == address);
                ioUnit.Position = data[findIndex].Data;

                address = writeAddressBase + 2;
                findIndex = Array.FindIndex(data, findIndex, (x) => x.Address == address);
                ioUnit.Speed = _paramManage.ChangeMachinerySpeed_ToOutside(data[findIndex].Data, data[findIndex].Axis);

                address = writeAddressBase + 4;
                findIndex = Array.FindIndex(data, findIndex, (x) => x.Address == address);
                ioUnit.AccelerationTime = (int)data[findIndex].Data;

                address = writeAddressBase + 5;
                findIndex = Array.FindIndex(data, findIndex, (x) => x.Address == address);
                ioUnit.WaitTime = (int)data[findIndex].Data;

                address = writeAddressBase + 6;
                findIndex = Array.FindIndex(data, findIndex, (x) => x.Address == address);
                ioUnit.NumNext = (int)data[findIndex].Data;

                address = writeAddressBase + 9;
                findIndex = Array.FindIndex(data, findIndex, (x) => x.Address == address);
                ioUnit.PositionMethod = (int)data[findIndex].Data;

                result.Data.Add(ioUnit);
            }
            return result;
        }

        public CommManage_RwParameter[] FromIoTable_ToCommData(int axis, IoTableFile ioTable)
        {
            // The inverse layout, all on one axis and in ascending address order, so
            // ToIoTable_FromCommData can parse it back. Address 1 and offsets +7 and +8 are always
            // written as 0. One record produces addresses 0, 1, 10, 12, 14, 15, 16, 17, 18 and 19.
            List<CommManage_RwParameter> list = new List<CommManage_RwParameter>();
            int address = 0;

            double tmpData = ioTable.RecordNum;
            list.Add(new CommManage_RwParameter { Axis = axis, Address = address, Data = tmpData });

            address = 1;
            tmpData = 0;
            list.Add(new CommManage_RwParameter { Axis = axis, Address = address, Data = tmpData });

            for (int i = 0; i < ioTable.Data.Count; i++)
            {
                int writeAddressBase = 10 + 10 * i;

                address = writeAddressBase;
                tmpData = ioTable.Data[i].Position;
                list.Add(new CommManage_RwParameter { Axis = axis, Address = address, Data = tmpData });

                address = writeAddressBase + 2;
                tmpData = _paramManage.ChangeMachinerySpeed_ToInside(ioTable.Data[i].Speed, axis);
                list.Add(new CommManage_RwParameter { Axis = axis, Address = address, Data = tmpData });

                address = writeAddressBase + 4;
                tmpData = ioTable.Data[i].AccelerationTime;
                list.Add(new CommManage_RwParameter { Axis = axis, Address = address, Data = tmpData });

                address = writeAddressBase + 5;
                tmpData = ioTable.Data[i].WaitTime;
                list.Add(new CommManage_RwParameter { Axis = axis, Address = address, Data = tmpData });

                address = writeAddressBase + 6;
                tmpData = ioTable.Data[i].NumNext;
                list.Add(new CommManage_RwParameter { Axis = axis, Address = address, Data = tmpData });

                address = writeAddressBase + 7;
                tmpData = 0;
                list.Add(new CommManage_RwParameter { Axis = axis, Address = address, Data = tmpData });

                address = writeAddressBase + 8;
                tmpData = 0;
                list.Add(new CommManage_RwParameter { Axis = axis, Address = address, Data = tmpData });

                address = writeAddressBase + 9;
                tmpData = ioTable.Data[i].PositionMethod;
                list.Add(new CommManage_RwParameter { Axis = axis, Address = address, Data = tmpData });
            }

            return list.ToArray();
        }

        // c.p.値計測
        public CommManage_Result CommandActionCp(int axis, CommManage_RwParameter[] command, Action<CommManage_Result, int> callback)
        {
            //ポートが開いてなければ、ここで終了
            if (!_commModbus.IsOpen())
                return CommManage_Result.ErrorClosed;

            //読んで処理を行う
            Task.Run(() => CommandActionCp_Task(axis, command, callback));

            // No cancellation source is passed, so the measurement runs to completion once
            // started.
            return CommManage_Result.Success;
        }

        /// <summary>
        /// Claims the action slot and writes 1 to address 0x0001 on the axis. For each command it
        /// sends Func78 with that command's Data to the slave of the command's own axis, waits 1
        /// ms, sends Func79 and waits 1 ms again. Whether or not that succeeds, it writes 0x0001 =
        /// 0 and ignores the result. The callback receives the elapsed milliseconds between the
        /// first and last timed points, which is 0 if the first write failed.
        /// </summary>
        private async Task<CommManage_Result> CommandActionCp_Task(int axis, CommManage_RwParameter[] command, Action<CommManage_Result, int> callback)
        {
            if (!StateManage_Start(CommType.Action))
            {
                callback?.Invoke(CommManage_Result.ErrorAlreadyRunning, 0);
                return CommManage_Result.ErrorAlreadyRunning;
            }

            //各種時間
            long currentTime = 0;   //全体時間
            long cpTimeStart = 0;   //c.p.開始時間
            long cpTimeEnd = 0;     //c.p.終了時間

            _actionTimer.Restart();

            //まずはデータ通信を停止する
            CommManage_RwParameter[] commWrite = new CommManage_RwParameter[]
            {
                 new CommManage_RwParameter(){ Axis = axis, Address = 0x0001, Data = 1},
            };
            CommManage_Result result = await CommandWrite_Task(commWrite, null);

            if (result == CommManage_Result.Success)
            {
                //最初の１ループを待つ
                currentTime = CommandAction_TaskWait(currentTime, 1);
                cpTimeStart = currentTime;

                //書く
                foreach (CommManage_RwParameter loopCommand in command)
                {
                    CommModbus_Result commResult = await _commModbus.CommFunc78_Async(_paramManage.AxisInfo[loopCommand.Axis].SlaveAddress, loopCommand.Data);
                    if (commResult != CommModbus_Result.Success)
                    {
                        result = CommManage_Result.ErrorCommunication;
                        break;
                    }

                    //1ループ経過を待つ
                    currentTime = CommandAction_TaskWait(currentTime, 1);

                    //ループ
                    commResult = _commModbus.CommFunc79_Async();
                    if (commResult != CommModbus_Result.Success)
                    {
                        result = CommManage_Result.ErrorCommunication;
                        break;
                    }

                    //1ループ経過を待つ
                    currentTime = CommandAction_TaskWait(currentTime, 1);
                }

                cpTimeEnd = currentTime;
            }


            commWrite = new CommManage_RwParameter[]
            {
                 new CommManage_RwParameter(){ Axis = axis, Address = 0x0001, Data = 0},
            };
            await CommandWrite_Task(commWrite, null);

            //最後の１ループを待つ
            currentTime = CommandAction_TaskWait(currentTime, 1);

            _actionTimer.Stop();
            StateManage_Stop(CommType.Action);
            // The difference is cast to int, so any fraction of a millisecond is already gone from
            // the stopwatch readings.
            callback?.Invoke(result, (int)(cpTimeEnd - cpTimeStart));

            return result;
        }
    }
}
