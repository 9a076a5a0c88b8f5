/*
 * Backs a dialog that moves one special data area of a selected axis between the device and a
 * file, over the shared communication link. MotorRead saves the data read from the device to a
 * file picked in a save dialog; MotorWrite sends a file picked in an open dialog. Both go through
 * CommAreaRw using the chosen axis and data ID. Status text comes from CommStatusMsg: Start as
 * each action begins, again with true once a file is chosen, then Stop or StopComm. The final
 * status is set at once on an early failure, or later by the callback handed to CommAreaRw.
 */
using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.Param;
using MotorSupport.ViewModel;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Windows.Input;


namespace MotorSupport.Menu
{
    public class SpecialDataRwVM : ViewModelBase
    {
        public ICommand Buttom_MotorRead { get; private set; }
        public ICommand Buttom_MotorWrite { get; private set; }

        public ObservableCollection<ParamManage_AxisItem> AxisSource { get; set; }
        public int AxisSelected
        {
            get => _axisSelected;
            set => SetProperty(ref _axisSelected, value);
        }

        /// <summary>
        /// IdSelected holds the Id value passed to CommAreaRw, not a list position; the ids are 1
        /// to 4 and then 10.
        /// </summary>
        public ObservableCollection<ComboBoxBase> IdSource { get; set; }
        public int IdSelected
        {
            get => _idSelected;
            set => SetProperty(ref _idSelected, value);
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }
        private int _axisSelected;
        private int _idSelected;
        private string _statusMessage = "";

        /// <summary>
        /// FilterIndex is 1-based, so 2 selects the CSV filter by default.
        /// </summary>
        private static readonly SaveFileDialog _motorReadDialog
            = new SaveFileDialog()
            {
                Title = "読み出し後の保存ファイル",
                FileName = "special.csv",
                Filter = "すべてのファイル|*.*|CSV ファイル|*.csv",
                FilterIndex = 2
            };
        private static readonly OpenFileDialog _motorWriteDialog
            = new OpenFileDialog()
            {
                Title = "書き込みの対象ファイル",
                FileName = "special.csv",
                Filter = "すべてのファイル|*.*|CSV ファイル|*.csv",
                FilterIndex = 2
            };

        private readonly CommManage _commManage = CommManage.GetInstance();
        private readonly CommStatusMsg _commStatusMsg = new CommStatusMsg();


        public SpecialDataRwVM()
        {
            this.Buttom_MotorRead = this.CreateCommand(v => { this.MotorRead(); });
            this.Buttom_MotorWrite = this.CreateCommand(v => { this.MotorWrite(); });

            ParamManage paramManage = ParamManage.GetInstance();
            this.AxisSource = paramManage.GetAxisItems();
            // This needs at least one axis in AxisSource.
            this.AxisSelected = this.AxisSource[0].Id;

            this.IdSource = new ObservableCollection<ComboBoxBase>()
            {
                new ComboBoxBase() { Id = 1, Description = "1 : 弱め磁束制御のｑ軸最大電流テーブル" },
                new ComboBoxBase() { Id = 2, Description = "2 : 弱め磁束制御のid/iq軸比率テーブル" },
                new ComboBoxBase() { Id = 3, Description = "3 : I/O指令運転テーブル" },
                new ComboBoxBase() { Id = 4, Description = "4 : 個体調整データ" },
                new ComboBoxBase() { Id = 10, Description = "10 : 周波数特性解析用データ" },
            };
            this.IdSelected = this.IdSource[0].Id;
        }

        private void MotorRead()
        {
            this.StatusMessage = _commStatusMsg.Start("MotorRead", false);

            // The link is checked before the file dialog opens, so no file is asked for while the
            // port is closed.
            if (!_commManage.IsOpen())
            {
                this.StatusMessage = _commStatusMsg.Stop("ErrorClosed");
                return;
            }

            //ダイアログ表示
            bool? result = _motorReadDialog.ShowDialog();

            if (!(result == true))
            {
                //キャンセルなら何もしない
                this.StatusMessage = _commStatusMsg.Stop("Cancel");
                return;
            }
            this.StatusMessage = _commStatusMsg.Start("MotorRead", true);

            CommAreaRw commRw = new CommAreaRw(this.AxisSelected);
            var result2 = commRw.ReadExtraWithFile(this.IdSelected, _motorReadDialog.FileName, this.MotorRead_Callback, false);
            // A failing return value is reported here; otherwise the closing status is left to
            // MotorRead_Callback.
            if (result2 != CommManage_Result.Success)
            {
                this.StatusMessage = _commStatusMsg.StopComm(result2);
            }
        }

        private void MotorRead_Callback
            ( CommManage_Result result
            , CommManage_RwParameter[] readData            
            , string fileErrorMsg)
        {
            // A non-null fileErrorMsg takes precedence over the communication result, so file
            // errors show as their own text; a success result shows "Success".
            if (result != CommManage_Result.Success)
            {
                if (fileErrorMsg != null)
                {
                    this.StatusMessage = _commStatusMsg.Stop(fileErrorMsg);
                }
                else
                {
                    this.StatusMessage = _commStatusMsg.StopComm(result);
                }
            }
            else this.StatusMessage = _commStatusMsg.Stop("Success");
        }

        private void MotorWrite()
        {
            this.StatusMessage = _commStatusMsg.Start("MotorWrite", false);

            if (!_commManage.IsOpen())
            {
                this.StatusMessage = _commStatusMsg.Stop("ErrorClosed");
                return;
            }

            //ダイアログ表示
            bool? result = _motorWriteDialog.ShowDialog();

            if (!(result == true))
            {
                //キャンセルなら何もしない
                this.StatusMessage = _commStatusMsg.Stop("Cancel");
                return;
            }
            this.StatusMessage = _commStatusMsg.Start("MotorWrite", true);

            CommAreaRw commRw = new CommAreaRw(this.AxisSelected);
            // File errors come back through the out parameter and, when present, take precedence
            // over the communication result, as in MotorRead_Callback.
            var result2 = commRw.WriteExtraWithFile(this.IdSelected, _motorWriteDialog.FileName, this.MotorWrite_Callback, false, out string fileErrorMsg);
            if (result2 != CommManage_Result.Success)
            {
                if (fileErrorMsg != null)
                {
                    this.StatusMessage = _commStatusMsg.Stop(fileErrorMsg);
                }
                else
                {
                    this.StatusMessage = _commStatusMsg.StopComm(result2);
                }
            }
        }
        private void MotorWrite_Callback(CommManage_Result result)
        {
            // Every outcome, including success, goes through StopComm.
            this.StatusMessage = _commStatusMsg.StopComm(result);
        }
    }
}
