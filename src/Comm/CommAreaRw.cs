/*
 * Builds parameter read and write requests for one axis and hands them to the shared CommManage
 * instance. Normal parameters come from the axis's SortedList in ParamManage. The extra methods
 * load a SpecialDataFormat for a transfer ID and choose a pattern (normal, table data or frequency
 * analysis) from the ID. For the table and frequency patterns they first read sizing values from
 * the device and extend the address list. ReadExtraWithFile and its callback share three fields,
 * so values stored when a read starts are used when it completes. CSV files are read and written
 * as CommAreaRw_CsvElement rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using log4net;
using MotorSupport.Param;

namespace MotorSupport.Comm
{
    public class CommAreaRw
    {
        /// <summary>
        /// Axis number put on every request and used to pick this axis's parameter list and
        /// transfer formats; it is fixed for the object's life.
        /// </summary>
        private readonly int _axisTarget;
        private readonly CommManage _commManage = CommManage.GetInstance();

        /// <summary>
        /// How a transfer ID is handled, chosen by GetActionPattern: Normal uses only the format's
        /// addresses, TableData and FrequencyAnalysis add addresses whose count is read from the
        /// device first.
        /// </summary>
        private enum ActionPattern
        {
            Normal,
            TableData,
            FrequencyAnalysis
        }


        public CommAreaRw(int axis)
        {
            _axisTarget = axis;
        }

        /// <summary>
        /// 通常パラメータ読込み
        /// </summary>
        public CommManage_Result ReadNormal(Action<CommManage_Result, CommManage_RwParameter[]> callback = null, bool isWait = true)
        {
            // Reads every entry of the axis, with no type filter (unlike WriteNormal), in the
            // SortedList's ascending key order; each request carries only axis and address.
            SortedList<int, MotorParam> motorInfoList = ParamManage.GetInstance().MotorInfo[_axisTarget];
            CommManage_RwParameter[] param = new CommManage_RwParameter[motorInfoList.Count];

            int index = 0;
            foreach (KeyValuePair<int, MotorParam> item in motorInfoList)
            {
                param[index] = new CommManage_RwParameter(){ Axis = _axisTarget, Address = item.Value.Address };
                index++;
            }

            // With isWait false the returned value is whatever CommandRead reports for an
            // asynchronous start, and the read values arrive through callback.
            CommManage_Result retVal = _commManage.CommandRead(param, callback, isWait);
            return retVal;
        }

        /// <summary>
        /// 通常パラメータ書込み (FLASH保存無し)
        /// </summary>
        public CommManage_Result WriteNormal(Action<CommManage_Result> callback = null, bool isWait = true)
        {
            SortedList<int, MotorParam> motorInfoList = ParamManage.GetInstance().MotorInfo[_axisTarget];
            List<CommManage_RwParameter> param = new List<CommManage_RwParameter>();

            foreach (KeyValuePair<int, MotorParam> item in motorInfoList)
            {
                // Type is a flag set, so an entry passes if it has any one of the three read/write
                // flags; read-only entries and command IDs are not sent.
                if ((item.Value.Type & (PType.UShortRw | PType.ShortRw | PType.FloatRw)) != 0   // 読み書き可能
                    && item.Value.IsCommand == false)                             // 指令ID(コマンド)でない
                {
                    param.Add(new CommManage_RwParameter(){ Axis = _axisTarget, Address = item.Value.Address, Data = item.Value.Data });
                }
            }

            // No writable entries means no request is issued at all, and Cancel is returned
            // instead of a communication result.
            if (param.Count == 0)
            {
                return CommManage_Result.Cancel;
            }

            CommManage_Result retVal = _commManage.CommandWrite(param.ToArray(), callback, isWait);
            return retVal;
        }

        /// <summary>
        /// 通常パラメータ書込み (FLASHへの保存)
        /// </summary>
        public CommManage_Result WriteFlash(Action<CommManage_Result> callback = null, bool isWait = true)
        {
            // A single write of value 0 to address 15 on this axis; no parameter values are sent
            // with it.
            CommManage_RwParameter[] param = new CommManage_RwParameter[] { new CommManage_RwParameter(){ Axis = _axisTarget, Address = 15, Data = 0 } };  // burmwa

            CommManage_Result retVal = _commManage.CommandWrite(param, callback, isWait);
            return retVal;
        }

        /// <summary>
        /// セーブ指定無しのパラメータ書込み
        /// </summary>
        /// <param name="id">データ転送指令のID(1:テーブルデータ転送、2:オートゲイン　など)</param>
        /// <param name="param">アドレスリスト(変数、s56、s57、s58は含まない)</param>
        /// <param name="callback">非同期で実行する場合のコールバック関数</param>
        /// <param name="isWait">trueで同期 / falseで非同期</param>
        public CommManage_Result WriteExtra(int id, CommManage_RwParameter[] param, Action<CommManage_Result> callback = null, bool isWait = true)
        {
            // The format is loaded only for its address-to-type map, which CommandWriteEx
            // receives; the caller's param array is sent as given, with no filtering or sorting.
            SpecialDataFormat format = ParamManage.GetInstance().SpecialData_LoadFormat(_axisTarget, id);
            Dictionary<int, PType> locationType = format.GetLocationType();

            CommManage_Result retVal = _commManage.CommandWriteEx(param, id, locationType, callback, isWait);
            return retVal;
        }

        /// <summary>
        /// ファイルからi、s56、s57、s58のパラメータ書込み
        /// </summary>
        /// <param name="id">データ転送指令のID(1:テーブルデータ転送、2:オートゲイン　など)</param>
        /// <param name="fileName">完全ファイルパス</param>
        /// <param name="callback">非同期で実行する場合のコールバック関数</param>
        /// <param name="isWait">trueで同期 / falseで非同期</param>
        /// <param name="fileErrorMsg">エラーの場合はエラーメッセージ</param>
        public CommManage_Result WriteExtraWithFile(int id, string fileName, Action<CommManage_Result> callback, bool isWait, out string fileErrorMsg)
        {
            fileErrorMsg = null;

            SpecialDataFormat format = ParamManage.GetInstance().SpecialData_LoadFormat(_axisTarget, id);
            Dictionary<int, PType> locationType = format.GetLocationType();
            // format.NormalPattern true forces the Normal pattern whatever the ID, so a file for
            // ID 1 can still be rejected for unknown addresses.
            ActionPattern pattern = GetActionPattern(id, format.NormalPattern);
            List<MotorParam> locationList = format.Location;    // 注) formatのlocationを操作

            // CSVファイル読込み
            try
            {
                // Any exception inside this block, including a missing file or a row CsvHelper
                // cannot convert, ends in the catch below with Cancel and a generic message; the
                // return inside the loop also disposes both readers.
                using (StreamReader streamReader = new StreamReader(fileName, Encoding.UTF8))
                using (CsvReader csvReader = new CsvReader(streamReader, System.Globalization.CultureInfo.InvariantCulture))
                {
                    IEnumerable<CommAreaRw_CsvElement> records = csvReader.GetRecords<CommAreaRw_CsvElement>();
                    foreach (CommAreaRw_CsvElement element in records)
                    {
                        // 通常データがフォーマットにある場合は、上書き
                        MotorParam matchParam = locationList.Find(x => x.Address == element.Address);
                        // A row whose address is in the format only overwrites that entry's data;
                        // if several rows share an address, the last one wins.
                        if (matchParam != null)
                        {
                            // Normal / Unfixedは、固定値にしない
                            matchParam.SetDataUnfixed(element.Data);
                        }
                        else
                        {
                            // Normal accepts only addresses the format defines, and the first
                            // unknown address stops the whole load before anything is written.
                            if (pattern == ActionPattern.Normal)
                            {
                                fileErrorMsg = string.Format("Error - アドレスが範囲外 (address : {0})", element.Address);
                                return CommManage_Result.Cancel;
                            }
                            else
                            {
                                if (pattern == ActionPattern.TableData)
                                {
                                    // Unknown addresses become new FloatRw table entries carrying
                                    // the file's value, so they pass the read/write filter below.
                                    locationList.Add(new MotorParam(element.Address, "テーブルデータ", "-", PType.FloatRw, "", false, false, element.Data, 0, 0));
                                }
                                else if (pattern == ActionPattern.FrequencyAnalysis)
                                {
                                    // nop
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The file error text is only "Error"; the message and stack trace go to the log.
                ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(ex.Message);
                log.Error(ex.StackTrace);

                fileErrorMsg = "Error";
                return CommManage_Result.Cancel;
            }

            // 終端データを追加
            if (pattern == ActionPattern.TableData)
            {
                // Addresses 0 and 1 of this transfer are read synchronously before the write, so
                // the last table entry can be placed from the device's current value.
                CommManage_RwParameter[] terminalParam =　new CommManage_RwParameter[]{
                    new CommManage_RwParameter(){ Axis = _axisTarget, Address = 0 },
                    new CommManage_RwParameter(){ Axis = _axisTarget, Address = 1 }
                };
                CommManage_Result rResult = _commManage.CommandReadEx(terminalParam, id, locationType, null, true);
                if (rResult != CommManage_Result.Success)
                {
                    return rResult;
                }

                // The terminal entry sits one below the value read from address 0, truncated to
                // int, with data 0; for example a read value of 100.0 gives address 99.
                locationList.Add(new MotorParam((int)terminalParam[0].Data - 1, "終端", "-", PType.FloatRw, "", false, false, 0, 0, 0));
            }

            // 通信データ作成
            locationList.Sort((a, b) => a.Address - b.Address);
            // The list was just sorted ascending by address (a.Address - b.Address), so requests
            // go out in address order with the terminal entry in its place.
            List<CommManage_RwParameter> param = new();
            foreach (var item in locationList)
            {
                // Unlike WriteNormal, there is no command-ID filter.
                if ((item.Type & (PType.UShortRw | PType.ShortRw | PType.FloatRw)) != 0   // 通過÷or読み書き可能
                    )
                {
                    param.Add(new CommManage_RwParameter(){ Axis = _axisTarget, Address = item.Address, Data = item.Data });
                }
            }
            // Reached when no entry, whether from the format or the file, carries a read/write
            // flag.
            if (param.Count == 0)
            {
                // This message is set before returning Cancel, so WriteExtraToInit sees it and
                // also returns Cancel.
                fileErrorMsg = "Error - 書き込みデータがない";
                return CommManage_Result.Cancel;
            }

            // 書き込み
            CommManage_Result wResult = _commManage.CommandWriteEx(param.ToArray(), id, locationType, callback, isWait);
            // Asynchronous writes report through callback; every earlier return in this method
            // happens synchronously, without invoking callback.
            return wResult;
        }

        /// <summary>
        /// フォーマットからi、s56、s57、s58のパラメータ書込み（WriteExtraWithFormat : Normal専用）
        /// </summary>
        /// <param name="id">データ転送指令のID(1:テーブルデータ転送、2:オートゲイン　など)</param>
        /// <param name="callback">非同期で実行する場合のコールバック関数</param>
        /// <param name="isWait">trueで同期 / falseで非同期</param>
        /// <param name="fileErrorMsg">エラーの場合はエラーメッセージ</param>
        private CommManage_Result WriteExtraWithFormat(int id, Action<CommManage_Result> callback, bool isWait, out string fileErrorMsg)
        {
            // Same filter and write as WriteExtraWithFile, but the values come only from the
            // format, with no file and no extra table entries.
            fileErrorMsg = null;

            SpecialDataFormat format = ParamManage.GetInstance().SpecialData_LoadFormat(_axisTarget, id);
            Dictionary<int, PType> locationType = format.GetLocationType();
            ActionPattern pattern = GetActionPattern(id, format.NormalPattern);
            List<MotorParam> locationList = format.Location;
            // Sorting keeps requests in ascending address order, matching the file-based path.
            locationList.Sort((a, b) => a.Address - b.Address);

            List<CommManage_RwParameter> param = new();
            foreach (var item in locationList)
            {
                if ((item.Type & (PType.UShortRw | PType.ShortRw | PType.FloatRw)) != 0   // 通過÷or読み書き可能
                    )
                {
                    param.Add(new CommManage_RwParameter(){ Axis = _axisTarget, Address = item.Address, Data = item.Data });
                }
            }
            if (param.Count == 0)
            {
                fileErrorMsg = "Error - 書き込みデータがない";
                return CommManage_Result.Cancel;
            }

            // 書き込み
            CommManage_Result wResult = _commManage.CommandWriteEx(param.ToArray(), id, locationType, callback, isWait);
            return wResult;
        }

        /// <summary>
        /// s58パラメータのフォーマットファイルから書込み
        /// </summary>
        public CommManage_Result WriteExtraToInit(int id)
        {
            // Loads the format once to pick the pattern, and the chosen method then loads it again
            // for the write itself.
            SpecialDataFormat format = ParamManage.GetInstance().SpecialData_LoadFormat(_axisTarget, id);
            ActionPattern pattern = GetActionPattern(id, format.NormalPattern);

            // Frequency analysis has no initial-data write, so ID 10 without NormalPattern reaches
            // the default case and returns Cancel.
            switch (pattern)
            {
                case ActionPattern.Normal:
                {
                    // Runs synchronously with no callback, so retVal is already the final write
                    // result when it is returned.
                    CommManage_Result retVal = WriteExtraWithFormat(id, null, true, out string fileErrorMsg);
                    if (fileErrorMsg != null)
                    {
                        return CommManage_Result.Cancel;
                    }

                    return retVal;
                }
                case ActionPattern.TableData:
                {
                    // Table data takes its initial values from the file ParamManage names for this
                    // axis and ID, sent through the same CSV path as a user file.
                    string file = ParamManage.GetInstance().SpecialData_GetInitFile(_axisTarget, id);
                    CommManage_Result retVal = WriteExtraWithFile(id, file, null, true, out string fileErrorMsg);
                    if (fileErrorMsg != null)
                    {
                        return CommManage_Result.Cancel;
                    }

                    return retVal;
                }
                default:
                {
                    // Logged because the switch reached a pattern it has no branch for.
                    ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    log.Error("case文の異常");
                    return CommManage_Result.Cancel;
                }
            }
        }

        /// <summary>
        /// データ転送指令のIDから動作パターンを取得
        /// </summary>
        /// <param name="idNum">データ転送指令のID</param>
        /// <param name="normal">trueで通常パターン固定</param>
        private ActionPattern GetActionPattern(int idNum, bool normal)
        {
            // Trace: normal false with ID 1 or 2 gives TableData, with ID 10 gives
            // FrequencyAnalysis, and any other ID gives Normal; normal true always gives Normal.
            if (normal == false)
            {
                if (idNum == 1 || idNum == 2)
                {
                    return ActionPattern.TableData;
                }
                if (idNum == 10)
                {
                    return ActionPattern.FrequencyAnalysis;
                }
            }
            return ActionPattern.Normal;
        }

        /// <summary>
        /// 特殊なデータの読込み (サーボリジット、インデックスなど)
        /// </summary>
        /// <param name="id">データ転送指令のID(1:テーブルデータ転送、2:オートゲイン　など)</param>
        /// <param name="callback">非同期で実行する場合のコールバック関数</param>
        /// <param name="isWait">trueで同期 / falseで非同期</param>
        public CommManage_Result ReadExtra(int id, Action<CommManage_Result, CommManage_RwParameter[]> callback = null, bool isWait = true)
        {
            SpecialDataFormat format = ParamManage.GetInstance().SpecialData_LoadFormat(_axisTarget, id);
            Dictionary<int, PType> locationType = format.GetLocationType();
            ActionPattern pattern = GetActionPattern(id, format.NormalPattern);
            List<MotorParam> locationList = format.Location;

            // Every pattern fills param from locationList in the same order, which
            // ReadExtraWithFile_Callback relies on to pair read values with item names.
            CommManage_RwParameter[] param = null;
            if (pattern == ActionPattern.Normal)
            {
                param = new CommManage_RwParameter[locationList.Count];
                for (int i = 0; i < locationList.Count; i++)
                {
                    param[i] = new CommManage_RwParameter(){ Axis = _axisTarget, Address = locationList[i].Address };
                }
            }
            else if (pattern == ActionPattern.TableData)
            {
                // テーブルデータ定義アドレス取得
                CommManage_RwParameter[] tableParam =　new CommManage_RwParameter[]{
                    new CommManage_RwParameter(){ Axis = _axisTarget, Address = 2 },  // tabform
                    new CommManage_RwParameter(){ Axis = _axisTarget, Address = 3 }   // tabsize
                };
                // The two sizing values are read synchronously first; if that read fails, its
                // result is returned and the main read is never started.
                CommManage_Result retResult = _commManage.CommandReadEx(tableParam, id, locationType, null, true);
                if (retResult != CommManage_Result.Success)
                {
                    return retResult;
                }

                // テーブルデータ定義アドレス追加
                int tableSize = (int)(tableParam[0].Data * tableParam[1].Data);
                // The entry count is the product of the two values, truncated to int; for example
                // 2 and 3 give 6 entries at addresses 16, 18, 20, 22, 24, 26, each two addresses
                // apart. A product of zero or less adds none.
                int tableAddress = 16;
                for (int i = 0; i < tableSize; i++)
                {
                    locationList.Add(new MotorParam(tableAddress, "テーブルデータ", "-", PType.FloatRw, "", false, false, 0, 0, 0));
                    tableAddress += 2;
                }
                locationList.Sort((a, b) => a.Address - b.Address);
                param = new CommManage_RwParameter[locationList.Count];
                for (int i = 0; i < locationList.Count; i++)
                {
                    param[i] = new CommManage_RwParameter(){ Axis = _axisTarget, Address = locationList[i].Address };
                }
            }
            else if (pattern == ActionPattern.FrequencyAnalysis)
            {
                // 周波数分析データ定義アドレス取得
                CommManage_RwParameter[] tableParam =　new CommManage_RwParameter[]{
                    new CommManage_RwParameter(){ Axis = _axisTarget, Address = 0 },  // tmpAnsTimes
                    new CommManage_RwParameter(){ Axis = _axisTarget, Address = 1 }   // tmpAnsNum
                };
                CommManage_Result retResult = _commManage.CommandReadEx(tableParam, id, locationType, null, true);
                if (retResult != CommManage_Result.Success)
                {
                    return retResult;
                }

                // 周波数分析データ定義アドレス追加
                int tableSize = (int)tableParam[0].Data;
                // Only the value at address 0 sets the count; for example 3 adds entries at 12, 14
                // and 16, and the value at address 1 is not used.
                int tableAddress = 12;
                for (int i = 0; i < tableSize; i++)
                {
                    locationList.Add(new MotorParam(tableAddress, "測定データ", "-", PType.FloatRw, "", false, false, 0, 0, 0));
                    tableAddress += 2;
                }
                locationList.Sort((a, b) => a.Address - b.Address);
                param = new CommManage_RwParameter[locationList.Count];
                for (int i = 0; i < locationList.Count; i++)
                {
                    param[i] = new CommManage_RwParameter(){ Axis = _axisTarget, Address = locationList[i].Address };
                }
            }

            // Stored before the read starts, so the CSV callback can look up item names and units
            // by index even when the read completes asynchronously.
            _readExtraList = locationList;
            CommManage_Result retVal = _commManage.CommandReadEx(param, id, locationType, callback, isWait);
            return retVal;
        }
        /// <summary>
        /// The address list of the most recent ReadExtra call, read by ReadExtraWithFile_Callback;
        /// a later ReadExtra call replaces it.
        /// </summary>
        private List<MotorParam> _readExtraList = null;



        /// <summary>
        /// The file name and callback for ReadExtraWithFile are kept in fields so the completion
        /// handler can use them.
        /// </summary>
        private string _readExtraFileName = null;
        private Action<CommManage_Result, CommManage_RwParameter[], string> _readExtraCallback = null;
        /// <summary>
        /// 特殊なデータの読込み (サーボリジットなど) + CSV保存
        /// </summary>
        /// <param name="id">データ転送指令のID(1:テーブルデータ転送、2:オートゲイン　など)</param>
        /// <param name="fileName">完全ファイルパス</param>
        /// <param name="callback">非同期で実行する場合のコールバック関数(errorMsgはエラーの場合はあり、正常の場合はnull）</param>
        /// <param name="isWait">trueで同期 / falseで非同期</param>
        public CommManage_Result ReadExtraWithFile(int id, string fileName, Action<CommManage_Result, CommManage_RwParameter[], string> callback, bool isWait)
        {
            // Both fields are set before the read starts, so overlapping calls on one instance
            // would use the file name and callback of the latest call.
            _readExtraFileName = fileName;
            _readExtraCallback = callback;

            CommManage_Result retValue = ReadExtra(id, ReadExtraWithFile_Callback, isWait);
            return retValue;
        }

        /// <summary>
        /// Completion handler for ReadExtraWithFile: saves the read values as CSV, then reports to
        /// the caller's callback with an error text, or with null when the save succeeds.
        /// </summary>
        private void ReadExtraWithFile_Callback(CommManage_Result result, CommManage_RwParameter[] readData)
        {
            string errorMsg = null;

            // A failed read writes no file and passes the result on with a null error text.
            if (result != CommManage_Result.Success)
            {
                _readExtraCallback?.Invoke(result, readData, errorMsg);
                return;
            }

            // CSV保存
            var csvList = new CommAreaRw_CsvElement[readData.Length];
            // Pairs readData[i] with _readExtraList[i], so it assumes readData has the same length
            // and order as the request array ReadExtra built from that list.
            for (int i = 0; i < readData.Length; i++)
            {
                csvList[i] = new CommAreaRw_CsvElement()
                {
                    Address = readData[i].Address,
                    Item = _readExtraList[i].Item,
                    Unit = _readExtraList[i].Unit,
                    Data = readData[i].Data
                };
            }

            // CSVファイル
            try
            {
               using StreamWriter streamWriter = new StreamWriter(_readExtraFileName, false, Encoding.UTF8);
                using CsvWriter csvWriter = new CsvWriter(streamWriter, System.Globalization.CultureInfo.InvariantCulture);
                // The file is overwritten rather than appended to, and the rows are written in the
                // same column order that WriteExtraWithFile reads back.
                csvWriter.WriteRecords(csvList);
            }
            catch (IOException)     // ファイルが開かれているエラー
            {
                // An IOException is reported as a write-protect error, since the file may be open
                // in another program.
                errorMsg = "Error - ファイルが書き込み禁止";
            }
            catch (Exception ex)
            {
                ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(ex.Message);
                log.Error(ex.StackTrace);

                errorMsg = "Error";
            }

            // The callback gets the read result even when the save failed, so callers must check
            // errorMsg as well as result.
            _readExtraCallback?.Invoke(result, readData, errorMsg);
        }




        #region 製品パラメータ

        /// <summary>
        /// パラメータ自動調整前に書込む
        /// </summary>
        public CommManage_Result ProductParam_BeforeWrite()
        {
            // Sends the value stored in ParamManage for address 2218 back to the device
            // synchronously, with no callback.
            double data = ParamManage.GetInstance().GetMotorData(_axisTarget, 2218);
            CommManage_RwParameter[] param = new CommManage_RwParameter[] { new CommManage_RwParameter(){ Axis = _axisTarget, Address = 2218, Data = data } };

            CommManage_Result retVal = _commManage.CommandWrite(param, null, true);
            return retVal;
        }

        /// <summary>
        /// パラメータ自動調整後に書込む
        /// </summary>
        public CommManage_Result ProductParam_AfterWrite()
        {
            // Same as ProductParam_BeforeWrite, but for address 2014.
            double data = ParamManage.GetInstance().GetMotorData(_axisTarget, 2014);
            CommManage_RwParameter[] param = new CommManage_RwParameter[] { new CommManage_RwParameter(){ Axis = _axisTarget, Address = 2014, Data = data } };

            CommManage_Result retVal = _commManage.CommandWrite(param, null, true);
            return retVal;
        }

        /// <summary>
        /// 自動調整前に書込む
        /// </summary>
        public CommManage_Result ProductAutoAdjustment_BeforeWrite()
        {
            // Writes the fixed value 1000 to address 2006 synchronously, without reading any
            // stored value.
            CommManage_RwParameter[] param = new CommManage_RwParameter[] { new CommManage_RwParameter(){ Axis = _axisTarget, Address = 2006, Data = 1000 } };

            CommManage_Result retVal = _commManage.CommandWrite(param, null, true);
            return retVal;
        }

        /// <summary>
        /// Runs auto adjustment in adjustMode synchronously and saves to flash only when it
        /// succeeds.
        /// </summary>
        public CommManage_Result ProductAutoAdjustment(int adjustMode)
        {
            // 自動調整実行
            CommManage_Result retVal = _commManage.CommandActionAutoAdjustment(_axisTarget, adjustMode, null, true);
            // A failed adjustment returns at once, so the flash save is skipped and the failure
            // result reaches the caller.
            if (retVal != CommManage_Result.Success)
            {
                return retVal;
            }

             // 結果をFlashに保存
            retVal = _commManage.CommandActionAutoAdjustment_FlashSave(_axisTarget);
            return retVal;
        }
        #endregion
    }




    /// <summary>
    /// One CSV row for extra-parameter files; the Index attributes fix the columns as address,
    /// item, unit and data, both when reading and when writing.
    /// </summary>
    public class CommAreaRw_CsvElement
    {
        [Index(0)]
        public int Address { get; set; }
        [Index(1)]
        public string Item { get; set; }
        [Index(2)]
        public string Unit { get; set; }
        [Index(3)]
        public double Data { get; set; }
    }
}
