/*
 * Pushes the tool's parameter settings to the servo driver once per project load, after both a
 * project load and an open port have been signalled. CheckParamSync needs both flags, clears the
 * project-load flag and asks the user. It then reads the servo output of axis 0 and writes the
 * normal parameter area with a callback. In that callback it stores to flash and restarts the
 * driver. Each outcome ends in a message box, and _axisTarget carries the axis into the callback.
 */
using System.Windows;
using MotorSupport.Comm;
using MotorSupport.Param;

namespace MotorSupport.Common
{
    public class ParamAutoSync
    {
        private static readonly ParamAutoSync _instance = new ParamAutoSync();

        /// <summary>
        /// Outcomes shown by ParamSync_ResultMsg, one message box each.
        /// </summary>
        private enum ParamSync_MsgStatus
        {
            Success = 0,
            Error = 1,
            ErrorServoOn = 2
        }

        // プロジェクトのロードを検知するトリガー
        private bool _syncTrigger_ProjectLoad = false;

        // 通信オープンを検知するトリガー
        private bool _syncTrigger_CommOpen = false;

        // 対象軸を指す変数（複数軸個別入力可能の場合のみ必要な処理）
        int _axisTarget = 0; // 同期対象軸を指し示す

        private ParamAutoSync()
        {
        }

        public static ParamAutoSync GetInstance()
        {
            return _instance;
        }

        public void ProjectLoad(bool flag)
        {
            _syncTrigger_ProjectLoad = flag;
        }

        /// <summary>
        /// The port flag is never cleared by this class, so only the project-load flag limits how
        /// often the sync runs.
        /// </summary>
        public void CommOpen(bool flag)
        {
            _syncTrigger_CommOpen = flag;
        }

        public void CheckParamSync()
        {
            // プロジェクトファイルを読み込んでいない場合は終了
            if (!_syncTrigger_ProjectLoad) return;

            // 通信ポートを開けていない場合は終了
            if (!_syncTrigger_CommOpen) return;

            // 二重起動防止
            ProjectLoad(false);

            // 開発者権限の場合はスキップ
            if (ParamManage.GetInstance().IsDeveloperMode)
            {
            }
            else
            {
                // 軸情報が取得済みの場合のみ
                if (ParamManage.GetInstance().AxisInfo.Count == 0) return;

                // パラメータの確認
                if (!ParamSync_CheckMsg())
                {
                    // The project flag is already cleared before the developer-mode, axis-count
                    // and user checks. Returning at any of them uses up this load until
                    // ProjectLoad(true) is called again.
                    return;
                }

                // 通信処理
                CommParamSync(0); // （0：暫定番号）
            }
        }

        private void CommParamSync(int axis)
        {
            // サーボ状態の確認
            CommManage_RwParameter[] parameters =
            {
                new()
                {
                    Axis = axis,
                    Address = 2 // サーボ駆動出力
                }
            };

            var result = CommManage.GetInstance().CommandRead(parameters, null, true); // ReadOnlyは「アラームあり」でエラーになる
            if (result != CommManage_Result.Success)
            {
                ParamSync_ResultMsg(ParamSync_MsgStatus.Error); // 启动时パラメータ同期 Fail（通信異常）
                return;
            }

            // Writing is refused while register 2 reads anything but 0.
            if (parameters[0].Data != 0)
            {
                ParamSync_ResultMsg(ParamSync_MsgStatus.ErrorServoOn); // 启动時パラメータ同期 Fail（サーボON中）
                return;
            }

            // 書き込むデータの準備（コールバックを使用する際は_axisTargetを参照して情報を取得する）
            _axisTarget = axis;

            // パラメータ同期（書き込み）
            var area_rw = new CommAreaRw(axis);
            // The flash write and driver restart continue in CommParamSync_Callback. A failed
            // return here only shows the error message.
            result = area_rw.WriteNormal(CommParamSync_Callback, false);

            if (result != CommManage_Result.Success)
            {
                ParamSync_ResultMsg(ParamSync_MsgStatus.Error); // 启动時パラメータ同期 Fail（通信異常）
            }
        }

        private void CommParamSync_Callback(CommManage_Result result)
        {
            if (result != CommManage_Result.Success)
            {
                ParamSync_ResultMsg(ParamSync_MsgStatus.Error); // 启动時パラメータ同期 Fail（通信異常）
                return;
            }

            // フラッシュメモリ格納
            var area_rw = new CommAreaRw(_axisTarget);
            // Flash storage starts only after the normal write has reported success.
            result = area_rw.WriteFlash(null, true);
            if (result != CommManage_Result.Success)
            {
                ParamSync_ResultMsg(ParamSync_MsgStatus.Error); // 启动時パラメータ同期 Fail（通信異常）
                return;
            }

            // ドライバ再起動
            var commManage = CommManage.GetInstance();
            // The result of DriverReset itself is not checked; success is decided by
            // DriverReset_AfterRead.
            commManage.DriverReset(_axisTarget);
            result = commManage.DriverReset_AfterRead(_axisTarget);
            if (result != CommManage_Result.Success)
            {
                ParamSync_ResultMsg(ParamSync_MsgStatus.Error); // 启动時パラメータ同期 Fail（通信異常）
                return;
            }
            else

                // パラメータ同期 完了
                ParamSync_ResultMsg(ParamSync_MsgStatus.Success); // 启动時パラメータ同期 Success
            return;
        }

        private bool ParamSync_CheckMsg()
        {
            var _title = "パラメータの同期確認";

            var _message =
                "サーボ支援ツールのパラメータ設定をサーボドライバに書き込みますか？" + System.Environment.NewLine
                + System.Environment.NewLine
                + System.Environment.NewLine + "※ \"いいえ\"を選ぶと、書き込まずパラメータを読み出せます。" + System.Environment.NewLine;
            // Yes is the default button, and any result other than Yes cancels the sync.
            var result = MessageBox.Show(_message, _title, MessageBoxButton.YesNo, MessageBoxImage.Information,
                MessageBoxResult.Yes);

            if (result != MessageBoxResult.Yes) return false; // 処理終了

            return true;
        }

        private void ParamSync_ResultMsg(ParamSync_MsgStatus msgStatus)
        {
            var _title = "パラメータの同期確認";

            // A status outside the three cases shows nothing.
            switch (msgStatus)
            {
                case ParamSync_MsgStatus.Success:
                    var _messageSuccess = "パラメータの同期が成功しました。";
                    MessageBox.Show(_messageSuccess, _title, MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case ParamSync_MsgStatus.Error:
                    var _messageError = "通信異常で、パラメータの同期に失敗しました。";
                    MessageBox.Show(_messageError, _title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ParamSync_MsgStatus.ErrorServoOn:
                    var _messageErrorServoOn = "サーボONのため、パラメータの同期に失敗しました。";
                    MessageBox.Show(_messageErrorServoOn, _title, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }
        }
    }
}
