/*
 * Keeps a second, separate list of on-screen error entries, each an occurrence label and a
 * message, and handles error checking and error reset across the configured axes through
 * CommManage. addCurrentAlerm turns a slave address and an error ID into an entry. ErrorCheckAxis
 * asks the driver for its error, emergency-stops a busy motor and appends the error history.
 * AllMotorErrorReset stops busy axes for up to five passes before resetting each one. A null
 * CurrentAlermInfo stands for no errors shown, which AfterExecErrorCheck and ClearAllCurrentAlerm
 * rely on.
 */
using MotorSupport.Comm;
using System.Windows;
using System.Threading.Tasks;
using MotorSupport.Param;
using log4net;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

namespace MotorSupport.Common { 
    class AlermManage
    {
        private static readonly AlermManage _instance = new AlermManage();

        public class ErrorList
        {
            public int ErrId { get; set; }
            public string ErrContents { get; set; }
        }

        private readonly static ParamManage _paramManage = ParamManage.GetInstance();
        /// <summary>
        /// Message lookup by ID, numbered separately from AlarmManage's dictionary. This class uses
        /// 101 for a closed port or a failed reset and 102 for a failed command. IDs without an
        /// entry are logged by addCurrentAlerm and not listed.
        /// </summary>
        private readonly ObservableCollection<ErrorList> _errorList = new ObservableCollection<ErrorList>()
                                        {
                                            new ErrorList {ErrId = 1, ErrContents = "原点復帰エラー"},
                                            new ErrorList {ErrId = 2, ErrContents = "位置決め完了異常"},
                                            new ErrorList {ErrId = 3, ErrContents = "位置偏差過大"},
                                            new ErrorList {ErrId = 4, ErrContents = "I/O指令時のテーブル異常"},
                                            new ErrorList {ErrId = 5, ErrContents = "オーバートラベルエラー"},
                                            new ErrorList {ErrId = 6, ErrContents = "オーバーロード"},
                                            new ErrorList {ErrId = 7, ErrContents = "回生電圧アラーム"},
                                            new ErrorList {ErrId = 8, ErrContents = "速度過大"},
                                            new ErrorList {ErrId = 9, ErrContents = "電圧低下"},
                                            new ErrorList {ErrId = 10, ErrContents = "フラッシュメモリ値異常"},
                                            new ErrorList {ErrId = 12, ErrContents = "ドライバ温度異常"},
                                            new ErrorList {ErrId = 13, ErrContents = "過電圧"},
                                            new ErrorList {ErrId = 14, ErrContents = "レゾルバ異常"},
                                            new ErrorList {ErrId = 15, ErrContents = "過電流"},
                                            new ErrorList {ErrId = 101, ErrContents = "COMポート未接続"},
                                            new ErrorList {ErrId = 102, ErrContents = "通信エラー"}
                                        };
        /// <summary>
        /// Null until the first addCurrentAlerm and set back to null by ClearAllCurrentAlerm, so
        /// GetCurrentAlermList can return null.
        /// </summary>
        public ObservableCollection<AlermErrorInfo> CurrentAlermInfo = null;

        private AlermManage()
        {
        }
        public static AlermManage GetInstance()
        {
            return _instance;
        }

        //エラー追加
        public void addCurrentAlerm(int slaveAddress, int error_id)
        {
            string occurStr;
            string contentsStr;

            // The collection is created before the ID is checked. Even an unknown ID therefore
            // leaves CurrentAlermInfo non-null, which makes AfterExecErrorCheck return true.
            if (CurrentAlermInfo == null)
            {
                CurrentAlermInfo = new ObservableCollection<AlermErrorInfo>();
            }

            //エラー発生軸
            if (slaveAddress == -1)
            {
                // -1 marks an error not tied to an axis, such as the port check.
                occurStr = "通信";
            }
            else
            {
                // Other addresses are looked up by SlaveAddress, not by axis index: address 3 on
                // an axis shown as X gives X(#3). Entries are not deduplicated, so the same error
                // can appear more than once.
                AxisParam param = _paramManage.AxisInfo.Find(a => a.SlaveAddress == slaveAddress);
                occurStr = param.ShowName + "(#" + param.SlaveAddress + ")";
            }

            //エラー内容
            ErrorList errorItem = _errorList.Where(a => a.ErrId == error_id).FirstOrDefault();
            if (errorItem != null)
            {
                contentsStr = errorItem.ErrContents;

                CurrentAlermInfo.Add(
                new AlermErrorInfo()
                {
                    Occur = occurStr,
                    Contents = contentsStr
                });
            }
            else
            {
                ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                log.Error("内部エラー。error_id異常。");
            }
        }

