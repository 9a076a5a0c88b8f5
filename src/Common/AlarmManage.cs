/*
 * Runs the checks around a motor drive action. It collects alarms as (ID, axis) pairs in one list
 * on a single shared instance and switches the main window's alarm display. Check_ActionBefore
 * clears the list, then reads driver registers through CommManage in up to three stages: basic
 * state, control mode and servo output. It stops at the first failure, which adds an alarm and
 * calls AlarmEndSequence to read each alarmed axis's history and show the window. Check_ActionRun
 * turns a read code into a list entry and decides whether driving may go on, and Make_AlarmMsg
 * builds display rows. Entries persist until the next Check_ActionBefore, so Check_ActionAfter
 * reports whatever was added in between.
 */
#pragma warning disable CA1416

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using log4net;
using MotorSupport.Comm;
using MotorSupport.Param;

namespace MotorSupport.Common;

public class AlarmManage
{
    /// <summary>
    /// Sole instance, reached through GetInstance. The private constructor prevents other
    /// instances, so every caller shares one alarm list.
    /// </summary>
    private static readonly AlarmManage _instance = new();

    /// <summary>
    /// Category names indexed by AlarmDictionaryProperty.Category, so their order must match the
    /// numbers used in _alarmDictionary. Check_ActionRun treats category 0 as the only one that
    /// still lets driving continue.
    /// </summary>
    private static readonly List<string> _alarmCategory = new() { "アラーム", "エラー", "ドライバ状態", "ツール" };

    /// <summary>
    /// Known alarm IDs. Codes 1 to 15 cover the values ReadHistory can produce with its modulo 16,
    /// except 11, which has no entry and is logged by Check_ActionRun. 101 to 104 come from state
    /// checks in Check_ActionBefore, and 201, 202 and 210 are tool-side errors. Every ID placed in
    /// _alarmList must be a key here, because Make_AlarmMsg indexes this dictionary without
    /// checking and would throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<int, AlarmDictionaryProperty> _alarmDictionary = new()
    {
        [1] = new AlarmDictionaryProperty { Name = "原点復帰異常", Category = 0 },
        [2] = new AlarmDictionaryProperty { Name = "位置決め完了異常", Category = 0 },
        [3] = new AlarmDictionaryProperty { Name = "位置偏差過大", Category = 0 },
        [4] = new AlarmDictionaryProperty { Name = "I/O指令パラメータ異常", Category = 0 },
        [5] = new AlarmDictionaryProperty { Name = "オーバートラベル", Category = 0 },
        [6] = new AlarmDictionaryProperty { Name = "オーバーロード", Category = 0 },
        [7] = new AlarmDictionaryProperty { Name = "回生電圧アラーム", Category = 0 },
        [8] = new AlarmDictionaryProperty { Name = "速度過大エラー", Category = 1 },
        [9] = new AlarmDictionaryProperty { Name = "電圧低下エラー", Category = 1 },
        [10] = new AlarmDictionaryProperty { Name = "フラッシュメモリエラー", Category = 1 },
        [12] = new AlarmDictionaryProperty { Name = "ドライバ温度エラー", Category = 1 },
        [13] = new AlarmDictionaryProperty { Name = "過電圧エラー", Category = 1 },
        [14] = new AlarmDictionaryProperty { Name = "レゾルバエラー", Category = 1 },
        [15] = new AlarmDictionaryProperty { Name = "過電流エラー", Category = 1 },
        [101] = new AlarmDictionaryProperty { Name = "モード不一致", Category = 2 },
        [102] = new AlarmDictionaryProperty { Name = "サーボON不可", Category = 2 },
        [103] = new AlarmDictionaryProperty { Name = "サーボOFF不可", Category = 2 },
        [104] = new AlarmDictionaryProperty { Name = "すでに運転中", Category = 2 },
        [201] = new AlarmDictionaryProperty { Name = "COMポートエラー", Category = 3 },
        [202] = new AlarmDictionaryProperty { Name = "通信エラー", Category = 3 },
        [210] = new AlarmDictionaryProperty { Name = "プロジェクトファイル異常", Category = 3 }
    };

