/*
 * Backs up one servo axis to a .hrbk file and restores one from it. Each button opens a file
 * dialog, runs an alarm check on the selected axis, then hands the rest to a background Task. Both
 * directions work through a temporary axis that AddAxisTemp copies from the selected one, and they
 * chain CommAreaRw calls whose later steps run in callbacks given to ReadExtra. The fields
 * _axisKeep, _axisTemp and _backupWriteAdjustment carry state between those steps. Communication
 * failures go to AlarmManage.CommErrorSequence for the selected axis instead of setting the status
 * text.
 */
using Microsoft.Win32;
using log4net;
using MotorSupport.Param;
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using MotorSupport.Common;
using MotorSupport.Comm;
using MotorSupport.ViewModel;

namespace MotorSupport.Product
{
    /// <summary>
    /// View model bound to the backup window; it exposes the axis list, the read and write commands
    /// and one status text for each direction.
    /// </summary>
    public class ProductBackupVM : ViewModelBase
    {
        /// <summary>
        /// Outcome shown in the status text; ShowStatus turns each value into its message.
        /// </summary>
        private enum ProductBackup_ShowStatus
        {
            Initilize,
            Cancel,
            Error,
            Success
        }

        /// <summary>
        /// Static, so the dialog is shared by every instance and keeps the last chosen path;
        /// BackupRead_Sequence3 reads FileName from it after the background steps finish.
        /// </summary>
        private static readonly SaveFileDialog _saveDialog = new SaveFileDialog
        {
            Title = "バックアップ読み出し",
            FileName = "backup.hrbk",
            Filter = "バックアップファイル|*.hrbk",
            FilterIndex = 1
        };

        /// <summary>
        /// Static like _saveDialog; BackupWrite_Sequence reads its FileName on the worker thread to
        /// load the chosen file.
        /// </summary>
        private static readonly OpenFileDialog _openDialog = new OpenFileDialog
        {
            Title = "バックアップ書き込み",
            FileName = "backup.hrbk",
            Filter = "バックアップファイル|*.hrbk",
            FilterIndex = 1
        };

        /// <summary>
        /// Stays -1 until the constructor sets the first axis item's Id.
        /// </summary>
        private int _axisSelected = -1;
        private CommManage _commManage = CommManage.GetInstance();
        private ParamManage _paramManage = ParamManage.GetInstance();

        public ICommand Buttom_Read { private set; get; }                                    // バックアップ読み出しボタン
        public ICommand Buttom_Write { private set; get; }                                    // バックアップ書き込みボタン
        public ObservableCollection<ParamManage_AxisItem> AxisSource { get; private set; }   // ComboBox用
        public int AxisSelected
        {
            get { return _axisSelected; }
            set { SetProperty(ref _axisSelected, value); }
        }

        private string _readMsg;
        public string ReadMsg
        {
            get { return _readMsg; }
            private set { SetProperty(ref _readMsg, value); }
        }

        private string _writeMsg;
        public string WriteMsg
        {
            get { return _writeMsg; }
            private set { SetProperty(ref _writeMsg, value); }
        }

        /// <summary>
        /// Axis selected when an operation starts; alarm handling on failure uses this index, not
        /// the temporary one.
        /// </summary>
        private int _axisKeep;
        /// <summary>
        /// Index of the temporary axis copy that the communication steps run against, returned by
        /// AddAxisTemp.
        /// </summary>
        private int _axisTemp;
        private BackupAxisAdjustment _backupWriteAdjustment; // 書き込みの場合の異常時に使う調整ファイル保持

        /// <summary>
        /// Requires GetAxisItems to return at least one item, because the first item's Id becomes
        /// the default selection; both status texts start as the neutral message.
        /// </summary>
        public ProductBackupVM()
        {
            Buttom_Read = CreateCommand((v) => { BackupRead(); });
            Buttom_Write = CreateCommand((v) => { BackupWrite(); });

            AxisSource = _paramManage.GetAxisItems();
            AxisSelected = AxisSource[0].Id;

            ShowStatus_Init();
        }

        /// <summary>
        /// Resets both status texts, asks for the destination file, and starts the read on a worker
        /// thread only if the user confirms and Check_CommBefore passes for the selected axis. A
        /// failed check returns with the status left at the neutral message.
        /// </summary>
        private void BackupRead()
        {
            ShowStatus_Init();

            if (_saveDialog.ShowDialog() != true)
            {
                ReadMsg = ShowStatus(ProductBackup_ShowStatus.Cancel);
                return;
            }

            // Captured before the Task starts, so changing the ComboBox afterwards does not change
            // the axis the running sequence reports alarms for.
            _axisKeep = AxisSelected;

            bool checkResult = AlarmManage.GetInstance().Check_CommBefore(_axisKeep);
            if (!checkResult)
            {
                return;
            }

            Task.Run(() =>BackupRead_Sequence());
        }

