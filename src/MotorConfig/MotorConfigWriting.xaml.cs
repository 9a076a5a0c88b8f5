/*
 * Backs the last page of the motor configuration wizard, where slave address, axis name and the
 * auto adjustment choice are entered. The view model loads these from the shared MotorConfigModel,
 * and Prev and Write store them back before leaving. Write checks the link, clears current alarms,
 * closes other windows and runs the write-progress dialog modally. If the dialog reports success,
 * the page is marked finished and locked, and a driver error check runs afterwards.
 */
using log4net;
using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.ViewModel;
using MotorSupport.Param;
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace MotorSupport.MotorConfig
{
    /// <summary>
    /// MotorConfigWriting.xaml の相互作用ロジック
    /// </summary>
    public partial class MotorConfigWriting : Page
    {
        public MotorConfigWriting()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Input is accepted only if the current text plus the typed text is all digits. The typed
        /// text is tested as if appended at the end, whatever the caret position. A minus is
        /// refused in a non-empty box by the early check and in an empty box by the digit test, so
        /// "12" plus "3" passes while "-" and "1a" do not.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textbox = (TextBox)sender;
            Regex regex = new Regex(@"[^0-9]+");

            if (textbox.Text.Length > 0 && e.Text == "-")
            {
                e.Handled = true;
                return;
            }

            string editedStr = textbox.Text + e.Text;
            e.Handled = regex.IsMatch(editedStr);
        }
    }

    /// <summary>
    /// Page values live in the shared model. This view model copies them in at construction and
    /// writes them back on Prev and Write.
    /// </summary>
    class MotorConfigWritingVM : ViewModelBase
    {
        // モデル層
        private MotorConfigModel _model = MotorConfigModel.GetInstance();

        // モデル層の情報
        private MotorConfigData data;

        // 調整用オートアジャストメントの選択肢
        public ObservableCollection<ComboBoxBase> AdjustmentTypeSource { get; private set; }

        // スレーブアドレス
        private int _slaveAddress;
        public int SlaveAddress
        {
            get { return _slaveAddress; }
            set { SetProperty(ref _slaveAddress, value); }
        }
        // 軸名称
        private string _axisName;
        public string AxisName
        {
            get { return _axisName; }
            set { SetProperty(ref _axisName, value); }
        }
        // 調整用オートアジャストメント実施
        private int _adjustmentTypeSelected;
        public int AdjustmentTypeSelected
        {
            get { return _adjustmentTypeSelected; }
            set { SetProperty(ref _adjustmentTypeSelected, value); }
        }

        // ボタン イベント
        public ICommand Prev { get; private set; }
        public ICommand Save { get; private set; }
        public ICommand Quit { get; private set; }


        // 画面操作
        private bool _writeFinished = false;
        public bool WriteFinished
        {
            get { return _writeFinished; }
            set { SetProperty(ref _writeFinished, value); }
        }

        private bool _writeEnable = true;
        public bool WriteEnable
        {
            get { return _writeEnable; }
            set { SetProperty(ref _writeEnable, value); }
        }

        public MotorConfigWritingVM()
        {
            // プルダウンの選択肢
            AdjustmentTypeSource = new ObservableCollection<ComboBoxBase>()
            {
                new ComboBoxBase(){ Id = (int)MotorConfig_Data.MotorConfigWriting_AdjustType.Execute, Description = "実行", },
                new ComboBoxBase(){ Id = (int)MotorConfig_Data.MotorConfigWriting_AdjustType.Finish, Description = "実施済み", },
            };

            // The two correction choices appear only in developer mode, and their Ids select modes
            // 5 and 0 in the write sequence.
            if (ParamManage.GetInstance().IsDeveloperMode)
            {
                AdjustmentTypeSource.Add(new ComboBoxBase() { Id = (int)MotorConfig_Data.MotorConfigWriting_AdjustType.EasyCorrection, Description = "実行(簡易補正)" });
                AdjustmentTypeSource.Add(new ComboBoxBase() { Id = (int)MotorConfig_Data.MotorConfigWriting_AdjustType.DetailCorrection, Description = "実行(ドライバ補正+詳細補正)" });
            }

            // 画面表示
            data = _model.GetMotorConfigData();
            SlaveAddress = data.Writing.SlaveAddress;
            AxisName = data.Writing.AxisName;
            // Holds an adjustment-type Id rather than a position in AdjustmentTypeSource.
            AdjustmentTypeSelected = data.Writing.AdjustmentType;

            // ボタン イベントの登録
            Prev = CreateCommand((v) => ActionPrev());
            Save = CreateCommand((v) => ActionWrite());
            Quit = CreateCommand((v) => ActionQuit());
        }

        // 「前へ」ボタンの処理
        public void ActionPrev()
        {
            // Storing first keeps this page's entries in the model while moving back to the
            // transmission page.
            _model.SetMotorConfigWriting(SlaveAddress, AxisName, AdjustmentTypeSelected);
            MotorConfigPageManage.mainWin.NavigationService.Navigate(MotorConfigPageManage.PageList[(int)MotorConfig_Pages.Transmission]);
        }

        // 「書き込み」ボタンの処理
        public void ActionWrite()
        {
            CommManage commMng = CommManage.GetInstance();
            AlermManage alermMng = AlermManage.GetInstance();
            WindowManage winMng = WindowManage.GetInstance();

            // 通信できているかをチェック
            if (!commMng.IsOpen())
            {
                // NG：通信異常
                alermMng.addCurrentAlerm(-1, 102);
                // addCurrentAlerm is called with -1 and 102, the alarm is shown, and the write
                // does not start.
                winMng.MainWindow_ShowAlerm();
                return;
            }

            // 通信出来ていた場合、エラー情報を削除
            alermMng.ClearAllCurrentAlerm();

            // 画面のセット値を退避(回転は入力方向についてはセットしていない)
            _model.SetMotorConfigWriting(SlaveAddress, AxisName, AdjustmentTypeSelected);

            // 処理中が不正な操作をしないよう、開いている全ウィンドウを閉じるリクエスト(「強制終了動作時のWindow処理」)
            WindowManage.GetInstance().CloseAll_forMotorConfig();

            // 初期設定中のウィンドウ表示
            MotorConfigWriteProgress window = new MotorConfigWriteProgress();
            // ShowDialog blocks until the progress window closes. Only an explicit true marks the
            // page as written, while false or null leaves it writable.
            Nullable<bool> result = window.ShowDialog();

            //ウィンドウを閉じた時(書き込みを終わったフラグ)
            if(result == true)
            {                
                WriteFinished = true;
                WriteEnable = false;
            }

            // ドライバ異常チェック
            // 初期設定中(書き込み中)
            if (alermMng.ExecErrorCheck(-1))
            {
                // The error check runs after the dialog whatever its outcome, and the alarm view
                // opens only when the check reports true.
                winMng.MainWindow_ShowAlerm();
            }
        }

        // 「終了」ボタンの処理
        public void ActionQuit()
        {
            // Closes the wizard's main window held by the page manager.
            MotorConfigPageManage.mainWin.Close();
        }
    }
}