    /// <summary>
    /// Current alarms, holding at most one entry per (ID, axis) pair because AlarmAdd drops
    /// duplicates. It is emptied only by Check_ActionBefore and trimmed by CustomErrorCancel.
    /// </summary>
    private readonly List<AlarmListProperty> _alarmList = new();

    // コンストラクタ
    private AlarmManage()
    {
    }

    public static AlarmManage GetInstance()
    {
        return _instance;
    }

    /// <summary>
    ///     駆動アクション実行前チェック（エラー有無でMessageBoxを自動表示する）
    /// </summary>
    /// <param name="axis">対象軸(指定軸数以上の場合、全軸対象となる)</param>
    /// <param name="checkBasic">基本チェック</param>
    /// <param name="checkMode">制御モードチェック</param>
    /// <param name="checkServo">サーボONチェック</param>
    /// <returns>チェック結果 真:OK 偽:NG</returns>
    public bool Check_ActionBefore(int axis,
        AlarmManage_CheckBasic checkBasic, AlarmManage_CheckMode checkMode, AlarmManage_CheckServo checkServo)
    {
        var comm = CommManage.GetInstance();

        // Starting from an empty list means the later AlarmEndSequence and Check_ActionAfter see
        // only alarms raised by this check and whatever follows it.
        AlarmClear(); // アラームリストをクリアする
        // Passes false to the window's alarm update, the same value Check_ActionAfter uses when no
        // alarm remains.
        ShowAlarm(false); // アラーム表示をする

        // 通信ポート情報確認
        if (!comm.IsOpen())
        {
            // With a closed port no register is read. AlarmEndSequence then calls ReadHistory,
            // which finds the port still closed and tries to add 201 again, a duplicate that
            // AlarmAdd ignores.
            AlarmAdd(axis, 201); // COMポートエラー
            AlarmEndSequence(); // エラー終了操作
            return false;
        }

        // 基本チェック
        switch (checkBasic)
        {
            case AlarmManage_CheckBasic.Non:
                break;
            case AlarmManage_CheckBasic.Servo:
                // When the servo is already reported on, the alarm register is not read and this
                // stage passes.
                if (comm.GetServoStatus(axis))
                {
                    break;
                }

                CommManage_RwParameter[] parameters_basicServo =
                {
                    new() { Axis = axis, Address = 1004 } // 異常警報
                };

                // The value read from 1004 is treated as an alarm ID and judged by
                // Check_ActionRun.
                var result_basicServo = comm.CommandRead(parameters_basicServo, null, true);
                if (result_basicServo != CommManage_Result.Success)
                {
                    AlarmAdd(axis, 202); // 通信エラー
                    AlarmEndSequence(); // エラー終了操作
                    return false;
                }

                // A category 0 code is recorded but still passes. A code of any other category, or
                // an ID missing from the dictionary, fails this stage.
                if (!Check_ActionRun(axis, (int)parameters_basicServo[0].Data))
                {
                    AlarmEndSequence(); // エラー終了操作
                    return false;
                }

                break;
            case AlarmManage_CheckBasic.Ready:
                // Both registers go out in one CommandRead. Index 0 is 1002 and index 1 is 1004,
                // so the indexes used below must follow this array order.
                CommManage_RwParameter[] parameters_basicReady =
                {
                    new() { Axis = axis, Address = 1002 }, // サーボON
                    new() { Axis = axis, Address = 1004 } // 異常警報
                };

                var result_basicReady = comm.CommandRead(parameters_basicReady, null, true);
                if (result_basicReady != CommManage_Result.Success)
                {
                    AlarmAdd(axis, 202); // 通信エラー
                    AlarmEndSequence(); // エラー終了操作
                    return false;
                }

                // The alarm code is checked before the running state, so an axis that is both
                // alarmed and running reports its alarm rather than 104.
                if (!Check_ActionRun(axis, (int)parameters_basicReady[1].Data))
                {
                    AlarmEndSequence(); // エラー終了操作
                    return false;
                }

                // Any nonzero value at 1002 counts as running and blocks the action.
                if (parameters_basicReady[0].Data != 0)
                {
                    AlarmAdd(axis, 104); // すでに運転中
                    AlarmEndSequence(); // エラー終了操作
                    return false;
                }

                break;
            case AlarmManage_CheckBasic.Alarm:
                CommManage_RwParameter[] parameters_basicAlarm =
                {
                    new() { Axis = axis, Address = 1004 } // 異常警報
                };

                var result_basicAlarm = comm.CommandRead(parameters_basicAlarm, null, true);
                if (result_basicAlarm != CommManage_Result.Success)
                {
                    AlarmAdd(axis, 202); // 通信エラー
                    AlarmEndSequence(); // エラー終了操作
                    return false;
                }

                if (!Check_ActionRun(axis, (int)parameters_basicAlarm[0].Data))
                {
                    AlarmEndSequence(); // エラー終了操作
                    return false;
                }

                break;
            // Auto adjustment needs no basic read and goes straight on to the mode check.
            case AlarmManage_CheckBasic.AutoAdjustment:
                break;
            default:
                // An unhandled enum value is only logged: the method returns false without adding
                // an alarm or showing the window.
                var log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
                log.Error("case文の異常");
                return false; // @ERROR
        }

        // 制御モードチェック
        switch (checkMode)
        {
            case AlarmManage_CheckMode.Non:
                break;
            case AlarmManage_CheckMode.Position:
                // Register 2080 must read 0 and 2001 must equal CommManage_ModeControl.Position.
                // Either mismatch adds 101, and the 2080 check is made first.
                CommManage_RwParameter[] parametersPosition =
                {
                    new() { Axis = axis, Address = 2001 }, // ドライバ制御モード
                    new() { Axis = axis, Address = 2080 } // 絶対値エンコーダ選択
                };

                var resultPosition = comm.CommandRead(parametersPosition, null, true);
                if (resultPosition != CommManage_Result.Success)
                {
                    AlarmAdd(axis, 202); // 通信エラー
                    AlarmEndSequence(); // エラー終了操作
                    return false;
                }

                if (parametersPosition[1].Data != 0)
                {
                    AlarmAdd(axis, 101); // モード不一致
                    AlarmEndSequence(); // エラー終了操作
                    return false;
                }

                if (parametersPosition[0].Data != (int)CommManage_ModeControl.Position)
                {
                    AlarmAdd(axis, 101); // モード不一致
                    AlarmEndSequence(); // エラー終了操作
                    return false;
                }

                break;
            case AlarmManage_CheckMode.Speed:
                // Same two reads as the position case, but 2001 must equal
                // CommManage_ModeControl.Speed.
                CommManage_RwParameter[] parametersSpeed =
                {
                    new() { Axis = axis, Address = 2001 }, // ドライバ制御モード
                    new() { Axis = axis, Address = 2080 } // 絶対値エンコーダ選択
                };

                var resultSpeed = comm.CommandRead(parametersSpeed, null, true);
                if (resultSpeed != CommManage_Result.Success)
                {
                    AlarmAdd(axis, 202); // 通信エラー
                    AlarmEndSequence(); // エラー終了操作
                    return false;
                }

                if (parametersSpeed[1].Data != 0)
                {
                    AlarmAdd(axis, 101); // モード不一致
                    AlarmEndSequence(); // エラー終了操作
                    return false;
                }

                if (parametersSpeed[0].Data != (int)CommManage_ModeControl.Speed)
                {
                    AlarmAdd(axis, 101); // モード不一致
                    AlarmEndSequence(); // エラー終了操作
                    return false;
                }

                break;
            default:
                // Handled like the basic stage's default, after any basic-stage reads have already
                // run.
                var log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
                log.Error("case文の異常");
                return false; // @ERROR
        }

        // サーボONチェック
        switch (checkServo)
        {
            case AlarmManage_CheckServo.Non:
                break;
            case AlarmManage_CheckServo.ServoOn:
                // Register 2 must read exactly 1 here, and any other value adds 103.
                CommManage_RwParameter[] parametersServoOn =
                {
                    new() { Axis = axis, Address = 2 } // サーボ駆動出力
                };

                var resultServoOn = comm.CommandRead(parametersServoOn, null, true);
                if (resultServoOn != CommManage_Result.Success)
                {
                    AlarmAdd(axis, 202); // 通信エラー

                    AlarmEndSequence(); // エラー終了操作
                    return false;
                }

                if (parametersServoOn[0].Data != 1)
                {
                    AlarmAdd(axis, 103); // サーボOFF不可
                    AlarmEndSequence(); // エラー終了操作
                    return false;
                }

                break;
            case AlarmManage_CheckServo.ServoOff:
                // Register 2 must read exactly 0 here, and any nonzero value adds 102.
                CommManage_RwParameter[] parametersServoOff =
                {
                    new() { Axis = axis, Address = 2 } // サーボ駆動出力
                };

                var resultServoOff = comm.CommandRead(parametersServoOff, null, true);
                if (resultServoOff != CommManage_Result.Success)
                {
                    AlarmAdd(axis, 202); // 通信エラー
                    AlarmEndSequence(); // エラー終了操作
                    return false;
                }

                if (parametersServoOff[0].Data != 0)
                {
                    AlarmAdd(axis, 102); // サーボON不可
                    AlarmEndSequence(); // エラー終了操作
                    return false;
                }

                break;
            default:
                var log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
                log.Error("case文の異常");
                return false; // @ERROR
        }

        // Reached only when every selected stage passed. Category 0 alarms recorded along the way
        // stay in the list, so a later Check_ActionAfter still sees them.
        return true;
    }