        // 表示メッセージのクリア
        public void ClearAllCurrentAlerm()
        {
            // Sets the list to null rather than emptying it, so AfterExecErrorCheck checks the
            // drivers again on its next call.
            CurrentAlermInfo = null;
        }

        // 現在のアラームを一覧取得
        public ObservableCollection<AlermErrorInfo> GetCurrentAlermList()
        {
            return CurrentAlermInfo;
        }

        // 全軸保留したモータをリセットする
        public async void AllMotorErrorReset()
        {
            // As async void, this cannot be awaited: callers regain control at the first delay,
            // and results arrive only through the list and the window.
            bool allReady = true;
            bool hasResetError = false;
            var commManage = CommManage.GetInstance();
            var windowManage = WindowManage.GetInstance();

            //COMポート接続チェック
            if (!commManage.IsOpen())
            {
                addCurrentAlerm(-1, 101);//通信ポートエラー追加
                windowManage.MainWindow_ShowAlerm();

                return; //エラーになる場合は、以降の処理が実行されない考慮
            }

            //BUSY解除待ちループ
            for (int busyCheckLoop = 0; busyCheckLoop < 5; busyCheckLoop++)
            {
                // Each pass starts as ready and is marked not ready only by a busy axis. An axis
                // whose busy check fails counts as ready but sets hasResetError. At most five
                // passes run, each followed by a 50 ms wait, about 250 ms in all.
                allReady = true;

                for (int axis = 0; axis < _paramManage.AxisInfo.Count; axis++)
                {
                    AxisParam axisParam = _paramManage.AxisInfo[axis];
                    int slaveAddress = axisParam.SlaveAddress;
                    bool busy;

                    // BUSYチェック
                    CommManage_Result result = commManage.CheckBusy(axis, out busy);
                    if (result != CommManage_Result.Success)
                    {
                        // CheckBusy and the stop and reset calls take the axis index, while the
                        // entries use the slave address.
                        addCurrentAlerm(slaveAddress, 102);
                        hasResetError = true;
                        continue; //次のAxisへ
                    }

                    // BUSY-ONの場合は非常停止する
                    if (busy)
                    {
                        allReady = false;

                        // The emergency stop is sent again on every pass in which the axis is
                        // still busy.
                        result = commManage.EmergencyStopMotor(axis);
                        if (result != CommManage_Result.Success)
                        {
                            addCurrentAlerm(slaveAddress, 102);
                            hasResetError = true;
                        }
                    }
                }

                await Task.Delay(50); //バスの状態回復のために、50ms待つ

                // 終了判断
                if (allReady)
                {
                    break; // ループ脱出
                }
            }

            // エラーリセット処理
            if (!allReady)
            {
                // After five busy passes the reset is abandoned with only a log entry, and errors
                // collected so far are neither shown nor cleared.
                ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error("内部エラー。BUSY解除できずエラーリセット不可能。");
                return;
            }
            else
            {
                for (int axis = 0; axis < _paramManage.AxisInfo.Count; axis++)
                {
                    // Every axis is reset even if an earlier one fails, so all failures are
                    // collected before the window is shown.
                    CommManage_Result result = commManage.ErrorReset(axis);
                    if (result != CommManage_Result.Success)
                    {
                        // A failed reset is recorded as 101 with no axis.
                        addCurrentAlerm(-1, 101);
                        hasResetError = true;
                    }
                }
            }

            //クリアログでエラーメッセージ更新
            if (hasResetError)
            {
                windowManage.MainWindow_ShowAlerm();
                return;
            }
            // Only when neither the busy passes nor the resets failed is the list dropped.
            ClearAllCurrentAlerm();
        }

