/*
 * Runs the initial-setup write for a new motor axis on a background task and exposes message,
 * icon, progress and button state for binding. The constructor shows the initial state and starts
 * MotorSequence_Task. That task adds the motor from the model data, checks that address 2 reads
 * zero and writes extra settings. It then clears fail-safe if set, writes product and motor
 * parameters, writes flash, resets the driver, optionally runs auto adjustment, confirms the
 * reset, and finally updates and saves the project. A failed or cancelled step resets the driver,
 * removes the added axis and shows an end state. Cancel sets a flag that the task reads between
 * steps and aborts the running command.
 */
using log4net;
using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.Param;
using MotorSupport.ViewModel;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MotorSupport.MotorConfig
{
    public class MotorConfigWriteProgressVM : ViewModelBase
    {
        /// <summary>
        /// Pause in milliseconds after each progress update. A full run sleeps 12 times, or 16 with
        /// auto adjustment, adding at least 0.6 or 0.8 seconds.
        /// </summary>
        private static readonly int WaitTime = 50;

        // 書き込み中の表示が変わるタイミング
        private enum MotorConfigWrite_ShowPattern
        {
            Initilize,
            ParamWrite,
            ParamWriteError,
            AutoAdjustment,
            AutoAdujstmentError,
            Cancel,
            AllSuccess,
        }

        private string _writeMsg = "";
        public string WriteMsg
        {
            get { return _writeMsg; }
            private set { SetProperty(ref _writeMsg, value); }
        }

        /// <summary>
        /// Resource path for the status icon: Caution while idle or running, and Quit for every end
        /// state (error, cancel or success).
        /// </summary>
        private string _imageSource = "";
        public string ImageSource
        {
            get { return _imageSource; }
            private set { SetProperty(ref _imageSource, value); }
        }

        private int _writeProgress = 0;
        /// <summary>
        /// Percent from 0 to 100, raised by 5 after each finished step. It is never lowered, so
        /// after a failure the bar stays where the sequence stopped.
        /// </summary>
        public int WriteProgress
        {
            get { return _writeProgress; }
            private set { SetProperty(ref _writeProgress, value); }
        }

        private string _writeGuide = "";
        public string WriteGuide
        {
            get { return _writeGuide; }
            private set { SetProperty(ref _writeGuide, value); }
        }

        /// <summary>
        /// Set only in the AllSuccess branch, so it stays false for any error or cancel.
        /// </summary>
        private bool _writeSuccess = false;
        public bool WriteSuccess
        {
            get { return _writeSuccess; }
            private set { SetProperty(ref _writeSuccess, value); }
        }

        // ボタンタイプ
        private enum MotorConfigWrite_ShowBotton
        {
            Disable,
            Cancel,
            Close,
        }

        /// <summary>
        /// Both flags are changed only through ShowButton, which never enables Cancel and Close
        /// together.
        /// </summary>
        private bool _buttonCancel_IsEnable = false;
        public bool ButtonCancel_IsEnable
        {
            get { return _buttonCancel_IsEnable; }
            private set { SetProperty(ref _buttonCancel_IsEnable, value); }
        }
        private bool _buttonClose_IsEnable = false;
        public bool ButtonClose_IsEnable
        {
            get { return _buttonClose_IsEnable; }
            private set { SetProperty(ref _buttonClose_IsEnable, value); }
        }
        /// <summary>
        /// Bound to the cancel button. It only raises the flag and aborts the current command; the
        /// task stops at its next check.
        /// </summary>
        public ICommand Buttom_Cancel { get; private set; }



        // 処理中にモデル層から出される値
        private int _axisTarget = -1;
        /// <summary>
        /// Once set, this flag is never cleared, so every later CheckSequenceStop returns true and
        /// every later ShowStatus shows the Cancel state.
        /// </summary>
        private bool _sequenceCancel = false;
        /// <summary>
        /// Shared singleton used for reads, driver resets and aborting a running command.
        /// </summary>
        private readonly CommManage _commManage = CommManage.GetInstance();

        // 極の除外処理の記録用配列
        private readonly List<CommManage_RwParameter> _bitRw = new List<CommManage_RwParameter>();

        public MotorConfigWriteProgressVM()
        {
            // ボタンにバインドするコマンド
            Buttom_Cancel = CreateCommand((v) => MotorSequence_Cancel());

            // 画面の初期化
            ShowStatus(MotorConfigWrite_ShowPattern.Initilize, CommManage_Result.Success);
            // The sequence starts right after this on a pool thread. The constructor returns
            // without waiting, so all later property changes come from that thread.
            ShowStatus_Progress(0);

            // 非同期シーケンス
            Task.Run(() => MotorSequence_Task());
        }

        // 初期設定 キャンセル
        private void MotorSequence_Cancel()
        {
            // The flag is set before the abort, so when the aborted command returns a failure,
            // CheckSequenceStop and ShowStatus already see the cancel.
            _sequenceCancel = true;

            _commManage.CommandActionCancel();
        }

        // 初期設定一式を実行する関数
        private void MotorSequence_Task()
        {
            // Each step below follows one pattern: run it, stop through CheckSequenceStop on
            // cancel or non-success, otherwise raise progress by 5 and sleep. Every stop after the
            // axis exists resets the driver before removing the axis.
            CommManage_Result result;
            ParamManage paramMng = ParamManage.GetInstance();

            // [Step-1]パラメータ書き込み
            // パラメータ書き込み_X%
            ShowStatus(MotorConfigWrite_ShowPattern.ParamWrite, CommManage_Result.Success);
            ShowStatus_Progress(5);
            Thread.Sleep(WaitTime);

            // モデル層情報の取得
            MotorConfigData data = MotorConfigModel.GetInstance().GetMotorConfigData();

            // モータ情報の追加
            _axisTarget = AddMotor(data.MotorName, data.Writing.SlaveAddress, data.Writing.AxisName, data.Mechanism.Type);
            // AddMotor returns -1 when the store rejects the motor. Nothing was added, so no reset
            // or delete is done. Cancel is passed only to fill the error text, and this check does
            // not look at the cancel flag.
            if (_axisTarget < 0)
            {
                // 失敗表示
                ShowStatus(MotorConfigWrite_ShowPattern.ParamWriteError, CommManage_Result.Cancel);
                return;
            }
            ShowStatus_Progress(10);
            Thread.Sleep(WaitTime);

            // MNET-10への既初期化フラグ確認出力
            result = CommRead_PrepCheck(_axisTarget);
            // Stops when the read fails or address 2 holds a non-zero value; CommRead_PrepCheck
            // reports the latter as ErrorCommunication.
            if (CheckSequenceStop(result))
            {
                _commManage.DriverReset(_axisTarget);
                DeleteMotor(_axisTarget);

                // 失敗表示
                ShowStatus(MotorConfigWrite_ShowPattern.ParamWriteError, result);
                return;
            }
            ShowStatus_Progress(15);
            Thread.Sleep(WaitTime);

            // 拡張設定関係のパラメータ出力
            CommAreaRw commAreaRw = new CommAreaRw(_axisTarget);
            // One CommAreaRw bound to the new axis serves the extra writes, the product-parameter
            // bracket and the flash write. The three WriteExtraToInit calls run in a fixed order:
            // driver only, resolver detach, easy parameters.
            result = commAreaRw.WriteExtraToInit((int)MotorConfig_Data.MotorConfigWriting_Adjustment.DriverOnly);
            if (CheckSequenceStop(result))
            {
                _commManage.DriverReset(_axisTarget);
                DeleteMotor(_axisTarget);

                // 失敗表示
                ShowStatus(MotorConfigWrite_ShowPattern.ParamWriteError, result);
                return;
            }
            ShowStatus_Progress(20);
            Thread.Sleep(WaitTime);

            // 拡張設定関係のパラメータ出力
            result = commAreaRw.WriteExtraToInit((int)MotorConfig_Data.MotorConfigWriting_Adjustment.DetachResolver);
            if (CheckSequenceStop(result))
            {
                _commManage.DriverReset(_axisTarget);
                DeleteMotor(_axisTarget);

                // 失敗表示
                ShowStatus(MotorConfigWrite_ShowPattern.ParamWriteError, result);
                return;
            }
            ShowStatus_Progress(25);
            Thread.Sleep(WaitTime);

            // 拡張設定関係のパラメータ出力
            result = commAreaRw.WriteExtraToInit((int)MotorConfig_Data.MotorConfigWriting_Adjustment.EasyParam);
            if (CheckSequenceStop(result))
            {
                _commManage.DriverReset(_axisTarget);
                DeleteMotor(_axisTarget);

                // 失敗表示
                ShowStatus(MotorConfigWrite_ShowPattern.ParamWriteError, result);
                return;
            }
            ShowStatus_Progress(30);
            Thread.Sleep(WaitTime);

            // 故障検出無効出力
            result = CommWrite_SpecialData_Id4_FailSafe(_axisTarget);
            if (CheckSequenceStop(result))
            {
                _commManage.DriverReset(_axisTarget);
                DeleteMotor(_axisTarget);

                // 失敗表示
                ShowStatus(MotorConfigWrite_ShowPattern.ParamWriteError, result);
                return;
            }
            ShowStatus_Progress(35);
            Thread.Sleep(WaitTime);

            // プロダクトパラメータ書き込み 前
            result = commAreaRw.ProductParam_BeforeWrite();
            if (CheckSequenceStop(result))
            {
                _commManage.DriverReset(_axisTarget);
                DeleteMotor(_axisTarget);

                // 失敗表示
                ShowStatus(MotorConfigWrite_ShowPattern.ParamWriteError, result);
                return;
            }
            ShowStatus_Progress(40);
            Thread.Sleep(WaitTime);

            // モータ情報出力
            double gearRatio = CalcGearRatio(data.Mechanism.Type, data.Mechanism.GearRatioM, data.Mechanism.GearRatioN, data.Mechanism.Pitch, data.DirectionPosition.NormalyRotate);
            // The ratio is computed before the motor write because CommWrite_MotorParam both
            // stores it and divides parameter 2025 by it.
            result = CommWrite_MotorParam(_axisTarget, gearRatio);
            if (CheckSequenceStop(result))
            {
                _commManage.DriverReset(_axisTarget);
                DeleteMotor(_axisTarget);

                // 失敗表示
                ShowStatus(MotorConfigWrite_ShowPattern.ParamWriteError, result);
                return;
            }
            ShowStatus_Progress(45);
            Thread.Sleep(WaitTime);

            // プロダクトパラメータ書き込み 後
            result = commAreaRw.WriteFlash(null);
            // Called with null. It closes the product-parameter write opened by
            // ProductParam_BeforeWrite at progress 40.
            if (CheckSequenceStop(result))
            {
                _commManage.DriverReset(_axisTarget);
                DeleteMotor(_axisTarget);

                // 失敗表示
                ShowStatus(MotorConfigWrite_ShowPattern.ParamWriteError, result);
                return;
            }
            ShowStatus_Progress(50);
            Thread.Sleep(WaitTime);

            // ドライバ再起動
            _commManage.DriverReset(_axisTarget);
            // No result is taken from this reset. The sequence relies on the later
            // DriverReset_AfterRead check.
            ShowStatus_Progress(55);
            Thread.Sleep(WaitTime);

            // [Step-2]オートアジャストメント
            if (data.Writing.AdjustmentType != (int)MotorConfig_Data.MotorConfigWriting_AdjustType.Finish)
            {
                // オートアジャストメント中_X%
                ShowStatus(MotorConfigWrite_ShowPattern.AutoAdjustment, CommManage_Result.Success);
                // Every adjustment type other than Finish enters this block, including Execute and
                // the developer-only corrections. With Finish, progress jumps from 55 straight to
                // 95.
                ShowStatus_Progress(60);
                Thread.Sleep(WaitTime);

                // プロダクトパラメータ書き込み[オートアジャストメント] 前
                result = commAreaRw.ProductAutoAdjustment_BeforeWrite();
                if (CheckSequenceStop(result))
                {
                    _commManage.DriverReset(_axisTarget);
                    DeleteMotor(_axisTarget);

                    // 失敗表示
                    ShowStatus(MotorConfigWrite_ShowPattern.AutoAdujstmentError, result);
                    return;
                }
                ShowStatus_Progress(65);
                Thread.Sleep(WaitTime);
                // オートアジャストメント実施
                result = CommWrite_AutoAdjustment(_axisTarget, data.Writing.AdjustmentType);
                // CommWrite_AutoAdjustment maps the adjustment type to a mode number before the
                // call.
                if (CheckSequenceStop(result))
                {
                    _commManage.DriverReset(_axisTarget);
                    DeleteMotor(_axisTarget);

                    // 失敗表示
                    ShowStatus(MotorConfigWrite_ShowPattern.AutoAdujstmentError, result);
                    return;
                }
                ShowStatus_Progress(85);
                Thread.Sleep(WaitTime);

                // ドライバ再起動
                _commManage.DriverReset(_axisTarget);
                ShowStatus_Progress(90);
                Thread.Sleep(WaitTime);
            }

            // リセット解除確認読込み
            result = _commManage.DriverReset_AfterRead(_axisTarget);
            // Runs on both paths, and a failure here is shown with the auto adjustment error text
            // even when adjustment was skipped.
            if (CheckSequenceStop(result))
            {
                _commManage.DriverReset(_axisTarget);
                DeleteMotor(_axisTarget);

                // 失敗表示
                ShowStatus(MotorConfigWrite_ShowPattern.AutoAdujstmentError, result);
                return;
            }
            ShowStatus_Progress(95);
            Thread.Sleep(WaitTime);

            // [Step-3]書き込み後処理
            UpdateProject(_axisTarget);
            // The project is saved only after every step succeeds, and no check follows the last
            // one. A cancel arriving now does not stop the save, but ShowStatus then shows Cancel
            // and WriteSuccess stays false.
            paramMng.SaveProject(paramMng.ProjectFilePath);

            // 正常終了
            ShowStatus(MotorConfigWrite_ShowPattern.AllSuccess, CommManage_Result.Success);
            ShowStatus_Progress(100);
        }

        // 中止するかの判定
        private bool CheckSequenceStop(CommManage_Result result)
        {
            // 中止ボタン押下判定
            if (_sequenceCancel)
            {
                // Cancel outranks even a successful result, so a step that completed is still
                // rolled back.
                return true;
            }

            // 通信失敗判定
            if (result != CommManage_Result.Success)
            {
                // Any result other than Success stops the sequence, including ErrorCommunication
                // from the address-2 check.
                return true;
            }

            return false;
        }

        // 描画処理
        private void ShowStatus(MotorConfigWrite_ShowPattern showPattern, CommManage_Result result)
        {
            // A set cancel flag replaces whatever pattern the caller asked for, including errors
            // and success, so a cancelled run always ends in the Cancel state.
            if (_sequenceCancel)
            {
                showPattern = MotorConfigWrite_ShowPattern.Cancel;
            }

            switch (showPattern)
            {
                case MotorConfigWrite_ShowPattern.Initilize:
                    WriteMsg = "";
                    WriteGuide = "";
                    ImageSource = "/Resource/MotorConfig/Caution.png";
                    ShowButton(MotorConfigWrite_ShowBotton.Disable);
                    break;

                case MotorConfigWrite_ShowPattern.ParamWrite:
                    WriteMsg = "パラメータ書き込み";
                    WriteGuide = "";
                    ImageSource = "/Resource/MotorConfig/Caution.png";
                    ShowButton(MotorConfigWrite_ShowBotton.Cancel);
                    break;

                case MotorConfigWrite_ShowPattern.ParamWriteError:
                    WriteMsg = "パラメータ書き込み 失敗";
                    // Only the two error patterns use result, and they show it as its enum name.
                    WriteGuide = "エラー：" + result.ToString();
                    ImageSource = "/Resource/MotorSelect/Quit.png";
                    ShowButton(MotorConfigWrite_ShowBotton.Close);
                    break;

                case MotorConfigWrite_ShowPattern.AutoAdjustment:
                    WriteMsg = "レゾルバ位置情報設定";
                    WriteGuide = "";
                    ImageSource = "/Resource/MotorConfig/Caution.png";
                    ShowButton(MotorConfigWrite_ShowBotton.Cancel);
                    break;

                case MotorConfigWrite_ShowPattern.AutoAdujstmentError:
                    WriteMsg = "レゾルバ位置情報設定 失敗";
                    WriteGuide = "エラー：" + result.ToString();
                    ImageSource = "/Resource/MotorSelect/Quit.png";
                    ShowButton(MotorConfigWrite_ShowBotton.Close);
                    break;

                case MotorConfigWrite_ShowPattern.Cancel:
                    WriteMsg = "初期設定 中止";
                    WriteGuide = "";
                    ImageSource = "/Resource/MotorSelect/Quit.png";
                    ShowButton(MotorConfigWrite_ShowBotton.Close);
                    break;

                case MotorConfigWrite_ShowPattern.AllSuccess:
                    WriteMsg = "初期設定 正常終了";
                    WriteGuide = "";
                    ImageSource = "/Resource/MotorSelect/Quit.png";
                    ShowButton(MotorConfigWrite_ShowBotton.Close);
                    WriteSuccess = true; // 画面が閉じられる時に参照しているフラグ
                    break;

                default:
                    ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                    log.Error("case文の異常");
                    break;
            }
        }

        // プロジェクトファイル情報の更新
        private void UpdateProject(int axisTarget)
        {
            // In normal mode, axis 0 is removed whenever the new axis has a different index. In
            // developer mode, or when the new axis is itself index 0, nothing is removed.
            ParamManage paramMng = ParamManage.GetInstance();

            // システム軸モードチェック
            if (!paramMng.IsDeveloperMode)
            {
                // システム軸通常モード時
                if (axisTarget != 0)
                {
                    DeleteMotor(0);
                }
            }

            // メイン画面の軸情報を更新
            WindowManage.GetInstance().MainWindow_UpdateAxis();
        }

        // ボタンの表示
        private void ShowButton(MotorConfigWrite_ShowBotton showBotton)
        {
            // Disable is used only for the initial state. Running states allow Cancel only, and
            // end states allow Close only.
            switch (showBotton)
            {
                case MotorConfigWrite_ShowBotton.Disable:
                    ButtonCancel_IsEnable = false;
                    ButtonClose_IsEnable = false;
                    break;

                case MotorConfigWrite_ShowBotton.Cancel:
                    ButtonCancel_IsEnable = true;
                    ButtonClose_IsEnable = false;
                    break;

                case MotorConfigWrite_ShowBotton.Close:
                    ButtonCancel_IsEnable = false;
                    ButtonClose_IsEnable = true;
                    break;

                default:
                    ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                    log.Error("case文の異常");
                    break;
            }
        }

        // 進捗バーの表示
        private void ShowStatus_Progress(int progress)
        {
            WriteProgress = progress;
        }

        // モーターパラメータの書き込みで使用する関数
        private double CalcGearRatio(MachineryType type, double m, double n, double p, bool direction)
        {
            // Example: a reducer with m 50 and n 1 gives 50. A ball screw with m 2, n 1 and p 10
            // gives 2*360/(1*10) = 72. Any other type is logged and stays 0.0, and a zero n or p
            // gives an infinite or NaN double.
            double gearRatio = 0.0;
            switch (type)
            {
                case MachineryType.RotaryReducer: // 減速器
                    gearRatio = m / n;
                    break;
                case MachineryType.BallScrew: // ボールねじ
                    gearRatio = m * 360.0 / (n * p);
                    break;
                default:
                    ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                    log.Error("case文の異常");
                    break;
            }

            // With direction false the sign flips, so 72 becomes -72.
            if (!direction) // 指令方向：逆転方向
            {
                gearRatio = gearRatio * -1.0;
            }
            return gearRatio;
        }

        // モーター情報の追加で使用する関数
        private int AddMotor(string motorName, double slaveAddress, string axisName, MachineryType machineryType)
        {
            ParamManage paramMng = ParamManage.GetInstance();
            // The slave address arrives as a double and the int cast truncates it, so 3.9 becomes
            // 3.
            bool ret = paramMng.AddMotor(motorName, paramMng.LineupBoardDefaultName, (int)slaveAddress, axisName, machineryType);
            if (!ret)
            {
                return -1;
            }

            // The new axis is taken to be the last AxisInfo entry, and MotorInfo is read at that
            // same index.
            int addedIndex = paramMng.AxisInfo.Count - 1;
            foreach (KeyValuePair<int, MotorParam> param in paramMng.MotorInfo[addedIndex])
            {
                // 極情報
                if (param.Value.Type == PType.BitRw)
                {
                    // Records every BitRw parameter value as it stood right after the add, so
                    // CommWrite_MotorParam can put these values back before the normal write.
                    _bitRw.Add(new CommManage_RwParameter() { Axis = addedIndex, Address = param.Key, Data = param.Value.Data });
                }
            }

            return addedIndex;
        }

        // モータ情報の削除で使う関数
        private void DeleteMotor(int axisTarget)
        {
            ParamManage paramMng = ParamManage.GetInstance();
            paramMng.DeleteMotor(axisTarget);
        }

        // 既初期化確認で使用する関数
        private CommManage_Result CommRead_PrepCheck(int axisTarget)
        {
            // Reads address 2 of the axis. A failed read passes its result on, a non-zero value
            // becomes ErrorCommunication, and only zero counts as success.
            CommManage_RwParameter[] readParam = new CommManage_RwParameter[]
            {
                new CommManage_RwParameter(){ Axis = axisTarget, Address = 2 },
            };
            CommManage_Result _result = _commManage.CommandRead(readParam);
            if (_result != CommManage_Result.Success)
            {
                return _result;
            }

            if (readParam[0].Data != 0.0)
            {
                return CommManage_Result.ErrorCommunication;
            }

            return CommManage_Result.Success;
        }

        // モータ情報の書込みで使用する関数
        private CommManage_Result CommWrite_MotorParam(int axisTarget, double gearRatio)
        {
            ParamManage paramMng = ParamManage.GetInstance();
            // Parameter 2210 receives the signed gear ratio.
            paramMng.MotorInfo[axisTarget][2210].Data = gearRatio;

            // Parameter 2025 is divided by the absolute ratio and rounded up. For example, 1000
            // with ratio -72 gives ceil(13.88) = 14. The division uses the value currently held in
            // the store.
            paramMng.MotorInfo[axisTarget][2025].Data = Math.Ceiling(paramMng.MotorInfo[axisTarget][2025].Data / Math.Abs(gearRatio));

            // 極情報のパラメータを追加時の値に戻す
            foreach (CommManage_RwParameter param in _bitRw)
            {
                // Each recorded address gets its captured value back on axisTarget; the record's
                // own Axis field is not used here.
                paramMng.MotorInfo[axisTarget][param.Address].Data = param.Data;
            }

            CommAreaRw commAreaRw = new CommAreaRw(axisTarget);
            return commAreaRw.WriteNormal(null);
        }

        // 故障検出無効設定で使用する関数
        private CommManage_Result CommWrite_SpecialData_Id4_FailSafe(int axisTarget)
        {
            CommManage_RwParameter[] readParam = new CommManage_RwParameter[]
            {
                new CommManage_RwParameter() { Axis = axisTarget, Address = 3004 },
            };
            CommManage_Result _result = _commManage.CommandRead(readParam);
            if (_result != CommManage_Result.Success)
            {
                return _result;
            }

            // The read value is a double, cast to int before the bit test.
            int data = (int)readParam[0].Data;

            // フェイルセーフ機能が無効かを判断
            // フェイルセーフが無効の場合は何もしない
            if ((data & 0x0100) == 0)
            {
                // A clear 0x0100 bit means fail-safe is already off, so the successful read result
                // is returned with no write. A value of 0x0120 has the bit set and leads to the
                // write.
                return _result;
            }

            // フェールセーフ機能が有効の場合無効に書き換え
            CommAreaRw commAreaRw = new CommAreaRw(axisTarget);
            _result = commAreaRw.WriteExtraToInit((int)MotorConfig_Data.MotorConfigWriting_Adjustment.DisableFailSafe);
            return _result;
        }

        // 調整用オートアジャストメントの実施で使う関数
        private CommManage_Result CommWrite_AutoAdjustment(int axisTarget, int adjustmentType)
        {
            // Mode 6 covers Execute and any other type not matched below; EasyCorrection selects 5
            // and DetailCorrection selects 0. Finish never reaches here because the caller skips
            // the adjustment block.
            int mode = 6;
            if (adjustmentType == (int)MotorConfig_Data.MotorConfigWriting_AdjustType.EasyCorrection)
            {
                mode = 5;
            }
            else if (adjustmentType == (int)MotorConfig_Data.MotorConfigWriting_AdjustType.DetailCorrection)
            {
                mode = 0;
            }

            CommAreaRw commAreaRw = new CommAreaRw(axisTarget);
            return commAreaRw.ProductAutoAdjustment(mode);
        }

    }
}