    /// <summary>
    ///     駆動アクション実行を自主チェックする（駆動アクション終了後）
    /// </summary>
    /// <returns>チェック結果 真:OK 偽:NG</returns>
    public bool Check_ActionAfter()
    {
        // An empty list means nothing was added since the last Check_ActionBefore, so the display
        // is refreshed with false and true is returned. Any entry, including a category 0 warning,
        // leads to AlarmEndSequence and false.
        if (!AlarmCheck())
        {
            ShowAlarm(false); // アラームウィンドウを非表示にする

            return true;
        }

        AlarmEndSequence(); // エラー終了操作
        return false;
    }

    /// <summary>
    ///     通信実行前チェック（通信ポートのみ確認する）
    /// </summary>
    /// <param name="axis">対象軸</param>
    /// <returns>チェック結果 真:OK 偽:NG</returns>
    public bool Check_CommBefore(int axis)
    {
        // With all three stages set to Non only the port check runs, but the alarm list is still
        // cleared first.
        return Check_ActionBefore(axis, AlarmManage_CheckBasic.Non, AlarmManage_CheckMode.Non,
            AlarmManage_CheckServo.Non);
    }

    /// <summary>
    /// Adds 202 without showing anything. The alarm surfaces at the next AlarmEndSequence or
    /// Check_ActionAfter, unless Check_ActionBefore clears it first.
    /// </summary>
    public void CommErrorAdd(int axis)
    {
        AlarmAdd(axis, 202); // 通信エラー
    }