        /// <summary>
        /// Same shape as BackupRead, but it opens an existing file and runs Check_ActionBefore with
        /// the ServoOff condition, so the restore starts only when that check passes.
        /// </summary>
        private void BackupWrite()
        {
            ShowStatus_Init();

            if (_openDialog.ShowDialog() != true)
            {
                WriteMsg = ShowStatus(ProductBackup_ShowStatus.Cancel);
                return;
            }

            _axisKeep = AxisSelected;

            bool checkResult = AlarmManage.GetInstance().Check_ActionBefore(_axisKeep, AlarmManage_CheckBasic.Non, AlarmManage_CheckMode.Non, AlarmManage_CheckServo.ServoOff);
            if (!checkResult)
            {
                return;
            }

            Task.Run(() => BackupWrite_Sequence());
        }

        /// <summary>
        /// First read step: creates the temporary axis, reads the normal area into it, then
        /// requests extra area 3. The chain continues in BackupRead_Sequence2 with the area 3 data.
        /// </summary>
        private void BackupRead_Sequence()
        {
            _axisTemp = AddAxisTemp(_axisKeep);
            // AddAxisTemp returns -1 when AddMotor fails; nothing was added, so there is nothing
            // to delete here.
            if (_axisTemp < 0)
            {
                ReadMsg = ShowStatus(ProductBackup_ShowStatus.Error);
                return;
            }

            var CommArea = new CommAreaRw(_axisTemp);

            var res1 = CommArea.ReadNormal(null, true);
            if(res1 != CommManage_Result.Success)
            {
                DeleteAxisTemp(_axisTemp);
                AlarmManage.GetInstance().CommErrorSequence(_axisKeep);
                return;
            }

            var res2 = CommArea.ReadExtra(3, BackupRead_Sequence2, false);
            if (res2 != CommManage_Result.Success)
            {
                DeleteAxisTemp(_axisTemp);
                AlarmManage.GetInstance().CommErrorSequence(_axisKeep);
                return;
            }
        }

        /// <summary>
        /// Second read step: converts the area 3 data into an IoTableFile of at most
        /// IoTable_RecordNumMax records, stores it under the temporary axis, then requests area 4,
        /// which BackupRead_Sequence3 handles.
        /// </summary>
        private void BackupRead_Sequence2(CommManage_Result result, CommManage_RwParameter[] data)
        {
            if (result != CommManage_Result.Success)
            {
                DeleteAxisTemp(_axisTemp);
                AlarmManage.GetInstance().CommErrorSequence(_axisKeep);
                return;
            }

            // IO設定の加工とファイルモデルへの格納
            IoTableFile iotable = _commManage.ToIoTable_FromCommData(data, ParamManage.IoTable_RecordNumMax);
            // Stored on the temporary axis so BackupRead_Sequence3 can take it from IoTableInfo
            // when it builds the file.
            _paramManage.IoTableInfo[_axisTemp] = iotable;

            var CommArea = new CommAreaRw(_axisTemp);

            result = CommArea.ReadExtra(4, BackupRead_Sequence3, false);
            if (result != CommManage_Result.Success)
            {
                DeleteAxisTemp(_axisTemp);
                AlarmManage.GetInstance().CommErrorSequence(_axisKeep);
                return;
            }
        }

