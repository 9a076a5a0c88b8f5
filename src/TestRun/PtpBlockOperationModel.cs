/*
 * Loads a Shift-JIS CSV that describes a point-to-point block test (axes, mechanisms, motion
 * patterns and numbered sequence steps), checks it against the axis and mechanism data held by
 * ParamManage, and keeps the result in one shared PtpBlockCSV object. PtpBlockCSVReadFile walks
 * the rows top to bottom, tracks which section it is in, and hands each data row to a reader
 * method that adds to the shared object; a reported error, or a caught format or I/O exception,
 * sets the object to null. Once a file is loaded, CalcMoveTime works out per-step motion times
 * from CalcMotorProfile, and GetAxisPlotData turns one axis's steps into speed-versus-time points.
 * The servo, location and command methods call CommManage for the axes named in the sequence.
 * CommandActionPtpBlock chains these steps in a fixed order before it issues the command, and
 * every method after the reader expects a file to have been read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Reflection;
using log4net;

using MotorSupport;
using MotorSupport.Comm;
using MotorSupport.Param;
using MotorSupport.CalcMotor;


namespace MotorSupport.TestRun
{
    /// <summary>
    /// A singleton: every caller shares one ptpBlockCSV, so a new read replaces the data that the
    /// timing, plotting and servo methods all see.
    /// </summary>
    internal class PtpBlockOperationModel
    {
        /// <summary>
        /// The section the parser is in. It stays None until the first header row, so data rows
        /// above any "Axis", "Pattern" or "Sequence" header are ignored.
        /// </summary>
        public enum CSVFileHeader
        {
            None = 0,
            Axis,
            Pattern,
            Sequence,
        }

        /// <summary>
        /// Result of the read methods. On Error the out parameter errMsg holds the message for the
        /// user.
        /// </summary>
        public enum PtpBlock_Result
        {
            Success = 0,
            Error
        }

        /// <summary>
        /// PtpBlockOperationModelインスタンス
        /// </summary>
        private static readonly PtpBlockOperationModel _instance = new PtpBlockOperationModel();

        /// <summary>
        /// １つのみのインスタンスを返す
        /// </summary>
        /// <returns></returns>
        public static PtpBlockOperationModel GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// ParamManage管理用
        /// </summary>
        private static readonly ParamManage _paramManage = ParamManage.GetInstance();

        /// <summary>
        /// PtpBlock動作ファイルのデータ
        /// </summary>
        private PtpBlockCSV ptpBlockCSV = null;


        /// <summary>
        /// 読み込んだPtpBlockファイル名
        /// </summary>
        private string ReadFilename = null;


        /// <summary>
        /// The constructor is private so that GetInstance is the only way to reach the model and
        /// its shared state.
        /// </summary>
        private PtpBlockOperationModel()
        {
        }

        /// <summary>
        /// CSVデータが読み込まれているかをチェックする
        /// </summary>
        /// <returns>True  :読み込まれている
        ///          False :読み込まれていない</returns>
        public bool IsCSVRead()
        {
            // Null means either that no file has been read yet or that the last read failed,
            // because every failure path sets the field back to null.
            if (ptpBlockCSV == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the name of the last file read successfully. A failed read does not clear it, so
        /// it can still name an earlier file while IsCSVRead returns false.
        /// </summary>
        public string GetReadFilename()
        {
            return ReadFilename;
        }

        /// <summary>
        /// PtpBlockCSVファイルのデータを取得する
        /// </summary>
        /// <param name="FileName">開くファイルのパス</param>
        /// <param name="errMsg">エラーメッセージ(result=Errorの時)</param>
        /// <returns></returns>
        public PtpBlock_Result PtpBlockCSVReadFile(string FileName,out string errMsg )
        {
            errMsg = "";
            // Set when the Pattern section's "ラベル" column-header row is seen. Pattern rows before
            // that row are skipped. The flag is never cleared during the read.
            bool ptpBlock_pettern_idx = false;
            // Previously loaded data is dropped here, so a failed read leaves nothing loaded
            // rather than the earlier file.
            ptpBlockCSV = new PtpBlockCSV();
            ptpBlockCSV.axisNum = 0;

            try
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(
                    FileName,
                    Encoding.GetEncoding("SHIFT_JIS")))
                {
                    // Because HasHeaderRecord is false, every row, section headers included, comes
                    // back as a dynamic record whose keys are CsvHelper's default names Field1,
                    // Field2 and so on.
                    using (var csv = new CsvHelper.CsvReader(sr, new System.Globalization.CultureInfo("ja-JP", false)))
                    {
                        csv.Configuration.HasHeaderRecord = false;
                        CSVFileHeader csvFlag = CSVFileHeader.None;
                        while (csv.Read())
                        {
                            // Each row becomes a dictionary from "FieldN" to the cell text. The
                            // code below casts every value to string.
                            var rec = csv.GetRecord<dynamic>() as IDictionary<string, object>;
                            // A row counts as a section header only when its first cell is the
                            // section name and its second cell is empty. Any other row is a data
                            // row of the current section.
                            if ((string)rec["Field1"] == "Axis" && (string)rec["Field2"] == "")
                            {
                                csvFlag = CSVFileHeader.Axis;
                            }
                            else if ((string)rec["Field1"] == "Pattern" && (string)rec["Field2"] == "")
                            {
                                csvFlag = CSVFileHeader.Pattern;
                            }
                            else if ((string)rec["Field1"] == "Sequence" && (string)rec["Field2"] == "")
                            {
                                csvFlag = CSVFileHeader.Sequence;
                            }
                            else
                            {
                                // In the Axis section only the "モータ軸名" and "機構選択" rows are read.
                                // The axis-name row must come first, because mechanisms are
                                // matched to axes by column.
                                if (csvFlag == CSVFileHeader.Axis)
                                {
                                    if ((string)rec["Field1"] == "モータ軸名")
                                    {
                                        if( PtpBlockReadAxis(rec,out errMsg) != PtpBlock_Result.Success)
                                        {
                                            ptpBlockCSV = null;
                                            return PtpBlock_Result.Error;
                                        }
                                    }
                                    if ((string)rec["Field1"] == "機構選択")
                                    {
                                        if (PtpBlockReadMechanism(rec,out errMsg) != PtpBlock_Result.Success)
                                        {
                                            ptpBlockCSV = null;
                                            return PtpBlock_Result.Error;
                                        }
                                    }
                                }
                                else if (csvFlag == CSVFileHeader.Pattern)
                                {
                                    // Rows with an empty first cell are skipped. After the "ラベル"
                                    // header row, every other non-empty row is read as one
                                    // pattern.
                                    if ((string)rec["Field1"] != "")
                                    {
                                        if ((string)rec["Field1"] == "ラベル")
                                        {
                                            ptpBlock_pettern_idx = true;
                                        }
                                        else
                                        {
                                            if (ptpBlock_pettern_idx == true)
                                            {
                                                if (PtpBlockReadPattern(rec,out errMsg) != PtpBlock_Result.Success)
                                                {
                                                    ptpBlockCSV = null;
                                                    return PtpBlock_Result.Error;
                                                }
                                            }
                                        }

                                    }
                                }
                                else if (csvFlag == CSVFileHeader.Sequence)
                                {
                                    // The Sequence section relies on the Pattern section being
                                    // read earlier, because step cells are looked up by pattern
                                    // label. Within the section, the "各軸動作の組み合わせ" row must come
                                    // before the numbered step rows.
                                    if ((string)rec["Field1"] != "")
                                    {
                                        if ((string)rec["Field1"] == "動作選択")
                                        {
                                            // Only these two texts are accepted for the cycle
                                            // mode; any other value fails the whole read.
                                            if ((string)rec["Field2"] == "1回動作") { ptpBlockCSV.sequenceCycle = PtpBlockSequenceCycle.OneTime; }
                                            else if ((string)rec["Field2"] == "連続動作") { ptpBlockCSV.sequenceCycle = PtpBlockSequenceCycle.Continue; }
                                            else
                                            {
                                                errMsg = "動作選択で指定されている" + (string)rec["Field2"] + "は指定できません。\r\n";
                                                errMsg += "1回動作または、連続動作を指定してください。";
                                                ptpBlockCSV = null;
                                                return PtpBlock_Result.Error;
                                            }
                                        }
                                        else if ((string)rec["Field1"] == "各軸動作の組み合わせ")
                                        {
                                            if(PtpBlockReadSequenceAxis(rec,out errMsg) != PtpBlock_Result.Success)
                                            {
                                                ptpBlockCSV = null;
                                                return PtpBlock_Result.Error;
                                            }
                                        }
                                        else
                                        {
                                            // Any other non-empty first cell is taken as a
                                            // sequence step number followed by one pattern label
                                            // per combination axis.
                                            if(PtpBlockReadSequenceInfo(rec, out errMsg) !=  PtpBlock_Result.Success)
                                            {
                                                ptpBlockCSV = null;
                                                return PtpBlock_Result.Error;
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is System.IO.IOException)
            {
                errMsg = ex.Message;
                ptpBlockCSV = null;
                return PtpBlock_Result.Error;
            }
            // The file name is recorded only after every row has been read without error.
            ReadFilename = FileName;
            return PtpBlock_Result.Success;
        }

        /// <summary>
        /// PtpBlockCSVファイルのモータ軸名のデータを取得する
        /// </summary>
        /// <param name="columns">一行のデータ</param>
        /// <param name="errMsg">エラーメッセージ(result=Errorの時)</param>
        /// <returns></returns>
        private PtpBlock_Result PtpBlockReadAxis(IDictionary<string, object> columns, out string errMsg)
        {
            errMsg = "";
            /** 軸名のを取る */
            ptpBlockCSV.AxisInfo = new List<PtpBlockAxis>();
            // Reads Field2 onward and stops at the first empty cell, so names after a gap are
            // ignored. Each name must match an AxisParam.ShowName. For example, the row
            // "モータ軸名,A,B," gives A with ColumnID 2 and B with ColumnID 3, and axisNum becomes 2.
            for (int i = 2; i <= columns.Count; i++)
            {
                string field = "Field" + i.ToString();
                if ((string)columns[field] != "")
                {
                    AxisParam axisParam = _paramManage.AxisInfo.Find(a => a.ShowName == (string)columns[field]);
                    if (axisParam != null)
                    {
                        // Index is the axis's position in ParamManage.AxisInfo. Later code uses it
                        // to index MotorInfo and to address the axis through CommManage.
                        int idx = _paramManage.AxisInfo.IndexOf(axisParam);
                        ptpBlockCSV.axisNum++;
                        PtpBlockAxis ptpBlockAxis = new PtpBlockAxis();
                        ptpBlockAxis.Index = idx;
                        // ColumnID records the column the name came from. PtpBlockReadMechanism
                        // uses it to attach the mechanism written in the same column.
                        ptpBlockAxis.ColumnID = i;
                        ptpBlockAxis.axisName = (string)columns[field];
                        ptpBlockAxis.Axis = axisParam;
                        ptpBlockCSV.AxisInfo.Add(ptpBlockAxis);
                    }
                    else
                    {
                        errMsg = "軸名：" + (string)columns[field] + "が存在しません。";
                        return PtpBlock_Result.Error;
                    }
                }
                else
                {
                    break;
                }
            }
            // If the first name cell is empty, the loop stops at once and this check reports that
            // no axis was given.
            if (ptpBlockCSV.axisNum <= 0)
            {
                errMsg = "軸名が1つも存在しません。";
                return PtpBlock_Result.Error;
            }

            return PtpBlock_Result.Success;
        }

        /// <summary>
        /// PtpBlockCSVファイルのモータ軸使用データを取得する
        /// </summary>
        /// <param name="columns">一行のデータ</param>
        /// <param name="errMsg">エラーメッセージ(result=Errorの時)</param>
        /// <returns></returns>
        private PtpBlock_Result PtpBlockReadSequenceAxis(IDictionary<string, object> columns, out string errMsg)
        {
            // Builds seqAxis, the ordered list of axes that the sequence steps use. Its list
            // order, which is the column order of this row, is the position index used later by
            // CalcMoveTime and GetAxisPlotData.
            errMsg = "";
            /** 軸名のを取る */
            ptpBlockCSV.seqAxis = new List<PtpBlockAxis>();
            // Each name must already be a declared axis and must already have a mechanism, so the
            // "機構選択" row has to come before this row.
            for (int i = 2; i <= columns.Count; i++)
            {
                string field = "Field" + i.ToString();
                if ((string)columns[field] != "")
                {
                    PtpBlockAxis ptpBlockAxis = ptpBlockCSV.AxisInfo.Find(a => a.axisName == (string)columns[field]);
                    if (ptpBlockAxis != null)
                    {
                        if (ptpBlockAxis.MachineryParam == null)
                        {
                            errMsg = "軸名：" + (string)columns[field] + "に機構が記載されていません。";
                            return PtpBlock_Result.Error;
                        }
                        // seqAxisNum is later used by PtpBlockReadSequenceInfo to know how many
                        // step columns to read.
                        ptpBlockCSV.seqAxisNum++;

                        // A copy is made so that it can carry this row's column number. For
                        // example, if A and B were declared in columns 2 and 3 but this row lists
                        // B then A, B gets ColumnID 2 and A gets ColumnID 3. Index, Axis and
                        // MachineryParam are shared with the declared axis.
                        PtpBlockAxis ptpBlockAxis2 = new PtpBlockAxis();
                        ptpBlockAxis2.Index = ptpBlockAxis.Index;
                        ptpBlockAxis2.ColumnID = i;
                        ptpBlockAxis2.axisName = (string)columns[field];
                        ptpBlockAxis2.Axis = ptpBlockAxis.Axis;
                        ptpBlockAxis2.MachineryParam = ptpBlockAxis.MachineryParam;
                        ptpBlockCSV.seqAxis.Add(ptpBlockAxis2);
                    }
                    else
                    {
                        errMsg = "動作シーケンスに記載される軸名：" + (string)columns[field] + "が存在しません。";
                        return PtpBlock_Result.Error;
                    }
                }
                else
                {
                    break;
                }
            }
            if (ptpBlockCSV.seqAxisNum <= 0)
            {
                errMsg = "動作シーケンスに軸名が1つも存在しません。";
                return PtpBlock_Result.Error;
            }

            return PtpBlock_Result.Success;
        }

        /// <summary>
        /// PtpBlockCSVファイルの機構選択データを取得する
        /// </summary>
        /// <param name="columns">一行のデータ</param>
        /// <param name="errMsg">エラーメッセージ(result=Errorの時)</param>
        /// <returns></returns>
        private PtpBlock_Result  PtpBlockReadMechanism(IDictionary<string, object> columns, out string errMsg)
        {
            errMsg = "";
            // Guards against a "機構選択" row that comes before any "モータ軸名" row.
            if(ptpBlockCSV.AxisInfo == null)
            {
                errMsg = "軸名が1つも存在しません。";
                return PtpBlock_Result.Error;
            }
            // Each non-empty cell is matched to a MachineryParam by its Description and attached
            // to the declared axis with the same ColumnID. A mechanism in column 4 with only two
            // axes declared (columns 2 and 3) is an error. The loop stops at the first empty cell.
            for (int i = 2; i <= columns.Count; i++)
            {
                string field = "Field" + i.ToString();
                if ((string)columns[field] != "")
                {
                    ObservableCollection<MachineryParam> mechanism = _paramManage.GetMachineryItems();
                    MachineryParam machineryParam = mechanism.FirstOrDefault(a => a.Description == (string)columns[field]);
                    if (machineryParam != null)
                    {
                        PtpBlockAxis ptpBlockAxis = ptpBlockCSV.AxisInfo.Find(a => a.ColumnID == i);
                        if (ptpBlockAxis != null)
                        {
                            ptpBlockAxis.MachineryParam = machineryParam;
                        }
                        else
                        {
                            errMsg = "機構で記載される" + (string)columns[field] + "に該当する軸が存在しません。";
                            return PtpBlock_Result.Error;
                        }
                    }
                    else
                    {
                        errMsg = "機構で記載される" + (string)columns[field] + "が存在しません。";
                        return PtpBlock_Result.Error;
                    }
                }
                else
                {
                    break;
                }
            }

            return PtpBlock_Result.Success;
        }

        /// <summary>
        /// PtpBlockCSVファイルのパターンファイルデータを取得する
        /// </summary>
        /// <param name="columns">一行のデータ</param>
        /// <param name="errMsg">エラーメッセージ(result=Errorの時)</param>
        /// <returns></returns>
        private PtpBlock_Result PtpBlockReadPattern(IDictionary<string, object> columns, out string errMsg)
        {
            errMsg = "";
            // The pattern dictionary is created on the first pattern row and keyed by label.
            if (ptpBlockCSV.Pattern == null)
            {
                ptpBlockCSV.Pattern = new Dictionary<string, PtpBlockPattern>();
            }
            string _label;
            if ((string)columns["Field1"] != "")
            {
                // Labels must be unique, because sequence step cells refer to patterns by label.
                if (ptpBlockCSV.Pattern.ContainsKey((string)columns["Field1"]))
                {
                    errMsg = "ラベル:" + (string)columns["Field1"] + "が重複しています。";
                    return PtpBlock_Result.Error;
                }
                _label = (string)columns["Field1"];
            }
            else
            {
                return PtpBlock_Result.Success;
            }
            PtpBlockAxis ptpBlockAxis;

            if ((string)columns["Field2"] != "")
            {
                string _axisName = (string)columns["Field2"];
                // The axis must be one of the declared axes (AxisInfo), not necessarily one used
                // in the sequence combination.
                ptpBlockAxis = ptpBlockCSV.AxisInfo.Find(a => a.axisName == _axisName);
                if (ptpBlockAxis == null)
                {
                    errMsg = "ラベル:" + _label + "で指定される軸：" + _axisName + "は軸情報に存在しません。";
                    return PtpBlock_Result.Error;
                }
            }
            else
            {
                errMsg = "ラベル:" + _label + "に軸が記載されていません。";
                return PtpBlock_Result.Error;
            }
            double movement;
            // Movement may be any sign and has no range check. Field7 decides whether it is a
            // target position or an offset.
            if ((string)columns["Field3"] != "")
            {
                string _movement = (string)columns["Field3"];
                // double.Parse uses the current culture and throws on text that is not a number.
                // PtpBlockCSVReadFile turns that exception into the error result.
                movement = double.Parse(_movement);
            }
            else
            {
                errMsg = "ラベル:" + _label + "に移動量が記載されていません。";
                return PtpBlock_Result.Error;
            }
            double maxspeed;
            if ((string)columns["Field4"] != "")
            {
                string _maxspeed = (string)columns["Field4"];
                maxspeed = double.Parse(_maxspeed);
                // Maximum speed and acceleration time must be strictly positive, while the wait
                // time below may be zero.
                if (maxspeed <= 0)
                {
                    errMsg = "ラベル:" + _label + "の最高速度には正の値を記載してください";
                    return PtpBlock_Result.Error;
                }
            }
            else
            {
                errMsg = "ラベル:" + _label + "に最高速度が記載されていません。";
                return PtpBlock_Result.Error;
            }
            double acceleration;
            if ((string)columns["Field5"] != "")
            {
                string _acceleration = (string)columns["Field5"];
                acceleration = double.Parse(_acceleration);
                if (acceleration <= 0)
                {
                    errMsg = "ラベル:" + _label + "の加速時間には正の値を記載してください";
                    return PtpBlock_Result.Error;
                }
            }
            else
            {
                errMsg = "ラベル:" + _label + "に加速時間が記載されていません。";
                return PtpBlock_Result.Error;
            }
            double waitTime;
            if ((string)columns["Field6"] != "")
            {
                string _waittime = (string)columns["Field6"];
                waitTime = double.Parse(_waittime);
                if (waitTime < 0)
                {
                    errMsg = "ラベル:" + _label + "の移動後待ち時間には0以上の値を記載してください";
                    return PtpBlock_Result.Error;
                }
            }
            else
            {
                errMsg = "ラベル:" + _label + "に移動後待ち時間が記載されていません。";
                return PtpBlock_Result.Error;
            }
            // "絶対値" makes Movement a target position and "相対値" makes it an offset. CalcMoveTime
            // and GetAxisPlotData turn both into a travel distance.
            PtpBlockMoveSpecify moveSpecify;
            if ((string)columns["Field7"] != "")
            {
                string _moveSpecify = (string)columns["Field7"];
                if(_moveSpecify == "絶対値")
                {
                    moveSpecify = PtpBlockMoveSpecify.Absolute;
                }
                else if (_moveSpecify == "相対値")
                {
                    moveSpecify = PtpBlockMoveSpecify.Relative;
                }
                else
                {
                    errMsg = "ラベル:" + _label + "の移動量指定方法には絶対値または相対値を記載してください";
                    return PtpBlock_Result.Error;
                }
            }
            else
            {
                errMsg = "ラベル:" + _label + "に移動量指定方法が記載されていません。";
                return PtpBlock_Result.Error;
            }
            bool positioningCheck;
            if ((string)columns["Field8"] != "")
            {
                string _positioningCheck = (string)columns["Field8"];
                // Only the two symbols 〇 and × are accepted; any other text is an error.
                if (_positioningCheck == "〇")
                {
                    positioningCheck = true;
                }
                else if (_positioningCheck == "×")
                {
                    positioningCheck = false;
                }
                else
                {
                    errMsg = "ラベル:" + _label + "の位置決め完了チェックには〇または×を記載してください";
                    return PtpBlock_Result.Error;
                }
            }
            else
            {
                errMsg = "ラベル:" + _label + "に位置決め完了チェックが記載されていません。";
                return PtpBlock_Result.Error;
            }

            PtpBlockPattern ptpBlockPattern = new PtpBlockPattern();
            ptpBlockPattern.Label = _label;
            ptpBlockPattern.Axis = ptpBlockAxis;
            ptpBlockPattern.Movement = movement;
            ptpBlockPattern.Maxspeed = maxspeed;
            ptpBlockPattern.AccelerationTime = acceleration;
            ptpBlockPattern.WaitTime = waitTime;
            ptpBlockPattern.MoveSpecify = moveSpecify;
            ptpBlockPattern.PositioningCheck = positioningCheck;
            // The pattern is stored only after all eight fields pass validation, so a bad row adds
            // nothing before the read fails.
            ptpBlockCSV.Pattern.Add(_label, ptpBlockPattern);
            return PtpBlock_Result.Success;
        }

        /// <summary>
        /// PtpBlockCSVファイルの該当順序のデータを取得する
        /// </summary>
        /// <param name="columns">一行のデータ</param>
        /// <param name="errMsg">エラーメッセージ(result=Errorの時)</param>
        /// <returns></returns>
        private PtpBlock_Result PtpBlockReadSequenceInfo(IDictionary<string, object> columns, out string errMsg)
        {
            PtpBlock_Result result;
            errMsg = "";

            // The step list is created on the first step row. Steps stay in file order, and Id is
            // stored as written.
            if(ptpBlockCSV.Sequece == null)
            {
                ptpBlockCSV.Sequece = new List<PtpBlockSequence>();
            }

            
            // A step row that comes before the combination row fails here, because seqAxis has not
            // been built yet.
            if (ptpBlockCSV.seqAxis == null)
            {
                errMsg = "軸の組み合わせに軸名が1つも存在しません。";
                result = PtpBlock_Result.Error;
            }
            else
            {
                var id = (string)columns["Field1"];
                int id2;
                PtpBlockSequence seq;
                try
                {
                    // The first cell must be an integer; a FormatException becomes a user-facing
                    // message instead of the generic catch in PtpBlockCSVReadFile.
                    id2 = Int32.Parse(id);
                    seq= new PtpBlockSequence();
                    seq.Id = id2;
                    seq.Info = new List<PtpBlockSequenceInfo>();
                }
                catch (FormatException)
                {
                    errMsg = "組み合わせ番号には数値を指定ください。";
                    return PtpBlock_Result.Error;
                }
                // MaxTime starts at 0 here. CalcMoveTime later replaces it with the longest axis
                // time of the step.
                double max_time = 0; /* 時間の最大時間 */
                // Each column from 2 onward must belong to a combination axis, so Info gets one
                // entry per seqAxis in column order. Unlike the other readers, an empty cell does
                // not end the loop.
                for (int i = 2; i <= columns.Count; i++)
                {
                    string field = "Field" + i.ToString();
                    if ((string)columns[field] != "")
                    {
                        PtpBlockAxis seqAxis = ptpBlockCSV.seqAxis.Find(a => a.ColumnID == i);
                        if (seqAxis != null)
                        {
                            // A non-empty cell must be an existing pattern label, and that pattern
                            // must be defined for the same axis as this column.
                            if (ptpBlockCSV.Pattern.ContainsKey((string)columns[field]))
                            {
                                PtpBlockSequenceInfo seqInfo = new PtpBlockSequenceInfo();
                                seqInfo.axis = seqAxis;
                                seqInfo.pattren = ptpBlockCSV.Pattern[(string)columns[field]];
                                if (seqInfo.pattren.Axis.axisName != seqAxis.axisName)
                                {
                                    errMsg = "動作シーケンス：" + id + "に記載されるパターン（" + seqInfo.pattren.Label 
                                                            + "）は軸が異なります。";
                                    return PtpBlock_Result.Error;
                                }
                                seq.Info.Add(seqInfo);
                            }
                            else
                            {
                                errMsg = "動作シーケンス：" + id + "に記載されるパターンが存在しません。";
                                return PtpBlock_Result.Error;
                            }
                        }
                        else
                        {
                            errMsg = "動作シーケンスに記載される" + (string)columns[field] + "に該当する軸が存在しません。";
                            return PtpBlock_Result.Error;
                        }
                    }
                    else
                    {
                        // An empty cell adds an entry with a null pattern, meaning the axis stays
                        // still in this step. This keeps Info[i] lined up with seqAxis[i].
                        PtpBlockAxis seqAxis = ptpBlockCSV.seqAxis.Find(a => a.ColumnID == i);
                        if (seqAxis != null)
                        {
                            PtpBlockSequenceInfo seqInfo = new PtpBlockSequenceInfo();
                            seqInfo.axis = seqAxis;
                            seqInfo.pattren = null;
                            seq.Info.Add(seqInfo);
                            
                        }
                        else
                        {
                            errMsg = "動作シーケンスに記載される" + (string)columns[field] + "に該当する軸が存在しません。";
                            return PtpBlock_Result.Error;
                        }
                    }
                    // Reading stops after the last combination column. With 2 combination axes
                    // (columns 2 and 3), the loop ends after i = 3 and any later cells are
                    // ignored.
                    if(i >= (ptpBlockCSV.seqAxisNum + 1))
                    {
                        break;
                    }
                }
                seq.MaxTime = max_time;

                ptpBlockCSV.Sequece.Add(seq);
                result= PtpBlock_Result.Success;
            }
            return result;
        }

        #region[PTP関連処理]
        /// <summary>
        /// PTP動作ブロックテストのCSVデータを取得
        /// </summary>
        /// <returns></returns>
        public PtpBlockCSV GetptpBlockCSV()
        {
            // Returns the shared object itself, or null when nothing is loaded. Callers see the
            // Location, StartLocation and timing values written later.
            return ptpBlockCSV;
        }

        /// <summary>
        /// 軸を指定して、該当する軸のタプルを取得
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public PtpBlockAxis GetAxisItemFromID(int id)
        {
            // Finds the axis item with the given Id and takes its Description up to the first
            // space as the axis name. For example, "AX1 xyz" gives "AX1". Returns the matching
            // combination axis, or null when the Id is unknown or the axis is not in the sequence.
            ObservableCollection<ParamManage_AxisItem> list = _paramManage.GetAxisItems();
            ParamManage_AxisItem where = list.FirstOrDefault(t => t.Id == id);
            if (where != null)
            {
                var str = where.Description;
                var axisName = str.Substring(0, str.IndexOf(" "));
                return ptpBlockCSV.seqAxis.FirstOrDefault(t => t.axisName == axisName);
            }
            return null;

        }

        /// <summary>
        /// Resets every combination axis's Location to 0. When ServoOn is true, it also reads each
        /// axis's current position into StartLocation. A failed read leaves the old StartLocation
        /// in place and does not stop the loop.
        /// </summary>
        public void GetAxisLocation(bool ServoOn)
        {
            CommManage commManage = CommManage.GetInstance();
            CommManage_Result result;
            foreach (var axis in ptpBlockCSV.seqAxis)
            {
                axis.Location = 0;
                if (ServoOn)
                {
                    AxisParam axisParam = _paramManage.AxisInfo.Find(t => t.ShowName == axis.axisName);
                    int idx = _paramManage.AxisInfo.IndexOf(axisParam);
                    if (axisParam != null)
                    {
                        double location;
                        result = commManage.ReadLocation(idx, out location);
                        if (result == CommManage_Result.Success)
                        {
                            axis.StartLocation = location;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works out, for every step, how long each combination axis moves and waits, and stores
        /// the longest time in the step's MaxTime.
        /// </summary>
        public void CalcMoveTime()
        {
            // Info[i] in each step lines up with seqAxis[i], because both were built in the
            // combination row's column order.
            List<PtpBlockAxis> axsisInfo = ptpBlockCSV.seqAxis;
            foreach (var axis in axsisInfo)
            {
                // Locations restart from StartLocation so that absolute targets are measured from
                // the position read before the run.
                axis.Location = axis.StartLocation;
            }
            foreach (var x in ptpBlockCSV.Sequece)
            {
                x.SeqTime = new List<PtpBlockSequenceTime>();
                double maxtime_seq = 0;
                for (int i = 0; i < x.Info.Count; i++)
                {
                    if (x.Info[i].pattren != null)
                    {
                        double move_distance;
                        // An absolute pattern moves by target minus current location; a relative
                        // one moves by Movement itself. For example, with start 10, absolute 25
                        // gives distance 15 and location 25, and then relative -5 gives distance
                        // -5 and location 20.
                        if (x.Info[i].pattren.MoveSpecify == PtpBlockMoveSpecify.Absolute)
                        {
                            move_distance = x.Info[i].pattren.Movement - axsisInfo[i].Location;
                            axsisInfo[i].Location = x.Info[i].pattren.Movement;
                        }
                        else
                        {
                            move_distance = x.Info[i].pattren.Movement;
                            axsisInfo[i].Location += x.Info[i].pattren.Movement;
                        }

                        double operationTime = 0;
                        double totalTime = 0;
                        // Moves shorter than 0.00001 in size count as no move. Both times stay 0,
                        // so the wait time is not added either.
                        if (Math.Abs(move_distance) >= 0.00001)
                        {
                            if (axsisInfo[i].MachineryParam.Type == MachineryType.RotaryReducer)
                            {/**ロータリーリデューサの場合**/
                                // The profile is built from the axis's MotorInfo entry 2210, the
                                // pattern's maximum speed and acceleration time, and the signed
                                // distance. The x of the fourth profile point is taken as the
                                // motion time.
                                var result = CalcMotorProfile.CalcRotaryReducer(
                                        _paramManage.MotorInfo[axsisInfo[i].Index][2210].Data,
                                        x.Info[i].pattren.Maxspeed,
                                        x.Info[i].pattren.AccelerationTime,
                                        move_distance);

                                /** 動作時間の終了時間を求める **/
                                operationTime = result[3].x;
                                // Total time adds the pattern's post-move wait to the motion time.
                                // Mechanism types other than these two leave both times at 0.
                                totalTime = operationTime + x.Info[i].pattren.WaitTime;
                            }
                            else if(axsisInfo[i].MachineryParam.Type == MachineryType.BallScrew)
                            {
                                var result = CalcMotorProfile.CalcBallScew(
                                        _paramManage.MotorInfo[axsisInfo[i].Index][2210].Data,
                                        x.Info[i].pattren.Maxspeed,
                                        x.Info[i].pattren.AccelerationTime,
                                        move_distance);

                                /** 動作時間の終了時間を求める **/
                                operationTime = result[3].x;
                                totalTime = operationTime + x.Info[i].pattren.WaitTime;
                            }
                        }
                        // A step lasts as long as its slowest axis. For example, totals of 1.2 for
                        // one axis and 0.8 for another give a step MaxTime of 1.2.
                        if (maxtime_seq < totalTime)
                        {
                            maxtime_seq = totalTime;
                        }
                        /** 動作時間の終了時間を含むリストを追加する **/
                        PtpBlockSequenceTime seqTime = new PtpBlockSequenceTime();
                        seqTime.OperationTime = operationTime;
                        seqTime.TotalTime = totalTime;
                        seqTime.RealOpertionTime = 0;
                        x.SeqTime.Add(seqTime);
                    }
                    else
                    {
                        /** nullの場合はゼロを追加する **/
                        PtpBlockSequenceTime seqTime = new PtpBlockSequenceTime();
                        seqTime.OperationTime = 0;
                        seqTime.TotalTime = 0;
                        seqTime.RealOpertionTime = 0;
                        x.SeqTime.Add(seqTime);
                    }
                }
                /** シーケンスの最大時間を求める */
                x.MaxTime = maxtime_seq;
            }
        }

        /// <summary>
        /// PtpBlock選択された軸のプロットデータを取得
        /// </summary>
        /// <param name="axisSelected">該当する軸の所属場所</param>
        /// <returns></returns>
        public List<CalcMotorPlotData> GetAxisPlotData(int axisSelected)
        {
            // axisSelected is an index into ParamManage.AxisInfo. The axis is found in seqAxis by
            // ShowName, and the speed profile of each step is placed on one shared time line.
            double MaxTime = 0;
            List<CalcMotorPlotData> profile;
            List<CalcMotorPlotData> plotDatas = new List<CalcMotorPlotData>();

            int idx = -1;
            for (int i = 0; i < ptpBlockCSV.seqAxis.Count; i++)
            {
                if (_paramManage.AxisInfo[axisSelected].ShowName == ptpBlockCSV.seqAxis[i].Axis.ShowName)
                {
                    idx = i;
                    break;
                }
            }
            // If the axis is not part of the sequence, an error is logged and an empty list is
            // returned instead of a partial plot.
            if (idx < 0 || idx >= ptpBlockCSV.seqAxis.Count)
            {
                ILog logger_1 = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger_1.Error("グラフ表示する際に該当する軸が見つからない");
                return plotDatas;
            }
            PtpBlockAxis axis = ptpBlockCSV.seqAxis[idx];
            // The location is reset on this axis only, and distances are recomputed the same way
            // CalcMoveTime does, so the plot matches the stored timing.
            axis.Location = axis.StartLocation;

            // The plot always starts with a zero-speed point at time 0.
            CalcMotorPlotData data = new CalcMotorPlotData();
            data.x = 0;
            data.speed = 0;
            plotDatas.Add(data);

            switch (axis.MachineryParam.Type)
            {
                case MachineryType.RotaryReducer:
                    foreach (var item in ptpBlockCSV.Sequece)
                    {
                        profile = null;
                        // Info[idx] is valid because idx is this axis's position in seqAxis, which
                        // each step's Info mirrors.
                        if (item.Info[idx].pattren != null)
                        {
                            double move_distance = 0;
                            if (item.Info[idx].pattren.MoveSpecify == PtpBlockMoveSpecify.Absolute)
                            {
                                move_distance = item.Info[idx].pattren.Movement - axis.Location;
                                axis.Location = item.Info[idx].pattren.Movement;
                            }
                            else
                            {
                                move_distance = item.Info[idx].pattren.Movement ;
                                axis.Location += item.Info[idx].pattren.Movement;
                            }
                            if (Math.Abs(move_distance) >= 0.00001)
                            {
                                profile = CalcMotorProfile.CalcRotaryReducer(
                                    _paramManage.MotorInfo[axis.Index][2210].Data,
                                    item.Info[idx].pattren.Maxspeed,
                                    item.Info[idx].pattren.AccelerationTime,
                                    move_distance);
                            }
                        }
                        if (profile != null)
                        {
                            foreach (var item2 in profile)
                            {
                                data = new CalcMotorPlotData();
                                data.speed = item2.speed;
                                // Profile times are shifted by the summed MaxTime of earlier
                                // steps. For example, with step MaxTimes 1.2 and 0.9, the second
                                // step's points start at 1.2 and the closing point is at 2.1.
                                data.x = item2.x + MaxTime;
                                plotDatas.Add(data);
                            }
                        }
                        // The step's MaxTime is added even when this axis stays still, so all axes
                        // share the same time line. Before CalcMoveTime has run, the MaxTime
                        // values are still 0.
                        MaxTime += item.MaxTime;
                    }
                    break;
                    
                case MachineryType.BallScrew:
                    foreach (var item in ptpBlockCSV.Sequece)
                    {
                        profile = null;
                        if (item.Info[idx].pattren != null)
                        {
                            double move_distance = 0;
                            if (item.Info[idx].pattren.MoveSpecify == PtpBlockMoveSpecify.Absolute)
                            {
                                move_distance = item.Info[idx].pattren.Movement - axis.Location;
                                axis.Location = item.Info[idx].pattren.Movement;
                            }
                            else
                            {
                                move_distance = item.Info[idx].pattren.Movement ;
                                axis.Location += item.Info[idx].pattren.Movement;
                            }
                            if (Math.Abs(move_distance) >= 0.00001)
                            {
                                profile = CalcMotorProfile.CalcBallScew(
                                    _paramManage.MotorInfo[axis.Index][2210].Data,
                                    item.Info[idx].pattren.Maxspeed,
                                    item.Info[idx].pattren.AccelerationTime,
                                    move_distance);
                            }
                        }
                        if (profile != null)
                        {
                            foreach (var item2 in profile)
                            {
                                data = new CalcMotorPlotData();
                                data.speed = item2.speed;
                                data.x = item2.x + MaxTime;
                                plotDatas.Add(data);
                            }
                        }
                        MaxTime += item.MaxTime;
                    }
                    break;
                // Any other mechanism type logs an error and adds no step points, leaving only the
                // start and end points.
                default:
                    ILog logger_1 = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    logger_1.Error("case文の異常");
                    break;
            }
            // Closes the plot with a zero-speed point at the total sequence time.
            data = new CalcMotorPlotData();
            data.x = MaxTime;
            data.speed = 0;
            plotDatas.Add(data);

            return plotDatas;
        }

        /// <summary>
        /// 使用する全軸のサーボがONかをチェックする
        /// </summary>
        public bool PtpBlock_ServoOnCheck()
        {
            // An axis counts as servo-off when its MotorInfo entry 2 reads 0. The result is true
            // only if no combination axis reads 0, which includes the case of an empty list.
            bool result = true;
            foreach (var axis in ptpBlockCSV.seqAxis)
            {
                if (_paramManage.MotorInfo[axis.Index][2].Data == 0)
                {
                    result = false;
                }
            }
            return result;
        }

        public CommManage_Result SetAllServo(bool target)
        {
            CommManage_Result result = CommManage_Result.Success;
            CommManage commManage = CommManage.GetInstance();
            // Before servos are switched off, the running PTP block command is cancelled through
            // CommManage.
            if (target == false)
            {
                commManage.CommandPtpBlockCancel();
            }
            foreach (var axis in ptpBlockCSV.seqAxis)
            {
                // Servos are written in seqAxis order. On the first failure, every combination
                // axis is switched off (those results are ignored) and the failing result is
                // returned.
                result = commManage.WriteServo(axis.Index, target);
                if (result != CommManage_Result.Success)
                {
                    foreach (var item in ptpBlockCSV.seqAxis)
                    {
                        commManage.WriteServo(item.Index, false);
                    }
                    return result;
                }
            }
            return result;
        }

        public bool GetAllServoStatus()
        {
            // Unlike PtpBlock_ServoOnCheck, this returns false when no file is loaded instead of
            // reading seqAxis.
            if(ptpBlockCSV == null)
            {
                return false;
            }
            bool result = true;
            foreach (var axis in ptpBlockCSV.seqAxis)
            {
                if (_paramManage.MotorInfo[axis.Index][2].Data == 0)
                {
                    result = false;
                }
            }
            return result;
        }

        public string GetAllServoMsg(CommManage_Result result)
        {
            // A communication error takes precedence over the servo state. Otherwise the text
            // reflects the MotorInfo servo flags of the combination axes.
            if(result != CommManage_Result.Success)
            {
                return "ステータス :  " + result.ToString();
            }
            else if(PtpBlock_ServoOnCheck() != true)
            {
                return "ステータス :  サーボOFF";
            }
            return "ステータス :  サーボON";
        }

        /// <summary>
        /// Like GetAxisLocation, but any axis that cannot be found or whose position read fails
        /// stops the loop and returns ErrorCommunication. Later axes keep their old StartLocation.
        /// With ServoOn false, only Location is reset and Success is returned.
        /// </summary>
        public CommManage_Result SetStartAxisLocation(bool ServoOn)
        {
            CommManage commManage = CommManage.GetInstance();
            CommManage_Result result;
            foreach (var axis in ptpBlockCSV.seqAxis)
            {
                axis.Location = 0;
                if (ServoOn)
                {
                    AxisParam axisParam = _paramManage.AxisInfo.Find(t => t.ShowName == axis.axisName);
                    int idx = _paramManage.AxisInfo.IndexOf(axisParam);
                    if (axisParam != null)
                    {
                        double location;
                        result = commManage.ReadLocation(idx, out location);
                        if (result == CommManage_Result.Success)
                        {
                            axis.StartLocation = location;
                            
                        }
                        else
                        {
                            ILog logger_1 = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                            logger_1.Error("軸の座標が求まらない");
                            return CommManage_Result.ErrorCommunication;
                        }
                    }
                    else
                    {
                        ILog logger_1 = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                        logger_1.Error("軸が求まらない");
                        return CommManage_Result.ErrorCommunication;
                    }
                }
            }
            return CommManage_Result.Success;
        }


        /// <summary>
        /// PtpBlockの命令を発行して、満了時にコールバックする
        /// </summary>
        /// <param name="callback">処理結果が戻る</param>
        public CommManage_Result CommandActionPtpBlock(Action<PtpBlockOperationVM.PtpBlockStatus> callback)
        {
            // Runs the steps in the order the start needs: servo check, reading start positions,
            // timing calculation, resetting locations, then sending the command.
            bool ServoOn;
            CommManage_Result result;
            CommManage commManage = CommManage.GetInstance();

            ServoOn = this.PtpBlock_ServoOnCheck();
            // A servo that is off is reported with the same ErrorCommunication result as a failed
            // position read, so callers cannot tell the two apart from the return value.
            if (ServoOn == false)
            {
                ILog logger_1 = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger_1.Error("サーボが全てONされていない");
                return CommManage_Result.ErrorCommunication;
            }
            result = SetStartAxisLocation(ServoOn);
            if (result != CommManage_Result.Success)
            {
                return CommManage_Result.ErrorCommunication;
            }
            // Times are computed from the freshly read start positions. CalcMoveTime leaves each
            // Location at the end of the last step, which is why Location is reset right after.
            CalcMoveTime();

            foreach (var axis in ptpBlockCSV.seqAxis)
            {
                axis.Location = axis.StartLocation;
            }

            // The callback is handed to CommManage, which reports the PTP block status through it.
            result = commManage.CommandActionPtpBlock(callback);
            return result;
        }

        /// <summary>
        /// 現在移動中のものを止める
        /// </summary>
        /// <returns></returns>
        public CommManage_Result CommandStopPtpBlock()
        {
            // Stopping is passed straight to CommManage. No local location or timing state is
            // changed.
            CommManage commManage = CommManage.GetInstance();
            return commManage.CommandStopPtpBlock();
        }
#endregion
    }
}