        /// <summary>
        /// モータの実行コマンドエラーチェック
        /// </summary>
        /// <param name="axis">引数に応じて挙動を変更
        ///  － 0以上 ： 指定軸のみに対してエラーチェック
        ///  － 0より小さい値 ： 全軸に対してエラーチェック
        /// </param>
        /// <returns>True:エラーあり/False:エラーなし</returns>
        public bool ExecErrorCheck(int axis)
        {
            CommManage commManage = CommManage.GetInstance();

            // 全軸に対してチェック
            if (axis < 0)
            {
                // Every selected axis is checked even after an error is found, so each adds its
                // own entries.
                bool isExistError = false;
                for (int axisNo = 0; axisNo < _paramManage.AxisInfo.Count; axisNo++)
                {
                    AxisParam axisParam = _paramManage.AxisInfo[axisNo];

                    // Only axes whose MotorInfo[i][2].Data equals 1 are checked, and the others
                    // count as error-free.
                    if (_paramManage.MotorInfo[axisNo][2].Data == 1)
                    {
                        if (ErrorCheckAxis(axisNo))
                        {
                            isExistError = true;
                        }
                    }
                }

                return isExistError;
            }

            // 指定軸のみのチェック
            else
            {
                // A non-negative axis is used directly as an index, so it must be below
                // AxisInfo.Count.
                AxisParam axisParam = _paramManage.AxisInfo[axis];

                if (_paramManage.MotorInfo[axis][2].Data == 1)
                {
                    if (ErrorCheckAxis(axis))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// 全軸のエラーチェック処理（動作開始時以外：原点復帰、JOG動作、エラーリセット）
        /// </summary>
        /// <returns>True:エラーあり/False:エラーなし</returns>
        public bool AfterExecErrorCheck()
        {
            bool IsExistErrors = false;

            //すでに表示しているエラーリストが存在する場合は、処理をスキップ
            if (CurrentAlermInfo != null)
            {
                // Any existing list, even an empty one, counts as an error and skips the driver
                // reads.
                return true;
            }

            // 全軸に対してチェック
            for (int axis = 0; axis < _paramManage.AxisInfo.Count; axis++)
            {
                AxisParam axisParam = _paramManage.AxisInfo[axis];
                int slaveAddress = axisParam.SlaveAddress;

                if (_paramManage.MotorInfo[axis][2].Data == 1)
                {
                    if (ErrorCheckAxis(axis))
                    {
                        IsExistErrors = true;
                    }
                }
            }

            return IsExistErrors;
        }

        /// <summary>
        /// 指定軸のエラーチェック処理
        /// </summary>
        /// <param name="axis">操作対象軸</param>
        /// <returns>True: エラーあり/False: エラーなし</returns>
        public bool ErrorCheckAxis(int axis)
        {
            bool hasError = false;
            CommManage commManage = CommManage.GetInstance();

            AxisParam axisParam = _paramManage.AxisInfo[axis];
            int slaveAddress = axisParam.SlaveAddress;
            int alermCode;
            string errorMessage;

            // エラーエントリチェック
            if (commManage.CheckErrorInfo(axis, out alermCode, out errorMessage))
            {
                // Everything in this block runs only when CheckErrorInfo reports an error.
                // Otherwise nothing is added and false is returned.
                hasError = true;

                // The reported code goes in first, ahead of any busy-check or history entries.
                addCurrentAlerm(slaveAddress, alermCode);

                bool busy;
                // BUSYチェック
                CommManage_Result result = commManage.CheckBusy(axis, out busy);
                // A failed busy check adds 102 and skips the stop, and a busy axis is
                // emergency-stopped.
                if (result != CommManage_Result.Success)
                {
                    hasError = true;
                    addCurrentAlerm(slaveAddress, 102);
                }
                // BUSY-ONの場合は非常停止する
                else if (busy)
                {
                    result = commManage.EmergencyStopMotor(axis);
                    if (result != CommManage_Result.Success)
                    {
                        hasError = true;
                        addCurrentAlerm(slaveAddress, 102);
                    }
                }

                // エラー履歴の読込と、エラー内容をエラーリストへ格納
                List<int> errorHistory = commManage.GetErrorHistory(axis);
                // A null history adds nothing. Otherwise a negative value marks a failed read and
                // becomes 102, a positive value is added as its own code, and 0 is skipped: [5, 0,
                // -1] adds 5 and then 102.
                if (errorHistory != null)
                {
                    foreach (int alerm_code in errorHistory)
                    {
                        // 連続領域の読み出しに失敗した場合の分岐処理
                        if (alerm_code < 0)
                        {
                            addCurrentAlerm(slaveAddress, 102);
                        }
                        else if (alerm_code > 0)
                        {
                            addCurrentAlerm(slaveAddress, alerm_code);
                        }
                    }
                }
            }

            return hasError;
        }

    }

    //メッセージボックス用
    public class AlermErrorInfo
    {
        /// <summary>
        /// Occur holds the axis label or the communication label from addCurrentAlerm, and Contents
        /// holds the text from _errorList.
        /// </summary>
        public string Occur { get; set; }
        public string Contents { get; set; }
    }
}