        /// <summary>
        /// Final read step: builds a BackupAxisFile from the temporary axis's identity fields, its
        /// motor parameters, its IO table and four adjustment values taken from the area 4 data. It
        /// then saves the file to the chosen path and reports the result.
        /// </summary>
        private void BackupRead_Sequence3(CommManage_Result result, CommManage_RwParameter[] data)
        {
            if (result != CommManage_Result.Success)
            {
                DeleteAxisTemp(_axisTemp);
                AlarmManage.GetInstance().CommErrorSequence(_axisKeep);
                return;
            }

            var File = new BackupAxisFile();

            {
                File.AxisParam = new ProjectAxisParam();

                File.AxisParam.SlaveAddress = _paramManage.AxisInfo[_axisTemp].SlaveAddress;
                File.AxisParam.ShowName = _paramManage.AxisInfo[_axisTemp].ShowName;
                File.AxisParam.MotorName = _paramManage.AxisInfo[_axisTemp].MotorName;
                File.AxisParam.BoardName = _paramManage.AxisInfo[_axisTemp].BoardName;
                File.AxisParam.FormatType = _paramManage.AxisInfo[_axisTemp].FormatType;
                File.AxisParam.MachineryType = _paramManage.AxisInfo[_axisTemp].MachineryType;

                File.AxisParam.MotorParam = new System.Collections.Generic.List<ProjectMotorParam>();
                // Each MotorInfo entry becomes one address/data pair, in the collection's
                // enumeration order.
                foreach (var item in _paramManage.MotorInfo[_axisTemp])
                {
                    File.AxisParam.MotorParam.Add(new ProjectMotorParam
                    {
                        Address = item.Key,
                        Data = item.Value.Data
                    });
                }

                // The same IoTableFile that BackupRead_Sequence2 stored for this axis.
                File.AxisParam.IoTable = _paramManage.IoTableInfo[_axisTemp];
            }

            // 	BackupFile – adjustment
            //      Polepostion
            //      CorrectionSigPhase
            //      CorrectionAmp
            //      CorrectionGain
            {
                File.Adjustment = new BackupAxisAdjustment();
                int address;
                int index;

                address = (int)ParamManage.InfoAddress.PolePosition;
                // Each later search starts at the previous match, so the four addresses must
                // appear in data in this order: PolePosition, CorrectionSigPhase, CorrectionAmp,
                // CorrectionGain.
                index = Array.FindIndex(data, x => x.Address == address);
                File.Adjustment.PolePosition = data[index].Data;

                address = (int)ParamManage.InfoAddress.CorrectionSigPhase;
                index = Array.FindIndex(data, index, x => x.Address == address);
                // PolePosition above is stored without a cast, while this value and the next two
                // are cast to int.
                File.Adjustment.CorrectionSignalPhase = (int)data[index].Data;

                address = (int)ParamManage.InfoAddress.CorrectionAmp;
                index = Array.FindIndex(data, index, x => x.Address == address);
                File.Adjustment.CorrectionSignalAmp = (int)data[index].Data;

                address = (int)ParamManage.InfoAddress.CorrectionGain;
                index = Array.FindIndex(data, index, x => x.Address == address);
                File.Adjustment.CorrectionSignaGain = (int)data[index].Data;
            }

            // The temporary axis is deleted whether or not the save succeeds; only the status text
            // differs.
            bool saveResult = File.SaveFile(_saveDialog.FileName);
            if(!saveResult)
            {
                DeleteAxisTemp(_axisTemp);
                ReadMsg = ShowStatus(ProductBackup_ShowStatus.Error);
                return;
            }

            DeleteAxisTemp(_axisTemp);
            ReadMsg = ShowStatus(ProductBackup_ShowStatus.Success);
        }

        /// <summary>
        /// Restore: loads the file, creates the temporary axis, copies the file's motor parameters
        /// into it and writes them with WriteNormal, then writes the converted IO table to area 3.
        /// It then reads area 4 and continues in BackupWrite_Sequence2, which patches the
        /// adjustment values into that data.
        /// </summary>
        private void BackupWrite_Sequence()
        {
            var File = new BackupAxisFile();
            bool loadResult = File.LoadFile(_openDialog.FileName);

            // A file that fails to load ends the restore before any axis is created or any data is
            // sent.
            if (!loadResult)
            {
                WriteMsg = ShowStatus(ProductBackup_ShowStatus.Error);
                return;
            }

            _axisTemp = AddAxisTemp(_axisKeep);
            if (_axisTemp < 0)
            {
                WriteMsg = ShowStatus(ProductBackup_ShowStatus.Error);
                return;
            }

            {
                foreach(var item in File.AxisParam.MotorParam)
                {
                    // The values go into the temporary axis's parameter set; WriteNormal below
                    // runs against the same axis index.
                    _paramManage.SetMotorData(_axisTemp, item.Address, item.Data);
                }
            }

            var CommArea = new CommAreaRw(_axisTemp);
            var result = CommArea.WriteNormal(null, true);
            if (result != CommManage_Result.Success)
            {
                DeleteAxisTemp(_axisTemp);
                AlarmManage.GetInstance().CommErrorSequence(_axisKeep);
                return;
            }

            {
                // Converts the file's IO table into communication records for the temporary axis
                // before they are written to area 3.
                var iotable = _commManage.FromIoTable_ToCommData(_axisTemp, File.AxisParam.IoTable);
                result = CommArea.WriteExtra(3 , iotable, null, true);
                if (result != CommManage_Result.Success)
                {
                    DeleteAxisTemp(_axisTemp);
                    AlarmManage.GetInstance().CommErrorSequence(_axisKeep);
                    return;
                }

                // 調整ファイルの調整値を一時的に保持する
                _backupWriteAdjustment = File.Adjustment;

                // Area 4 is read back instead of being built from the file, so
                // BackupWrite_Sequence2 writes back the device's own values for every address
                // except the four adjustment ones.
                result = CommArea.ReadExtra(4, BackupWrite_Sequence2, false);
                if (result != CommManage_Result.Success)
                {
                    DeleteAxisTemp(_axisTemp);
                    AlarmManage.GetInstance().CommErrorSequence(_axisKeep);
                    return;
                }
            }
        }