    public void CommErrorSequence(int axis)
    {
        AlarmAdd(axis, 202); // 通信エラー
        AlarmEndSequence(); // エラー終了操作
    }

    /// <summary>
    /// id must be a key of _alarmDictionary, since Make_AlarmMsg looks every listed ID up by
    /// indexer.
    /// </summary>
    public void CustomErrorSequence(int axis, int id)
    {
        AlarmAdd(axis, id); // Custom
        AlarmEndSequence(); // エラー終了操作
    }

    /// <summary>
    /// Removes only the entry for this exact ID and axis, and the window is not refreshed here.
    /// </summary>
    public void CustomErrorCancel(int axis, int id)
    {
        AlarmCancel(axis, id); // Custom
    }

    /// <summary>
    /// Builds one row per list entry in list order. The ID is padded to at least three digits, so 5
    /// becomes E005 and 210 stays E210. Category and Item come from the dictionary, and the axis
    /// name comes from indexing GetAxisNames with the stored axis number.
    /// </summary>
    public ObservableCollection<AlarmManage_Msg> Make_AlarmMsg()
    {
        var axisConfigName = ParamManage.GetInstance().GetAxisNames();

        ObservableCollection<AlarmManage_Msg> objList = new();

        foreach (var alarm in _alarmList)
        {
            objList.Add(new AlarmManage_Msg
            {
                KeyNum = "E" + alarm.Id.ToString("d3"),
                Category = _alarmCategory[_alarmDictionary[alarm.Id].Category],
                Item = _alarmDictionary[alarm.Id].Name,
                Axis = axisConfigName[alarm.Axis]
            });
        }

        return objList;
    }

