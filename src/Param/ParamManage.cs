/*
 * Central store for every configured axis, shared through a single instance built when the class
 * is first used. Three parallel lists, AxisInfo, MotorInfo and IoTableInfo, hold one entry per
 * axis at the same index. AddMotor appends to all three, DeleteMotor removes from all three and
 * InitMotorManage clears all three, so the index returned by GetAxisItems addresses every list.
 * LoadParam builds per-axis parameters from lineup entries, a board's format file and the motor
 * and board data files. LoadProject and SaveProject rebuild or dump that state through
 * ProjectParam.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;

namespace MotorSupport.Param
{
    public class ParamManage
    {
        #region シングルトン
        /// <summary>
        /// Created during static initialization, so the constructor's two lineup steps run once,
        /// before GetInstance first returns; a load failure there is only logged.
        /// </summary>
        private static readonly ParamManage _instance = new ParamManage();

        public static ParamManage GetInstance() => _instance;

        /// <summary>
        /// Runs Lineup_MakeCustom before Lineup_LordFile; only the second step assigns LineupMotor
        /// and LineupBoard.
        /// </summary>
        private ParamManage()
        {
            //出荷時にあるモータ一覧
            Lineup_MakeCustom();

            //モータ一覧ファイルの取り込み
            Lineup_LordFile();
        }
        #endregion


        /// <summary>
        /// ベンダーIDとサブID（一般的にはモータとドライバ）
        /// </summary>
        public List<AxisParam> AxisInfo { get; set; } = new List<AxisParam>();

        /// <summary>
        /// 各モータパラメータ
        /// </summary>
        public List<SortedList<int, MotorParam>> MotorInfo { get; private set; } = new List<SortedList<int, MotorParam>>();

        /// <summary>
        /// One IoTableFile per axis, at the same index as AxisInfo and MotorInfo. AddMotor seeds it
        /// with IoTable_InitData, and LoadProject replaces it with the saved table.
        /// </summary>
        public List<IoTableFile> IoTableInfo { get; set; } = new List<IoTableFile>();


        /// <summary>
        /// 情報のアドレス（位置決めパルス数、待ち時間、特殊データ id4 の調整値）
        /// </summary>
        public enum InfoAddress
        {
            PulseNum = 2015,
            PolePosition = 2090,
            CorrectionSigPhase = 2093,
            CorrectionAmp = 2094,
            CorrectionGain = 2095,
            IdleTime = 2097,
        }

        /// <summary>
        /// IOテーブル記録数最大値
        /// </summary>
        public static readonly int IoTable_RecordNumMax = 100;

        /// <summary>
        /// IOテーブル記録数初期値
        /// </summary>
        public static readonly int IoTable_RecordNumInit = 10;

        /// <summary>
        /// 軸の名称を一覧取得
        /// </summary>
        /// <returns></returns>
        public string[] GetAxisNames()
        {
            // Builds one label per axis in AxisInfo order; for ShowName "Axis1" and SlaveAddress 3
            // the entry reads "Axis1 (#3)".
            string[] result = new string[this.AxisInfo.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = string.Format("{0} (#{1})", this.AxisInfo[i].ShowName, this.AxisInfo[i].SlaveAddress);
            }

            return result;
        }

        /// <summary>
        /// 軸の名称を一覧取得(ComboBox用)
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<ParamManage_AxisItem> GetAxisItems()
        {
            var names = GetAxisNames();
            var result = new ObservableCollection<ParamManage_AxisItem>();

            for (int i = 0; i < names.Length; i++)
            {
                // Id is the list index, not the slave address, so it can be passed directly as the
                // axis argument of the other methods. After DeleteMotor, ids from an earlier call
                // no longer match the axes that moved down.
                result.Add(new ParamManage_AxisItem()
                {
                    Id = i,
                    Description = names[i]
                });
            }

            return result;
        }

        /// <summary>
        /// モータデータの取得（内部）
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        public double GetMotorData(int axis, int address)
        {
            // The axis index selects the list entry and the address is a SortedList key; an
            // unknown address throws KeyNotFoundException rather than returning a default.
            return this.MotorInfo[axis][address].Data;
        }

        /// <summary>
        /// モータデータのセット（内部）
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="address"></param>
        /// <param name="data"></param>
        public void SetMotorData(int axis, int address, double data)
        {
            // Writes through SetDataFixed, the same call AddMotor and LoadProject use, whereas
            // LoadParam fills fresh entries with InitializeData.
            this.MotorInfo[axis][address].SetDataFixed(data);
        }

        /// <summary>
        /// PCモータ情報をクラス内の各モータ情報に反映させる
        /// </summary>
        /// <param name="axis"></param>
        public void FixMotorInfo(int axis)
        {
            // Passes each entry's current Data back into SetDataFixed on the same entry. Only the
            // MotorParam objects change, not the SortedList itself, so writing during the
            // enumeration does not disturb the loop.
            foreach (var data in MotorInfo[axis])
            {
                this.SetMotorData(axis, data.Key, data.Value.Data);
            }
        }

        /// <summary>
        /// ServoOn指令を取得
        /// </summary>
        /// <param name="axis"></param>
        /// <returns></returns>
        public MotorParam GetServoOnParam(int axis)
        {
            // Returns the entry stored under address key 2 of the axis; it throws if that address
            // is not in the axis's format.
            return MotorInfo[axis][2];
        }


        /// <summary>
        /// Always fills all IoTable_RecordNumMax rows but marks only IoTable_RecordNumInit as in
        /// use. With the current values, Data has 100 rows numbered 0 to 99 and RecordNum is 10.
        /// </summary>
        private IoTableFile IoTable_InitData()
        {
            List<IoTableFileUnit> ioTable = new List<IoTableFileUnit>();
            IoTableFile result;

            for (int i = 0; i < IoTable_RecordNumMax; i++)
            {
                ioTable.Add(new IoTableFileUnit()
                {
                    Num = i,
                    Position = 90.0,
                    Speed = 100.0,
                    AccelerationTime = 30,
                    WaitTime = 200,
                    NumNext = -1,
                    PositionMethod = 0
                });
            }

            result = new IoTableFile()
            {
                RecordNum = IoTable_RecordNumInit,
                Data = ioTable
            };

            return result;
        }

        #region ファイルの実体のマネージャ
        #region 出荷時にあるモータ一覧

        /// <summary>
        /// Null until Lineup_LordFile loads it successfully; Lineup_GetMotorInfo and
        /// LineupMotorDefaultName read from it.
        /// </summary>
        public BriefMotorFile LineupMotor { get; private set; }
        public BriefBoardFile LineupBoard { get; private set; }

        public string LineupMotorDefaultName => LineupMotor.Application_GetNameDefault();
        public string LineupBoardDefaultName => LineupBoard.Application_GetNameDefault();

        private void Lineup_MakeCustom()
        {
            // Builds motor and board lineup objects and calls Application_MakeBrief on each; the
            // objects stay local, so only the effects of those calls outlive this method.
            var motor = new BriefMotorFile();
            motor.Application_MakeBrief();  //テストデータ（1軸一体のPEA）

            var board = new BriefBoardFile();
            board.Application_MakeBrief();  //テストデータ（1軸一体のPEA） 
        }

        /// <summary>
        /// PC内のモータ一覧情報の読み込み
        /// </summary>
        private void Lineup_LordFile()
        {
            // Each file is loaded into a fresh object and published to LineupMotor or LineupBoard
            // only when its load reports success. On failure the property keeps its previous value
            // and the error is only logged, so the motor and board outcomes are independent.
            var motor = new BriefMotorFile();
            var result = motor.Application_LoadFile();

            if (result)
            {
                LineupMotor = motor;
            }
            else
            {
                var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error("ファイル取り込みの異常(BriefMotor)");
            }


            var board = new BriefBoardFile();
            result = board.Application_LoadFile();

            if (result)
            {
                LineupBoard = board;
            }
            else
            {
                var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error("ファイル取り込みの異常(BriefBoard)");
            }
        }

        /// <summary>
        /// モータ情報の簡易一覧から該当するモータを取得する
        /// </summary>
        /// <param name="showName"></param>
        /// <returns></returns>
        public BriefMotorInfo Lineup_GetMotorInfo(string showName)
        {
            // Linear search by exact, case-sensitive ShowName, where the first match wins. A miss
            // is logged and returned as null, which LoadParam treats as failure.
            foreach (var item in LineupMotor.BriefMotors)
            {
                if (showName == item.ShowName)
                {
                    return item;
                }
            }

            var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            log.Error("ファイル取り込みの異常(モータ名：" + showName + ")");

            return null;
        }

        /// <summary>
        /// ボード情報の一覧情報から該当するボードを取得する
        /// </summary>
        /// <param name="showName"></param>
        /// <returns></returns>
        public BriefBoardInfo Lineup_GetBoardInfo(string showName)
        {
            // Same matching rule as Lineup_GetMotorInfo, applied to the board lineup.
            foreach (var item in LineupBoard.BriefBoards)
            {
                if (showName == item.ShowName)
                {
                    return item;
                }
            }

            var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            log.Error("ファイル取り込みの異常(ボード名：" + showName + ")");

            return null;
        }
        #endregion
        #endregion



        #region 機構情報
        public ObservableCollection<MachineryParam> GetMachineryItems()
        {
            // Lists the two mechanism types in a fixed order, rotary reducer first, each as a new
            // MachineryParam.
            ObservableCollection<MachineryParam> result = new ObservableCollection<MachineryParam>()
            {
                GetMachineryInfo(MachineryType.RotaryReducer),
                GetMachineryInfo(MachineryType.BallScrew)
            };

            return result;
        }

        /// <summary>
        /// 軸の機構情報を返す
        /// </summary>
        /// <param name="axisNum"></param>
        /// <returns></returns>
        public MachineryParam GetMachineryInfo(int axisNum)
        {
            // Looks up the axis's stored MachineryType, which AddMotor set from its argument.
            return GetMachineryInfo(this.AxisInfo[axisNum].MachineryType);
        }

        /// <summary>
        /// 機構の種類から機構情報を返す
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public MachineryParam GetMachineryInfo(MachineryType type)
        {
            MachineryParam result;

            // Each call returns a new MachineryParam with the labels for that mechanism; any other
            // enum value is logged and yields null.
            switch (type)
            {
                case MachineryType.RotaryReducer:
                    result = new MachineryParam(
                        MachineryType.RotaryReducer,
                        "回転減速機",
                        "[度]",
                        "[1/1000度]",
                        "[RPM]",
                        "[1/1000RPM]",
                        "[RPM/s]");
                    break;

                case MachineryType.BallScrew:
                    result = new MachineryParam(
                        MachineryType.BallScrew,
                        "ボールねじ",
                        "[mm]",
                        "[um]",
                        "[mm/s]",
                        "[um/s]",
                        "[mm/s^2]");
                    break;

                default:
                    var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    log.Error("機構の異常");
                    result = null;
                    break;
            }

            return result;
        }

        /// <summary>
        /// 軸の機構に合わせた速度に変換
        /// </summary>
        /// <remarks>
        /// 軸の機構："mm/s"⇒内部単位"um/s"に変換
        /// </remarks>
        /// <param name="speed">速度</param>
        /// <param name="axisNum">軸番号</param>
        /// <returns></returns>
        public double ChangeMachinerySpeed_ToInside(double speed, int axisNum)
        {
            return ChangeMachinerySpeed_ToInside(speed, this.AxisInfo[axisNum].MachineryType);
        }

        /// <summary>
        /// 機構の種類に合わせた速度に変換
        /// </summary>
        /// <remarks>
        /// 機構の種類："mm/s"⇒内部単位"um/s"に変換
        /// </remarks>
        /// <param name="speed"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public double ChangeMachinerySpeed_ToInside(double speed, MachineryType type)
        {
            // Only BallScrew is scaled: a ball-screw speed of 60 becomes 10, while a
            // rotary-reducer speed passes through unchanged. ChangeMachinerySpeed_ToOutside
            // applies the inverse factor.
            if (type == MachineryType.BallScrew)
            {
                speed = speed / 6.0;
            }

            return speed;
        }

        /// <summary>
        /// 軸の機構に合わせた速度に変換
        /// </summary>
        /// <remarks>
        /// 軸の機構："mm/s"⇐内部単位"um/s"
        /// </remarks>
        /// <param name="speed">速度</param>
        /// <param name="axisNum">軸番号</param>
        /// <returns></returns>
        public double ChangeMachinerySpeed_ToOutside(double speed, int axisNum)
        {
            return ChangeMachinerySpeed_ToOutside(speed, this.AxisInfo[axisNum].MachineryType);
        }

        /// <summary>
        /// 機構の種類に合わせた速度に変換
        /// </summary>
        /// <remarks>
        /// /機構の種類："mm/s"⇐内部単位"um/s"
        /// </remarks>
        /// <param name="speed"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public double ChangeMachinerySpeed_ToOutside(double speed, MachineryType type)
        {
            // Inverse of ChangeMachinerySpeed_ToInside for BallScrew, so 10 becomes 60 again;
            // other types are returned as given.
            if (type == MachineryType.BallScrew)
            {
                speed = speed * 6.0;
            }

            return speed;
        }

        /// <summary>
        /// 開発者モードか否か
        /// </summary>
        /// <remarks>
        /// 開発者モード：　true
        /// 一般的なモード：false
        /// </remarks>
        public bool IsDeveloperMode { get; private set; } = false;


        /// <summary>
        /// 開発者モードの所得
        /// </summary>
        public void DeveloperModeEnable()
        {
            // Nothing in this class sets the flag back to false, so once enabled it stays on for
            // the shared instance.
            this.IsDeveloperMode = true;
        }



        #endregion

        #region モータ単体のデータマネージャ
        #region 初期化
        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <remarks>
        /// 全軸情報をクリア
        /// </remarks>
        /// <returns></returns>
        public bool InitMotorManage()
        {
            // Clears the three parallel lists together so their counts stay equal. Lineup data,
            // developer mode and ProjectFilePath are untouched.
            AxisInfo.Clear();
            MotorInfo.Clear();

            IoTableInfo.Clear();

            return true;
        }

        /// <summary>
        /// 軸の追加を行います
        /// </summary>
        /// <remarks>
        /// 軸情報の追加
        /// 各モータ情報の追加
        /// 軸名情報の追加
        /// </remarks>
        /// <param name="motorName">モータ名</param>
        /// <param name="boardName">ボード名</param>
        /// <param name="slaveAddress">軸番号</param>
        /// <param name="showName">ユーザーが名付けた名前</param>
        /// <param name="machineryType">機構の種類</param>
        /// <returns></returns>
        public bool AddMotor(string motorName, string boardName, int slaveAddress, string showName, MachineryType machineryType)
        {
            // Every list append happens only after LoadParam succeeds, so a failed load leaves all
            // three lists unchanged.
            var isSuccess = LoadParam(motorName, boardName, out var axisParam, out var motorParam);

            if (!isSuccess)
            {
                return false;
            }

            //UID
            axisParam.SlaveAddress = slaveAddress;
            // The slave address goes both into AxisInfo and into the parameter under key 2019.
            // InitMotor rewrites the same key after reloading defaults, so the two copies stay
            // equal. The key must exist in the board's format or the indexer throws.
            motorParam[2019].SetDataFixed(slaveAddress);
            axisParam.ShowName = showName;

            //RWC
            axisParam.MachineryType = machineryType;


            //AxisInfoの追加
            AxisInfo.Add(axisParam);

            //MotorInfoの追加
            MotorInfo.Add(motorParam);


            // A fresh default table for the new axis; appending it last keeps IoTableInfo at the
            // same index as the entries just added.
            var ioTableInfo = IoTable_InitData();
            //IoTableInfoの追加
            IoTableInfo.Add(ioTableInfo);

            return true;
        }

        /// <summary>
        /// 軸パラメータを初期化して取り込む
        /// </summary>
        /// <remarks>
        /// ボードをつないで扱う場合、同じ回路に複数台つなぐ場合等は必要な操作
        /// ※編集した結果をリセットして、初期情報状態に戻す操作はしない（リセットしたい場合の操作は要求に応じて実装する）
        /// </remarks>
        /// <param name="axisTarget"></param>
        /// <returns></returns>
        public bool InitMotor(int axisTarget)
        {
            // Rejects an index at or beyond the current axis count.
            if (!(axisTarget < this.AxisInfo.Count))
            {
                return false;
            }

            // Reloads the definition-file values for the axis's stored motor and board names. The
            // returned axis info is discarded, so show name, slave address and mechanism type are
            // kept.
            var isSuccess = LoadParam(this.AxisInfo[axisTarget].MotorName, this.AxisInfo[axisTarget].BoardName, out var axisParam, out var motorParam);

            if (!isSuccess)
            {
                return false;
            }


            //機構の種類変更はここでは行いません。

            foreach (var item in motorParam)
            {
                // Writes each freshly loaded value into the existing entry with the same address;
                // an address in the new load that the axis does not already have throws
                // KeyNotFoundException.
                this.SetMotorData(axisTarget, item.Key, item.Value.Data);
            }

            //UID
            this.SetMotorData(axisTarget, 2019, this.AxisInfo[axisTarget].SlaveAddress);

            return true;
        }

        /// <summary>
        /// 軸の初期化をします
        /// </summary>
        /// <remarks>
        /// UIから削除する
        /// 軸情報の削除
        /// 各モータ情報の削除
        /// 軸名情報の削除
        /// </remarks>
        /// <param name="axisTarget"></param>
        /// <returns></returns>
        public bool DeleteMotor(int axisTarget)
        {
            // Removing the same index from all three lists keeps them aligned, and later axes move
            // down by one. With three axes, deleting index 1 makes the former index 2 become index
            // 1.
            if (!(axisTarget < this.AxisInfo.Count))
            {
                return false;
            }

            AxisInfo.RemoveAt(axisTarget);
            MotorInfo.RemoveAt(axisTarget);
            IoTableInfo.RemoveAt(axisTarget);

            return true;
        }
        #endregion


        /// <summary>
        /// パラメータ定義ファイルを読み込む
        /// </summary>
        /// <param name="motorName">モータ名</param>
        /// <param name="boardName">ボード名</param>
        /// <param name="axisParam">読み込んだ結果の軸情報</param>
        /// <param name="motorParam">読み込んだ結果のモータ情報</param>
        /// <returns></returns>
        public bool LoadParam(string motorName, string boardName, out AxisParam axisParam, out SortedList<int, MotorParam> motorParam)
        {
            //モータ情報ファイルを取得する
            var motor = Lineup_GetMotorInfo(motorName);
            // Lookup stops at the first missing piece, in this order: motor lineup entry, board
            // lineup entry, format file, then board data. Each failure sets both outputs to null
            // and returns false.
            if (motor == null)
            {
                axisParam = null;
                motorParam = null;
                return false;
            }

            //ボード情報ファイルを取得する
            var board = Lineup_GetBoardInfo(boardName);
            if (board == null)
            {
                axisParam = null;
                motorParam = null;
                return false;
            }

            //ボードはモータ定義ファイルを参照する（２重に定義した時は紐づけが合っているか確認すること）
            ParamFormat paramFormat = new ParamFormat();
            // The format file comes from the board lineup entry, so the board entry decides which
            // addresses the sorted list will hold.
            var isSuccess = paramFormat.LoadFile(board.FileParamFormat);

            //取得失敗時
            if (!isSuccess)
            {
                axisParam = null;
                motorParam = null;
                return false;
            }

            //ファイルから読み出して作成した処理
            motorParam = new SortedList<int, MotorParam>();

            // Builds one MotorParam per format location, keyed by Address. A duplicate address in
            // the format makes SortedList.Add throw ArgumentException, which is not caught here.
            foreach (var item in paramFormat.Location)
            {
                motorParam.Add(item.Address, new MotorParam(item));
            }

            //モータ用ファイルから取り込む
            var briefMotorFile = new BriefMotorFile();
            // Motor-file values are applied next through InitializeData; each key must already
            // exist from the format, otherwise the indexer throws.
            var dataMotor = briefMotorFile.ReadMotorParam(motor.FileParamPath);

            foreach (var item in dataMotor)
            {
                motorParam[item.Key].InitializeData(item.Value.Data);
            }

            //ボード用ファイルから取り込む
            var briefBoardFile = new BriefBoardFile();
            var dataBoard = briefBoardFile.ReadBoardParam(board.FileBoard);

            if (dataBoard == null)
            {
                axisParam = null;
                motorParam = null;
                return false;
            }

            // Board values are applied after the motor values, so for an address present in both
            // files InitializeData sees the board value last.
            foreach (var item in dataBoard.Param)
            {
                motorParam[item.Key].InitializeData(item.Value);
            }

            //軸に関する情報
            axisParam = new AxisParam(0, "-", motorName, boardName, paramFormat.FormatType, MachineryType.RotaryReducer);

            // The axis info built before this return carries placeholder slave address 0, show
            // name "-" and RotaryReducer; AddMotor overwrites these and InitMotor ignores them.
            return true;
        }

        /// <summary>
        /// 軸のカテゴリ（機能概要）を取得する
        /// </summary>
        /// <param name="axisTarget"></param>
        /// <returns></returns>
        public List<string> GetCategory(int axisTarget)
        {
            //ボード情報ファイルを取得する
            var board = Lineup_GetBoardInfo(this.AxisInfo[axisTarget].BoardName);
            // Re-reads the board's format file on every call rather than caching it. A missing
            // board or a failed read returns null instead of an empty list.
            if (board == null)
            {
                return null;
            }

            //ボードはモータ定義ファイルを参照する（２重に定義した時は紐づけが合っているか確認すること）
            ParamFormat paramFormat = new ParamFormat();
            var isSuccess = paramFormat.LoadFile(board.FileParamFormat);

            //取得失敗時
            if (!isSuccess)
            {
                return null;
            }

            return paramFormat.Category;
        }
        #endregion

        #region プロジェクトのデータマネージャ
        /// <summary>
        /// The value "-" stands for no project loaded and is what CheckProject compares against.
        /// </summary>
        public string ProjectFilePath = "-";

        /// <summary>
        /// プロジェクトが読み込まれているか
        /// </summary>
        /// <returns></returns>
        public bool CheckProject()
        {
            if (ProjectFilePath == "-")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// プロジェクト情報の初期化
        /// </summary>
        public bool InitProject()
        {
            // Clears all axes and always reports true; ProjectFilePath is left as it is.
            return InitMotorManage();
        }

        /// <summary>
        /// プロジェクトファイルを読み込む
        /// </summary>
        /// <remarks>
        /// ファイル名は外部関数で取得して入力として与える
        /// </remarks>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool LoadProject(string fileName)
        {
            var pj = new ProjectParam();
            // The file is read before anything is cleared, so a read failure returns false with
            // the current axes intact.
            var isFill = pj.LoadProject(fileName);

            //ファイル取得失敗時(バージョン変更等が必要）
            if (!isFill)
            {
                return false;
            }

            // From here on the existing axes are gone. If an AddMotor call below fails, the method
            // returns false with only the axes before it loaded.
            InitMotorManage();

            for (int i = 0; i < pj.AxisParam.Count; i++)
            {
                var item = pj.AxisParam[i];

                // Each saved axis is rebuilt from the current definition files. Addresses missing
                // from the project file keep their definition defaults, and saved ones override
                // them below.
                isFill = AddMotor(item.MotorName,
                                  item.BoardName,
                                  item.SlaveAddress,
                                  item.ShowName,
                                  item.MachineryType);

                //ファイル内容取得失敗時(バージョン変更等が必要）
                if (!isFill)
                {
                    return false;
                }


                // AddMotor appends, so the last MotorInfo entry is the axis just added. A saved
                // address that the current format lacks makes the indexer throw.
                var mpInfo = this.MotorInfo[this.MotorInfo.Count - 1];
                foreach (var data in item.MotorParam)
                {
                    mpInfo[data.Address].SetDataFixed(data.Data);
                }

                // The saved table object replaces the default one wholesale, including its
                // RecordNum.
                this.IoTableInfo[this.IoTableInfo.Count - 1] = item.IoTable;
            }

            return true;
        }

        /// <summary>
        /// プロジェクトファイルに保存
        /// </summary>
        /// <remarks>
        /// PC側で書き換えたプロジェクト全体情報を更新
        /// </remarks>
        public bool SaveProject(string fileName)
        {
            // Copies each axis by index from the three parallel lists. Parameter values become
            // address-and-data pairs in ascending address order, because SortedList enumerates
            // sorted by key.
            var spf = new ProjectParam();

            //ファイルは初期化
            spf.AxisParam = new List<ProjectAxisParam>();

            //情報を書き換える
            for (int i = 0; i < this.AxisInfo.Count; i++)
            {
                //AxisInfo
                var sa = new ProjectAxisParam()
                {
                    SlaveAddress = this.AxisInfo[i].SlaveAddress,
                    ShowName = this.AxisInfo[i].ShowName,
                    MotorName = this.AxisInfo[i].MotorName,
                    BoardName = this.AxisInfo[i].BoardName,
                    FormatType = this.AxisInfo[i].FormatType,
                    MachineryType = this.AxisInfo[i].MachineryType,
                    MotorParam = new List<ProjectMotorParam>(),
                    IoTable = new IoTableFile()
                };

                //MotorInfo
                foreach (var item in this.MotorInfo[i])
                {
                    sa.MotorParam.Add(new ProjectMotorParam()
                    {
                        Address = item.Key,
                        Data = item.Value.Data
                    });
                }

                //IOTable
                sa.IoTable.RecordNum = this.IoTableInfo[i].RecordNum;
                // The row list is shared by reference with IoTableInfo, not copied; only RecordNum
                // is copied as a value.
                sa.IoTable.Data = this.IoTableInfo[i].Data;

                //追加
                spf.AxisParam.Add(sa);
            }

            //ファイル書込み
            return spf.SaveProject(fileName);
        }
        #endregion
        #region 一律で与えられる周辺情報のデータマネージャ
        /// <summary>
        /// 特殊機能（機種依存）情報をロード
        /// </summary>
        /// <remarks>
        /// ファイルは出荷前に作成されるもの
        /// Specialはプログラム内部（厳密にはドライバボード）で取得できる情報
        /// </remarks>
        /// <param name="axis"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public SpecialDataFormat SpecialData_LoadFormat(int axis, int id)
        {
            //ボード情報ファイルを取得する
            var board = Lineup_GetBoardInfo(this.AxisInfo[axis].BoardName);
            // Resolves the board lineup entry by the axis's board name, then reads the board data
            // through LineupBoard to find the format file for the requested id.
            if (board == null)
            {
                return null;
            }

            var briefBoard = LineupBoard.ReadBoardParam(board.FileBoard);
            if(briefBoard == null)
            {
                return null;
            }

            string fileName;
            // Only ids 1, 2, 3, 4 and 10 have a format file; any other id is logged and returns
            // null.
            switch (id)
            {
                case 1:
                    fileName = briefBoard.FileSp01Format;
                    break;

                case 2:
                    fileName = briefBoard.FileSp02Format;
                    break;

                case 3:
                    fileName = briefBoard.FileSp03Format;
                    break;

                case 4:
                    fileName = briefBoard.FileSp04Format;
                    break;

                case 10:
                    fileName = briefBoard.FileSp10Format;
                    break;

                default:
                    var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    log.Error("case文の異常");
                    return null;
            }
            
            var result = new SpecialDataFormat();
            // LoadFile returns nothing and logs its own failures, so a failed read still returns
            // this object, with Location left null.
            result.LoadFile(fileName);

            return result;
        }


        /// <summary>
        /// 初期化ファイルを取得
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public string SpecialData_GetInitFile(int axis, int id)
        {
            //モータ情報ファイルを取得する
            var motor= Lineup_GetMotorInfo(this.AxisInfo[axis].MotorName);

            // Only ids 1 and 2 map to a motor file path; other ids are logged and return null.
            string fileName;
            switch (id)
            {
                case 1:
                    fileName = motor.FileSp01Path;
                    break;

                case 2:
                    fileName = motor.FileSp02Path;
                    break;

                default:
                    var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    log.Error("case文の異常");
                    return null;
            }
            
            return fileName;
        }
        #endregion
    }

    /// <summary>
    /// Pairs an axis list index with its display label for the collection built by GetAxisItems.
    /// </summary>
    public class ParamManage_AxisItem
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }
}