        /// <summary>
        /// Final write step: overwrites the four adjustment addresses in the area 4 data with the
        /// values kept from the file and writes the area back. It then calls
        /// ProductParam_AfterWrite, WriteFlash and DriverReset in that order, deletes the temporary
        /// axis and reports success.
        /// </summary>
        private void BackupWrite_Sequence2(CommManage_Result result, CommManage_RwParameter[] data)
        {
            if (result != CommManage_Result.Success)
            {
                DeleteAxisTemp(_axisTemp);
                AlarmManage.GetInstance().CommErrorSequence(_axisKeep);
                return;
            }

            {
                int address;
                int index;

                address = (int)ParamManage.InfoAddress.PolePosition;
                // Uses the same ordered search as BackupRead_Sequence3, so the four addresses must
                // appear in the area 4 data in the same order.
                index = Array.FindIndex(data, x => x.Address == address);
                data[index].Data = _backupWriteAdjustment.PolePosition;

                address = (int)ParamManage.InfoAddress.CorrectionSigPhase;
                index = Array.FindIndex(data, index, x => x.Address == address);
                data[index].Data = _backupWriteAdjustment.CorrectionSignalPhase;

                address = (int)ParamManage.InfoAddress.CorrectionAmp;
                index = Array.FindIndex(data, index, x => x.Address == address);
                data[index].Data = _backupWriteAdjustment.CorrectionSignalAmp;

                address = (int)ParamManage.InfoAddress.CorrectionGain;
                index = Array.FindIndex(data, index, x => x.Address == address);
                data[index].Data = _backupWriteAdjustment.CorrectionSignaGain;
            }

            var CommArea = new CommAreaRw(_axisTemp); 
            result = CommArea.WriteExtra(4, data, null, true);
            if (result != CommManage_Result.Success)
            {
                DeleteAxisTemp(_axisTemp);
                AlarmManage.GetInstance().CommErrorSequence(_axisKeep);
                return;
            }

            {
                result = CommArea.ProductParam_AfterWrite();
                if (result != CommManage_Result.Success)
                {
                    DeleteAxisTemp(_axisTemp);
                    AlarmManage.GetInstance().CommErrorSequence(_axisKeep);
                    return;
                }
            }

            // WriteFlash runs only after both the area 4 write and ProductParam_AfterWrite have
            // succeeded.
            result = CommArea.WriteFlash(null, true);
            if (result != CommManage_Result.Success)
            {
                DeleteAxisTemp(_axisTemp);
                AlarmManage.GetInstance().CommErrorSequence(_axisKeep);
                return;
            }

            // The DriverReset result is not checked; success is reported once the flash write has
            // succeeded.
            _commManage.DriverReset(_axisTemp);
            DeleteAxisTemp(_axisTemp);
            WriteMsg = ShowStatus(ProductBackup_ShowStatus.Success);
        }

        /// <summary>
        /// Maps a status to its display text. The logged fallback returns an empty string and is
        /// reached only for a value outside the four enum members.
        /// </summary>
        private string ShowStatus(ProductBackup_ShowStatus status)
        {
            switch(status)
            {
                case ProductBackup_ShowStatus.Initilize:
                    return "ステータス :  -";

                case ProductBackup_ShowStatus.Cancel:
                    return "ステータス :  キャンセル";

                case ProductBackup_ShowStatus.Error:
                    return "ステータス :  失敗";

                case ProductBackup_ShowStatus.Success:
                    return "ステータス :  成功";
            }

            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            log.Error("case文の異常");
            return "";
        }

        /// <summary>
        /// Called at the start of both operations, so starting a read also clears the last write
        /// status, and starting a write clears the last read status.
        /// </summary>
        private void ShowStatus_Init()
        {
            ReadMsg = ShowStatus(ProductBackup_ShowStatus.Initilize);
            WriteMsg = ShowStatus(ProductBackup_ShowStatus.Initilize);
        }

        /// <summary>
        /// Adds a motor to ParamManage with the same motor name, board name, slave address, show
        /// name and machinery type as axisCopy. It returns the last index of AxisInfo as the new
        /// axis, or -1 if AddMotor fails. Example: with axes 0 and 1, a successful add makes Count
        /// 3 and returns 2.
        /// </summary>
        private int AddAxisTemp(int axisCopy)
        {
            AxisParam axisparam = _paramManage.AxisInfo[axisCopy];

            bool addResult = _paramManage.AddMotor(axisparam.MotorName, axisparam.BoardName, axisparam.SlaveAddress, axisparam.ShowName, axisparam.MachineryType);
            if (!addResult)
            {
                return -1;
            }

            int axis = _paramManage.AxisInfo.Count -1;
            return axis;
        }

        /// <summary>
        /// Callers pass the index that AddAxisTemp returned for the current operation.
        /// </summary>
        private void DeleteAxisTemp(int axis)
        {
            _paramManage.DeleteMotor(axis);
        }
    }
}
