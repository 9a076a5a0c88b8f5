/*
 * Backs the parameter-list window. It picks an axis, builds that axis's category choices and grid
 * rows from the shared ParamManage data, and runs menu commands that import or export those rows
 * as CSV, or read, write, flash-save or reinitialise them over the shared CommManage link.
 * Selection drives the data: setting AxisSelected rebuilds CategorySource and re-resolves
 * CategorySelected, and setting CategorySelected rebuilds ParamList, so the constructor's single
 * assignment fills all three. Developer mode shows every parameter and category; otherwise entries
 * marked IsHide are left out. Each action starts a status message and ends it either at once on
 * failure or later in a communication callback.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using MotorSupport.ViewModel;
using MotorSupport.Param;
using MotorSupport.Comm;
using System.Windows;
using MotorSupport.Common;
using System;
using Microsoft.Win32;
using System.Windows.Input;
using log4net;
using System.Text;
using System.IO;
using System.Globalization;
using System.Reflection;
using CsvHelper;


namespace MotorSupport.Display
{
    class ParamListVM : ViewModelBase
    {
        // パラメータマネージャ
        private readonly ParamManage _paramManage = ParamManage.GetInstance();

        // ==================================================================================
        // メインメニュー
        // ==================================================================================
        private static readonly OpenFileDialog _openFileDialog = new OpenFileDialog()
        {
            Title = "パラメータのインポート",
            FileName = "param.csv",
            Filter = "すべてのファイル|*.*|CSV ファイル|*.csv",
            FilterIndex = 2,
        };

        /// <summary>
        /// Both dialogs are static, so one instance of each is shared by every ParamListVM, and the
        /// FileName left by an earlier selection is offered again next time.
        /// </summary>
        private static readonly SaveFileDialog _saveFileDialog = new SaveFileDialog()
        {
            Title = "パラメータのエクスポート",
            FileName = "param.csv",
            Filter = "すべてのファイル|*.*|CSV ファイル|*.csv",
            FilterIndex = 2,
        };

        /// <summary>
        /// Backing field for StatusMessage; each action opens it with CommStatusMsg.Start and
        /// closes it with Stop or StopComm.
        /// </summary>
        private string _statusMessage = "";


        // ファイルインポート　ICommand
        public ICommand Menu_FileImport { get; private set; }

        // ファイルエクスポート　ICommand
        public ICommand Menu_FileExport { get; private set; }

        // 書き込み（選択項目のみ）　ICommand
        public ICommand Menu_WriteSelect { get; private set; }

        // 書き込み（全データ）　ICommand
        public ICommand Menu_WriteAll { get; private set; }

        // FlashROM書き込み　ICommand
        public ICommand Menu_SaveFlash { get; private set; }

        // 読み込み（選択項目のみ）　ICommand
        public ICommand Menu_ReadSelect { get; private set; }

        // 読み込み（全データ）　ICommand
        public ICommand Menu_ReadAll { get; private set; }

        // サーボドライバの初期化　ICommand
        public ICommand Menu_ParamInit { get; private set; }

        // コメントマネージャ
        private readonly CommStatusMsg _commStatusMsg = new CommStatusMsg();

        // 通信マネージャ
        private readonly CommManage _commManage = CommManage.GetInstance();

        /// <summary>
        /// Each menu command is bound to a parameterless action, and the command argument v is
        /// ignored.
        /// </summary>
        public ParamListVM()
        {
            // メニュー
            Menu_FileImport = CreateCommand(v => ActionFileImport());
            Menu_FileExport = CreateCommand(v => ActionFileExport());
            Menu_WriteSelect = CreateCommand(v => ActionWriteSelect());
            Menu_WriteAll = CreateCommand(v => ActionWriteAll());
            Menu_SaveFlash = CreateCommand(v => ActionSaveFlash());
            Menu_ReadSelect = CreateCommand(v => ActionReadSelect());
            Menu_ReadAll = CreateCommand(v => ActionReadAll());
            Menu_ParamInit = CreateCommand(v => ActionParamInit());

            //--------------------------------
            // 軸情報
            AxisSource = _paramManage.GetAxisItems();
            // Because _axisSelected starts at -1, this assignment passes the setter's equality
            // check whenever the first Id differs from -1, which builds CategorySource,
            // CategorySelected and ParamList in one chain. AxisSource needs at least one item for
            // index 0 to exist.
            AxisSelected = AxisSource[0].Id;
        }

        // ファイルのインポート（CSVファイル）
        private void ActionFileImport()
        {
            // メッセージ
            StatusMessage = _commStatusMsg.Start("ImportFile");

            // 読み込みファイル
            var result = _openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel.
            if (result != true)
            {
                StatusMessage = _commStatusMsg.Stop("Cancel");
                return;
            }

            // ファイル読み込み
            try
            {
                // The file is read as UTF-8 and parsed with the invariant culture, as
                // ActionFileExport writes it, so parsing does not depend on the machine's regional
                // settings.
                using (var reader = new StreamReader(_openFileDialog.FileName, Encoding.UTF8))
                using (var csvReader = new CsvReader(reader, CultureInfo.InvariantCulture))
                {
                    // GetRecords enumerates lazily, so a malformed row throws inside the foreach
                    // below and lands in the catch; rows stored before the failing one stay set in
                    // ParamManage.
                    var records = csvReader.GetRecords<CommAreaRw_CsvElement>();
                    // Stays false when the enumeration yields no record, so an import that stored
                    // nothing ends as Error rather than Success.
                    bool isexec = false;
                    foreach (var record in records)
                    {
                        // 格納
                        _paramManage.SetMotorData(AxisSelected, record.Address, record.Data);
                        isexec = true;
                    }
                    if (!isexec)
                    {
                        StatusMessage = _commStatusMsg.Stop("Error");
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // Message and stack trace go to this class's logger, while the user only sees the
                // generic Error status.
                ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(e.Message);
                log.Error(e.StackTrace);

                StatusMessage = _commStatusMsg.Stop("Error");
                return;
            }

            // メッセージ
            StatusMessage = _commStatusMsg.Stop("Success");
        }

        // ファイルのエクスポート（CSVファイル）
        private void ActionFileExport()
        {
            // メッセージ
            StatusMessage = _commStatusMsg.Start("ExportFile");

            // 保存ファイル
            var result = _saveFileDialog.ShowDialog();
            if (result != true)
            {
                StatusMessage = _commStatusMsg.Stop("Cancel");
                return;
            }

            // CommArea作成
            var commArea = new List<CommAreaRw_CsvElement>();
            // Developer mode exports every parameter of the axis; otherwise entries with IsHide
            // set are skipped, so a normal user's file lacks them. Each row copies Address, Item,
            // Unit and Data.
            if (_paramManage.IsDeveloperMode)
            {
                foreach (var item in _paramManage.MotorInfo[AxisSelected])
                {
                    commArea.Add(new CommAreaRw_CsvElement
                    {
                        Address = item.Value.Address,
                        Item = item.Value.Item,
                        Unit = item.Value.Unit,
                        Data = item.Value.Data
                    });
                }
            }
            else
            {
                foreach (var item in _paramManage.MotorInfo[AxisSelected])
                {
                    if (item.Value.IsHide == false)
                    {
                        commArea.Add(new CommAreaRw_CsvElement
                        {
                            Address = item.Value.Address,
                            Item = item.Value.Item,
                            Unit = item.Value.Unit,
                            Data = item.Value.Data
                        });
                    }
                }
            }

            // CSVファイル書き込み
            try
            {
                // The second argument false makes StreamWriter overwrite an existing file instead
                // of appending to it.
                using (var writer = new StreamWriter(_saveFileDialog.FileName, false, Encoding.UTF8))
                using (var csvWriter = new CsvWriter(writer, CultureInfo.InvariantCulture))
                {
                    // FixMotorInfo after the try block runs only when WriteRecords finishes
                    // without an exception, because both catch branches return first.
                    csvWriter.WriteRecords(commArea);
                }
            }
            catch (IOException)
            {
                // IOException has to be caught ahead of the general Exception handler, since C#
                // rejects a catch clause for a type an earlier catch already covers; this path is
                // not logged.
                StatusMessage = _commStatusMsg.Stop("Error - ファイルが書き込み禁止");
                return;
            }
            catch (Exception e)
            {
                ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.Error(e.Message);
                log.Error(e.StackTrace);

                StatusMessage = _commStatusMsg.Stop("Error");
                return;
            }

            // パラメータ変更の更新
            _paramManage.FixMotorInfo(AxisSelected);

            // メッセージ
            StatusMessage = _commStatusMsg.Stop("Success");
        }


        // 選択項目の書き込み処理アクション
        private void ActionWriteSelect()
        {
            // The same port check opens every read and write action: an alarm is added with the
            // arguments -1 and 101 and then shown on the main window.
            if (!_commManage.IsOpen())
            {
                AlermManage alermManage = AlermManage.GetInstance();
                WindowManage windowManage = WindowManage.GetInstance();
                alermManage.addCurrentAlerm(-1, 101);   // ポートを開いていません
                windowManage.MainWindow_ShowAlerm();
            }

            // メッセージ
            StatusMessage = _commStatusMsg.Start("WriteSelect", true);

            // 書き換え数のカウント
            int cnt = ParamList.Count(e => e.IsDataChange);
            // Only rows of the list currently shown, that is the selected category, are counted,
            // so changed parameters outside that list are not written.
            if (cnt == 0)
            {
                StatusMessage = _commStatusMsg.Stop("No changing");
                return;
            }

            // 書き込みデータの作成
            var commArea = new CommManage_RwParameter[cnt];

            // The first pass sized the array to exactly cnt; this second pass fills it in list
            // order, and i advances only on changed rows. For flags false, true, false, true, cnt
            // is 2 and rows two and four go to commArea[0] and commArea[1].
            int i = 0;
            foreach (var item in ParamList)
            {
                if (item.IsDataChange)
                {
                    commArea[i] = new CommManage_RwParameter()
                    {
                        Axis = AxisSelected,
                        Address = item.Address,
                        Data = item.Data
                    };
                    i++;
                }
            }

            // 書き込み処理
            var wret = _commManage.CommandWrite(commArea, CallbackWrite);
            // A non-Success return ends the status immediately; on Success the final status is set
            // later by CallbackWrite.
            if (wret != CommManage_Result.Success)
            {
                StatusMessage = _commStatusMsg.StopComm(wret);
            }
        }

        // 全データ書き込み処理アクション
        private void ActionWriteAll()
        {
            if (!_commManage.IsOpen())
            {
                AlermManage alermManage = AlermManage.GetInstance();
                WindowManage windowManage = WindowManage.GetInstance();
                alermManage.addCurrentAlerm(-1, 101);   // ポートを開いていません
                windowManage.MainWindow_ShowAlerm();
            }

            // メッセージ
            StatusMessage = _commStatusMsg.Start("WriteAll", true);

            // 書き込み処理
            var commArea = new CommAreaRw(AxisSelected);
            // CommAreaRw is built for the selected axis, and WriteNormal reports through
            // CallbackWrite, the same completion path as the selective write.
            var wret = commArea.WriteNormal(CallbackWrite);
            if (wret != CommManage_Result.Success)
            {
                StatusMessage = _commStatusMsg.StopComm(wret);
            }
        }

        // FlashROM書き込みアクション
        private void ActionSaveFlash()
        {
            if (!_commManage.IsOpen())
            {
                AlermManage alermManage = AlermManage.GetInstance();
                WindowManage windowManage = WindowManage.GetInstance();
                alermManage.addCurrentAlerm(-1, 101);   // ポートを開いていません
                windowManage.MainWindow_ShowAlerm();
            }

            // メッセージ
            StatusMessage = _commStatusMsg.Start("SaveFlash", true);

            // 書き込み処理
            var commArea = new CommAreaRw(AxisSelected);
            // WriteFlash gets CallbackWrite here, whereas ActionParamInit_Callback calls it with a
            // null callback and true as the second argument.
            var wret = commArea.WriteFlash(CallbackWrite);
            if (wret != CommManage_Result.Success)
            {
                StatusMessage = _commStatusMsg.StopComm(wret);
            }
        }

        // 選択項目の読み込みアクション
        private void ActionReadSelect()
        {
            if (!_commManage.IsOpen())
            {
                AlermManage alermManage = AlermManage.GetInstance();
                WindowManage windowManage = WindowManage.GetInstance();
                alermManage.addCurrentAlerm(-1, 101);   // ポートを開いていません
                windowManage.MainWindow_ShowAlerm();
            }

            // メッセージ
            StatusMessage = _commStatusMsg.Start("ReadSelect", true);

            // When ListSelectedItem is null no read request is sent.
            if (ListSelectedItem == null)
            {
                StatusMessage = _commStatusMsg.Stop("No selected");
                return;
            }

            // 読み込みデータの作成
            var commArea = new CommManage_RwParameter[1];

            // Only Axis and Address are filled in for the single-address read; Data is left unset.
            commArea[0] = new CommManage_RwParameter()
            {
                Axis = AxisSelected,
                Address = ListSelectedItem.Address
            };

            // 読み込み処理
            var rret = _commManage.CommandRead(commArea, CallbackRead);
            if (rret != CommManage_Result.Success)
            {
                StatusMessage = _commStatusMsg.StopComm(rret);
            }
        }

        // 全データの読み込みアクション
        private void ActionReadAll()
        {
            if (!_commManage.IsOpen())
            {
                AlermManage alermManage = AlermManage.GetInstance();
                WindowManage windowManage = WindowManage.GetInstance();
                alermManage.addCurrentAlerm(-1, 101);   // ポートを開いていません
                windowManage.MainWindow_ShowAlerm();
            }

            // メッセージ
            StatusMessage = _commStatusMsg.Start("ReadAll", true);

            // 読み込み処理
            var commArea = new CommAreaRw(AxisSelected);
            // ReadNormal reports through CallbackRead, the same completion path as the single-item
            // read.
            var rret = commArea.ReadNormal(CallbackRead);
            if (rret != CommManage_Result.Success)
            {
                StatusMessage = _commStatusMsg.StopComm(rret);
            }
        }

        // 書き込みコールバック
        private void CallbackWrite(CommManage_Result result)
        {
            // Completion handler for every write in this class except parameter initialisation; it
            // only turns the result into the final status text.
            StatusMessage = _commStatusMsg.StopComm(result);
        }

        // 読込みコールバック
        private void CallbackRead(CommManage_Result result, CommManage_RwParameter[] readData)
        {
            // readData is not used here; the handler only turns the result into the status text.
            StatusMessage = _commStatusMsg.StopComm(result);
        }

        // ==================================================================================
        // サーボドライバの初期化
        // ==================================================================================
        // サーボドライバの初期化アクション
        private void ActionParamInit()
        {
            // メッセージ
            StatusMessage = _commStatusMsg.Start("ParamInit", true);

            // ドライバ初期化に際しての注意情報
            var caption = "サーボドライバの初期化";
            var infoMessage = "サーボドライバのパラメータを初期化します。"
                            + Environment.NewLine
                            + "既存パラメータは上書きされますので、ご注意ください。";
            // OK is the default button; any other result, including closing the box, which yields
            // Cancel, stops before anything is sent to the driver.
            var ret = MessageBox.Show(infoMessage, caption,
                                                        MessageBoxButton.OKCancel,
                                                        MessageBoxImage.Asterisk,
                                                        MessageBoxResult.OK);
            if (ret != MessageBoxResult.OK)
            {
                StatusMessage = _commStatusMsg.Stop("Cancel");
                return;
            }

            // One CommAreaRw serves the three WriteExtraToInit steps, run in order with 1, 2 and
            // 3; each returns its result directly, and the first non-Success result stops the
            // sequence, skipping later steps and InitMotor.
            var commArea = new CommAreaRw(AxisSelected);
            CommManage_Result commRet;

            // ----------------------------------------------------
            // ドライバの初期化処理を記載
            // ----------------------------------------------------
            commRet = commArea.WriteExtraToInit(1);
            if (commRet != CommManage_Result.Success)
            {
                StatusMessage = _commStatusMsg.StopComm(commRet);
                return;
            }

            commRet = commArea.WriteExtraToInit(2);
            if (commRet != CommManage_Result.Success)
            {
                StatusMessage = _commStatusMsg.StopComm(commRet);
                return;
            }

            commRet = commArea.WriteExtraToInit(3);
            if (commRet != CommManage_Result.Success)
            {
                StatusMessage = _commStatusMsg.StopComm(commRet);
                return;
            }

            // InitMotor is called for the axis only after all three driver steps succeed, and a
            // false result ends with Error before anything further is written.
            bool result = _paramManage.InitMotor(AxisSelected);
            if (!result)
            {
                StatusMessage = _commStatusMsg.Stop("Error");
                return;
            }

            // The remaining steps continue in ActionParamInit_Callback once WriteNormal completes;
            // here only an immediate non-Success return is reported.
            commRet = commArea.WriteNormal(ActionParamInit_Callback);
            if (commRet != CommManage_Result.Success)
            {
                StatusMessage = _commStatusMsg.StopComm(commRet);
            }
        }

        // サーボドライバの初期化アクションコールバック
        private void ActionParamInit_Callback(CommManage_Result result)
        {
            // Each later step runs only when the one before returned Success, and the first
            // failure sets the status and stops.
            if (result != CommManage_Result.Success)
            {
                StatusMessage = _commStatusMsg.StopComm(result);
                return;
            }

            // FlashROMへの書き込み
            var commArea = new CommAreaRw(AxisSelected);
            // Unlike ActionSaveFlash, WriteFlash is called with no callback and true as its second
            // argument, and its returned result decides whether the reset follows.
            result = commArea.WriteFlash(null, true);
            if (result != CommManage_Result.Success)
            {
                StatusMessage = _commStatusMsg.StopComm(result);
                return;
            }

            // The return value of DriverReset is not checked; DriverReset_AfterRead's result
            // decides the outcome.
            _commManage.DriverReset(AxisSelected);

            result = _commManage.DriverReset_AfterRead(AxisSelected);
            if (result != CommManage_Result.Success)
            {
                StatusMessage = _commStatusMsg.StopComm(result);
                return;
            }


            // 結果表示
            StatusMessage = _commStatusMsg.StopComm(result);
            // The completion box appears only after the flash write and DriverReset_AfterRead have
            // both returned Success.
            string caption = "サーボドライバの初期化";
            string message = "サーボドライバの初期化が完了しました。";
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
        }

        // ==================================================================================
        // 状態表示
        // ==================================================================================
        public string StatusMessage
        {
            get => _statusMessage;
            // Stored through ViewModelBase.SetProperty under the property's name, as ParamList is.
            set => SetProperty(ref _statusMessage, value, nameof(StatusMessage));
        }


        // ==================================================================================
        // 軸番号
        // ==================================================================================
        private int _axisSelected = -1;
        /// <summary>
        /// Combo box item for a category; MakeCategory sets Data and Description to the same name,
        /// and UpdateCategorySelected matches the selection against Data.
        /// </summary>
        public class ParamList_CategoryComboBox
        {
            /// <summary>
            /// 値
            /// </summary>
            public string Data { get; set; }
            public string Description { get; set; }
        }


        /// <summary>
        /// Filled once in the constructor from ParamManage.GetAxisItems; AxisSelected holds the Id
        /// of one of these items.
        /// </summary>
        public ObservableCollection<ParamManage_AxisItem> AxisSource { get; private set; }

        public int AxisSelected
        {
            get => _axisSelected;

            set
            {
                // Re-selecting the current axis returns here, so nothing is rebuilt and no
                // notification is raised.
                if (_axisSelected == value) return;
                _axisSelected = value;
                OnPropertyChanged(nameof(AxisSelected));

                // カテゴリ変更
                CategorySource = MakeCategory(AxisSelected);
                // CategorySelected still holds the previous axis's choice when passed in, so that
                // category stays selected if the new axis offers it. "all" is always kept because
                // MakeCategory inserts it, unless GetCategory returned null and the list is empty,
                // in which case 基本設定 is chosen.
                CategorySelected = UpdateCategorySelected(CategorySource, CategorySelected);
            }
        }


        // ==================================================================================
        // Category
        // ==================================================================================
        private string _categorySelected = "";
        /// <summary>
        /// Name of the pseudo-category inserted first in CategorySource; MakeParamList treats it as
        /// no category filter.
        /// </summary>
        private static readonly string ShowName_ItemAll = "all";
        /// <summary>
        /// Fallback from UpdateCategorySelected when the previous choice is missing from the new
        /// list; it is not itself looked up in that list.
        /// </summary>
        private static readonly string ShowName_ItemDefault = "基本設定";

        public ObservableCollection<ParamList_CategoryComboBox> CategorySource { get; private set; }

        /// <summary>
        /// Unlike AxisSelected there is no equality check: every assignment, even of the same
        /// value, raises the notification and rebuilds ParamList for the current axis.
        /// </summary>
        public string CategorySelected
        {
            get => _categorySelected;
            
            set
            {
                _categorySelected = value;
                OnPropertyChanged(nameof(CategorySelected));
                // パラメータリスト更新
                ParamList = MakeParamList(AxisSelected, CategorySelected);
            }
        }

        // コンボボックス登録用のパラメータリスト（カテゴリ）の作成
        private ObservableCollection<ParamList_CategoryComboBox> MakeCategory(int axis)
        {
            // パラメータファイルに明記されているすべてのカテゴリ情報
            var categoryAll = _paramManage.GetCategory(axis);
            // A null result from GetCategory gives an empty list, without the "all" entry.
            if (categoryAll == null) return new ObservableCollection<ParamList_CategoryComboBox>();

            // リスト作成
            var categories = new ObservableCollection<ParamList_CategoryComboBox>();

            // 開発者モード
            if (_paramManage.IsDeveloperMode)
            {
                // パラメータファイルに明記されているすべてのカテゴリ情報を追加
                foreach (var item in categoryAll)
                {
                    categories.Add(
                        new ParamList_CategoryComboBox
                        {
                            Data = item,
                            Description = item
                        }
                    );
                }
            }
            // 一般ユーザー
            else
            {
                // パラメータファイルに明記されているすべてのカテゴリ情報
                foreach (var itemCategory in categoryAll)
                {
                    var motorparam = _paramManage.MotorInfo[axis];
                    foreach (var itemParam in motorparam)
                    {
                        // For a normal user a category is offered only if at least one of the
                        // axis's parameters in it is not hidden; with categories A and B where
                        // every B parameter has IsHide set, the list becomes all, A.
                        if (!itemParam.Value.IsHide && itemParam.Value.Category == itemCategory)
                        {
                            categories.Add(
                                new ParamList_CategoryComboBox
                                {
                                    Data = itemCategory,
                                    Description = itemCategory
                                }
                            );
                            // break stops at the first visible match, so each entry of categoryAll
                            // is added at most once, in categoryAll's order.
                            break;
                        }
                    }
                }
            }

            // "all" goes in at index 0 after the loops, so it heads the list in both modes.
            categories.Insert(0,
                        new ParamList_CategoryComboBox
                        {
                            Data = ShowName_ItemAll,
                            Description = ShowName_ItemAll
                        }
            );

            return categories;
        }

        // カテゴリコンボボックスのIDを確認する
        private string UpdateCategorySelected(ObservableCollection<ParamList_CategoryComboBox> categorySource, string categorySelectedBefore)
        {
            // 以前の選択項目が設定済みなら終了
            foreach (var item in categorySource)
            {
                // Comparison is by Data; when found, the previous selection is returned unchanged.
                if (item.Data == categorySelectedBefore) return categorySelectedBefore;
            }

            // デフォルト設定を返す
            return ShowName_ItemDefault;
        }

        // =====================================================================================
        // パラメータリストに基づくGrid表示
        // =====================================================================================
        // パラメータ情報　全データ
        private List<MotorParam> _paramList;
        /// <summary>
        /// The setter is private, so the list is replaced only through CategorySelected, and each
        /// rebuild supplies a new List instance instead of editing the old one.
        /// </summary>
        public List<MotorParam> ParamList
        {
            get => _paramList;
            private set => SetProperty(ref _paramList, value, nameof(ParamList));
        }

        // ListSelectedItem
        public MotorParam ListSelectedItem { get; set; }

        // パラメータリストの作成
        private List<MotorParam> MakeParamList(int axis, string category)
        {
            // A fresh list is built on every call, keeping the enumeration order of
            // MotorInfo[axis]; a category name that no parameter carries yields an empty list.
            var paramAll = new List<MotorParam>();

            //開発者モード
            if (_paramManage.IsDeveloperMode)
            {
                // Developer mode includes hidden parameters: "all" takes every entry, and any
                // other name filters on Category alone.
                if (category == ShowName_ItemAll)
                {
                    foreach (var item in _paramManage.MotorInfo[axis])
                    {
                        paramAll.Add(item.Value);
                    }
                }
                else
                {
                    foreach (var item in _paramManage.MotorInfo[axis])
                    {
                        if (item.Value.Category == category)
                        {
                            paramAll.Add(item.Value);
                        }
                    }
                }
            }
            // 一般ユーザー
            else
            {
                // Normal mode has the same two cases but always drops entries with IsHide set.
                if (category == ShowName_ItemAll)
                {
                    foreach (var item in _paramManage.MotorInfo[axis])
                    {
                        if (!item.Value.IsHide)
                        {
                            paramAll.Add(item.Value);
                        }
                    }
                }
                else
                {
                    foreach (var item in _paramManage.MotorInfo[axis])
                    {
                        if (!item.Value.IsHide && item.Value.Category == category)
                        {
                            paramAll.Add(item.Value);
                        }
                    }
                }
            }
            return paramAll;
        }
    }
}