    /// <summary>
    ///     アラームリストにアラームIDを追加する
    /// </summary>
    /// <param name="id">アラームID</param>
    /// <returns>真:成功 偽:同一アラームIDがすでに登録済み</returns>
    private bool AlarmAdd(int axis, int id)
    {
        // Duplicates are judged on ID and axis together, so the same alarm on two axes gives two
        // entries. The return value tells Check_ActionRun whether a display refresh is needed.
        var result = _alarmList.Exists(x => x.Id == id && x.Axis == axis);

        // 未登録
        if (!result)
        {
            _alarmList.Add(new AlarmListProperty { Id = id, Axis = axis });
            return true;
        }

        // すでに登録済み
        return false;
    }

    /// <summary>
    ///     アラームリストからアラームIDを削除する
    /// </summary>
    /// <param name="id">アラームID</param>
    private void AlarmCancel(int axis, int id)
    {
        // Removes every matching entry and does nothing when none matches.
        _alarmList.RemoveAll(x => x.Id == id && x.Axis == axis);
    }

    /// <summary>
    ///     アラームリストをクリアする
    /// </summary>
    private void AlarmClear()
    {
        _alarmList.Clear();
    }

    /// <summary>
    ///     アラームリストにアラームがあるか確認する
    /// </summary>
    /// <returns>真:あり 偽:なし</returns>
    private bool AlarmCheck()
    {
        // 空判定
        if (_alarmList.Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    ///     アラームメッセージを表示する（表示切替）
    /// </summary>
    /// <param name="active">表示/非表示の状態</param>
    private void ShowAlarm(bool active)
    {
        // The flag is passed straight through. True comes only from AlarmEndSequence, and false
        // from every other caller.
        var windowManage = WindowManage.GetInstance();

        windowManage.MainWindow_UpdateAlarm(active); // アラームウィンドウを更新する
    }

    /// <summary>
    ///     エラー終了操作
    /// </summary>
    private void AlarmEndSequence()
    {
        // The axes are copied into an array before the loop because ReadHistory adds entries to
        // _alarmList while it runs. Those entries are for the same axis, so no axis is missed.
        var alarmAxis = GetAlarmAxis();

        foreach (var axis in alarmAxis)
        {
            ReadHistory(axis);
        }

        // Shown after all history reads, so the window follows the alarms ReadHistory added.
        ShowAlarm(true); // アラームウィンドウを表示する
    }

    private int[] GetAlarmAxis()
    {
        // Collects distinct axes in ascending order: entries on axes 2, 0 and 2 give [0, 2].
        List<int> axis = new();
        foreach (var alarm in _alarmList)
        {
            var result = axis.Exists(x => x == alarm.Axis);
            if (!result)
            {
                axis.Add(alarm.Axis);
            }
        }

        axis.Sort();

        return axis.ToArray();
    }


    /// <summary>
    ///     エラー履歴の取得と最新履歴のアラームIDリストへの登録
    /// </summary>
    /// <returns>真:成功 偽:失敗</returns>
    private bool ReadHistory(int axis)
    {
        var comm = CommManage.GetInstance();

        // 通信ポート情報確認
        if (!comm.IsOpen())
        {
            AlarmAdd(axis, 201); // COMポートエラー
            return false;
        }

        // Eight consecutive history words, 3010 to 3017, are fetched in one request and walked in
        // this order.
        CommManage_RwParameter[] parameters =
        {
            new() { Axis = axis, Address = 3010 }, // Alarm Historyの読み取り
            new() { Axis = axis, Address = 3011 }, // Alarm Historyの読み取り
            new() { Axis = axis, Address = 3012 }, // Alarm Historyの読み取り
            new() { Axis = axis, Address = 3013 }, // Alarm Historyの読み取り
            new() { Axis = axis, Address = 3014 }, // Alarm Historyの読み取り
            new() { Axis = axis, Address = 3015 }, // Alarm Historyの読み取り
            new() { Axis = axis, Address = 3016 }, // Alarm Historyの読み取り
            new() { Axis = axis, Address = 3017 } // Alarm Historyの読み取り
        };

        var result = comm.CommandRead(parameters, null, true); // ※ReadOnlyは「アラームあり」でエラーになる
        if (result != CommManage_Result.Success)
        {
            AlarmAdd(axis, 202); // 通信エラー
            return false;
        }


        foreach (var p in parameters)
        {
            // The walk stops at the first zero word, so nonzero words placed after a zero are not
            // examined.
            if (p.Data == 0)
            {
                break; // 履歴なし
            }

            // Only the remainder modulo 16 is kept: a word of 37 gives 37 % 16 = 5, so alarm 5 is
            // added. For non-negative words the result is 0 to 15; 0 adds nothing and 11 is logged
            // as unknown. The return value is ignored because the history only fills the list.
            var errCode = (int)p.Data % 16;
            Check_ActionRun(axis, errCode); // エラー分岐
        }

        return true;
    }

    /// <summary>
    ///     読みだしたアラームIDから駆動アクションの実行可否を判定する
    /// </summary>
    /// <param name="axis">対象軸(指定軸数以上の場合、全軸対象となる)</param>
    /// <param name="alarmId">読みだしたアラームID</param>
    /// <returns>チェック結果 真:駆動アクション可能 偽:駆動アクション不可</returns>
    public bool Check_ActionRun(int axis, int alarmId)
    {
        // 通常時の場合
        if (alarmId == 0)
        {
            // A code of 0 means no alarm, which is why 0 has no dictionary entry.
            return true;
        }

        if (!_alarmDictionary.ContainsKey(alarmId))
        {
            // An unknown ID is logged and treated as blocking, and no entry is added to the list.
            var log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
            log.Error("存在しないアラームID : " + alarmId);

            return false; // @ERROR
        }

        // アラーム有りの場合
        var addAction = AlarmAdd(axis, alarmId);
        if (addAction)
        {
            // The display is refreshed only for a new entry, so a repeated ID and axis changes
            // nothing on screen.
            ShowAlarm(false); // アラームウィンドウを更新する
        }

        // Category 0 alarms are recorded but let the action go ahead, while every other category
        // blocks it.
        if (_alarmDictionary[alarmId].Category == 0)
        {
            // 警告アラーム
            return true;
        }

        // ドライブ警報信号=1となる警告アラーム
        return false;
    }

    private class AlarmDictionaryProperty
    {
        public string Name;
        public int Category; // AlarmCategory[]
    }

    /// <summary>
    /// One alarm occurrence. Axis is the number passed to the checks, later used to index the axis
    /// names in Make_AlarmMsg.
    /// </summary>
    private class AlarmListProperty
    {
        public int Id;
        public int Axis;
    }
}

/// <summary>
/// Display row built by Make_AlarmMsg, with every field already formatted as text.
/// </summary>
public class AlarmManage_Msg
{
    public string KeyNum { get; set; }
    public string Category { get; set; }
    public string Item { get; set; }
    public string Axis { get; set; }
}
