/*
 * Drives an editing screen for a per-axis I/O command operation table. Rows are loaded from the
 * project's IoTableInfo for the selected axis into DataList, edited in the UI, and moved to or
 * from the device, a .hrio file, or back into the project. Device reads and writes start through
 * CommAreaRw and finish in callbacks that convert between comm parameters and IoTableFile.
 * RecordNum decides which rows are enabled. Each reassignment of DataList or a newly selected row
 * redraws a speed-over-time profile of the selected row with OxyPlot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Effects;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Windows.Input;
using Microsoft.Win32;
using log4net;
using MotorSupport.ViewModel;
using MotorSupport.Common;
using MotorSupport.Param;
using MotorSupport.Comm;
using MotorSupport.CalcMotor;

namespace MotorSupport.TestRun
{
    public class IoTableConfigVM : ViewModelBase
    {
        #region メッセージ用変数

        /// <summary>
        /// Only the message of the action that ran is moved off Msg_Init, so a write whose device
        /// step or project save fails, or a read whose device step fails, leaves its status at
        /// Msg_Init.
        /// </summary>
        private static readonly string Msg_Init = "ステータス :  -";
        private static readonly string Msg_Success = "ステータス :  成功";
        private static readonly string Msg_Error = "ステータス :  失敗";
        private static readonly string Msg_Cancel = "ステータス :  キャンセル";

        #endregion

        #region 画面表示用

        private string _msgDataWrite;
        public ICommand Buttom_DataWrite { get; private set; }
        public string MsgDataWrite
        {
            get { return _msgDataWrite; }
            private set
            {
                SetProperty(ref _msgDataWrite, value);
            }
        }

        private string _msgDataRead;
        public ICommand Buttom_DataRead { get; private set; }
        public string MsgDataRead
        {
            get { return _msgDataRead; }
            private set
            {
                SetProperty(ref _msgDataRead, value);
            }
        }

        private string _msgFileLoad;
        public ICommand Buttom_FileLoad { get; private set; }
        public string MsgFileLoad
        {
            get { return _msgFileLoad; }
            private set
            {
                SetProperty(ref _msgFileLoad, value);
            }
        }

        private string _msgFileSave;
        public ICommand Buttom_FileSave { get; private set; }
        public string MsgFileSave
        {
            get { return _msgFileSave; }
            private set
            {
                SetProperty(ref _msgFileSave, value);
            }
        }


        public ObservableCollection<ParamManage_AxisItem> AxisSource { get; private set; }
        private int _axisSelected = -1;

        /// <summary>
        /// Changing the axis resets the status messages, shows that axis's machinery description
        /// and reloads the table from the project; assigning the current value again does nothing
        /// because SetProperty reports no change.
        /// </summary>
        public int AxisSelected
        {
            get { return _axisSelected; }
            set
            {
                if (!SetProperty(ref _axisSelected, value)) { return; }

                MsgInit();
                MachineryParam machinery = _paramManage.GetMachineryInfo(AxisSelected);
                MachineryName = machinery.Description;

                //表示データ更新
                SetDataList(AxisSelected);
            }
        }

        private string _machineryName;
        public string MachineryName
        {
            get { return _machineryName; }
            private set
            {
                SetProperty(ref _machineryName, value);
            }
        }

        private int _recordNum;
        public int RecordNum
        {
            get { return _recordNum; }
            set
            {
                // A changed count is applied by rebuilding DataList as a new list holding the same
                // row objects: the new list reference gets past the DataList setter's identity
                // check, so the table is notified and IsEnable is recomputed.
                if (!SetProperty(ref _recordNum, value)) { return; }
                //テーブルにRecordNumを反映
                DataList = DataListCheck(new List<IoTableConfigDataUnit>(DataList));
            }
        }

        private List<IoTableConfigDataUnit> _dataList;
        public List<IoTableConfigDataUnit> DataList
        {
            get { return _dataList; }
            set
            {
                // Only a different list instance is applied, so callers that want a refresh with
                // the same rows pass a fresh list.
                if (_dataList == value) { return; }
                _dataList = value;

                //UI上の選択状態を維持するために、データが不変ならSelectedではなくDatのみ書き換える
                IoTableConfigDataUnit tmp = DataListSelected;
                // DataListSelected ignores null and an unchanged value, so these two assignments
                // leave the selection field as it was; the profile is therefore redrawn explicitly
                // below, after the list notification.
                DataListSelected = null;
                OnPropertyChanged("DataList");
                DataListSelected = tmp;
                //新規登録時はここでグラフを描く
                if (DataListSelected != null)
                {
                    ShowProfile();
                }
            }
        }

        private IoTableConfigDataUnit _dataListSelected;
        public IoTableConfigDataUnit DataListSelected
        {
            get { return _dataListSelected; }
            set
            {
                if (_dataListSelected == value) { return; }
                // Null is ignored, so once a row is selected this setter cannot clear the
                // selection; a different row raises the notification and redraws the graph.
                if (value == null) { return; }
                _dataListSelected = value;

                OnPropertyChanged("DataListSelected");
                //既存選択時はここでグラフを描く
                ShowProfile();

            }
        }
        //表示用リストの操作可,不可表示切り替え
        private List<IoTableConfigDataUnit> DataListCheck(List<IoTableConfigDataUnit> dataBuffer)
        {
            // Rows whose Num is below RecordNum are enabled and the rest disabled, e.g. RecordNum
            // 3 enables Num 0, 1 and 2 and disables Num 3 onward. The passed list's row objects
            // are changed in place and the same list is returned.
            for (int i = 0; i < dataBuffer.Count; i++)
            {
                if (dataBuffer[i].Num < RecordNum)
                {
                    dataBuffer[i].IsEnable = true;
                }
                else
                {
                    dataBuffer[i].IsEnable = false;
                }
            }
            return dataBuffer;
        }


        /// <summary>
        /// Shared parameter store supplying axis items, machinery info, motor info, IoTableInfo and
        /// the project file path.
        /// </summary>
        private readonly ParamManage _paramManage = ParamManage.GetInstance();
        #endregion



        public IoTableConfigVM()
        {
            //ボタン
            Buttom_DataWrite = CreateCommand(o => DataWrite());
            Buttom_DataRead = CreateCommand(o => DataRead());
            Buttom_FileLoad = CreateCommand(o => LoadFile());
            Buttom_FileSave = CreateCommand(o => SaveFile());
            MsgInit();
            AxisSource = _paramManage.GetAxisItems();
            // Assigning the first axis item's Id runs the AxisSelected setter, which already loads
            // the table; AxisSource must hold at least one item or the indexing throws.
            AxisSelected = AxisSource[0].Id;
            //表示データ更新
            SetDataList(AxisSelected);
        }


        #region 通信コマンド、データ移行処理

        /// <summary>
        /// Passed as the first argument to both WriteExtra and ReadExtra, so reads and writes use
        /// the same value.
        /// </summary>
        private const int COMM_NUM = 3;

        /// <summary>
        /// Builds display rows from the project's stored table for the axis, copying each stored
        /// field and enabling each row before RecordNum is applied.
        /// </summary>
        private void SetDataList(int axis)
        {
            var dataBuffer = new List<IoTableConfigDataUnit>();
            IoTableFile ioTableFile = _paramManage.IoTableInfo[axis];
            //回数分取り出し代入
            for (int i = 0; i < ioTableFile.Data.Count; i++)
            {
                IoTableFileUnit fileData = ioTableFile.Data[i];

                dataBuffer.Add(new IoTableConfigDataUnit()
                {
                    Num = fileData.Num,
                    Position = fileData.Position,
                    Speed = fileData.Speed,
                    AccelerationTime = fileData.AccelerationTime,
                    WaitTime = fileData.WaitTime,
                    NumNext = fileData.NumNext,
                    PositionMethod = fileData.PositionMethod,
                    IsEnable = true
                });
                DataList = dataBuffer;
                DataListSelected = DataList[0];
                //テーブルにRecodeNum未反映
                _recordNum = -1;
                // Setting the backing field to -1 first makes the RecordNum setter see a change
                // even when the new axis has the same count, so IsEnable is recomputed from the
                // stored RecordNum whenever that value is not -1.
                RecordNum = ioTableFile.RecordNum;
            }
        }

        /// <summary>
        /// Replaces the axis's table in the project with the current rows, including Num, and
        /// writes the whole project to ProjectFilePath; SaveProject's result is returned so the
        /// caller can hold back the success message.
        /// </summary>
        private bool SaveDataList(int axis)
        {
            var ioTableFile = new IoTableFile();
            //テーブルにrecodeNum反映
            ioTableFile.RecordNum = RecordNum;
            ioTableFile.Data = new List<IoTableFileUnit>();
            //ioTableFile.Data[i]には新規領域は作られないため必要分作る
            foreach (var unit in DataList)
            {
                ioTableFile.Data.Add(new IoTableFileUnit()
                {
                    Num = unit.Num,
                    Position = unit.Position,
                    Speed = unit.Speed,
                    AccelerationTime = unit.AccelerationTime,
                    WaitTime = unit.WaitTime,
                    NumNext = unit.NumNext,
                    PositionMethod = unit.PositionMethod
                });
            }
            //プロジェクトに登録
            _paramManage.IoTableInfo[axis] = ioTableFile;
            return _paramManage.SaveProject(_paramManage.ProjectFilePath);
        }


        /// <summary>
        /// Sends the displayed table to the device for the selected axis. AlarmManage must approve
        /// first, with ServoOff passed as the servo condition; the rows go through
        /// FromShowList_ToFormat and FromIoTable_ToCommData. A non-success result from starting the
        /// write triggers CommErrorSequence; otherwise completion arrives in DataWrite_Callback.
        /// </summary>
        private void DataWrite()
        {


            MsgInit();


            bool check = AlarmManage.GetInstance().Check_ActionBefore(AxisSelected, AlarmManage_CheckBasic.Non, AlarmManage_CheckMode.Non, AlarmManage_CheckServo.ServoOff);
            if (check == false) { return; }


            IoTableFile table = FromShowList_ToFormat();
            CommManage_RwParameter[] targetData = CommManage.GetInstance().FromIoTable_ToCommData(AxisSelected, table);
            var target = new CommAreaRw(AxisSelected);
            CommManage_Result result = target.WriteExtra(COMM_NUM, targetData, DataWrite_Callback, false);
            if (result != CommManage_Result.Success)
            {
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
            }
        }

        //データ書込のコールバック
        private void DataWrite_Callback(CommManage_Result result)
        {
            if (result != CommManage_Result.Success)
            {
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
            }
            else
            {
                // The project is saved only after the device reports success, so the stored table
                // matches what was written; if saving fails the status stays at Msg_Init.
                bool check = SaveDataList(AxisSelected);
                if (check == false) { return; }
                MsgDataWrite = Msg_Success;
            }
        }

        /// <summary>
        /// Reads the table from the device once Check_CommBefore approves; the data is handled in
        /// DataRead_Callback, and a failed start triggers CommErrorSequence.
        /// </summary>
        private void DataRead()
        {


            MsgInit();


            bool check = AlarmManage.GetInstance().Check_CommBefore(AxisSelected);
            if (check == false) { return; }


            var target = new CommAreaRw(AxisSelected);
            CommManage_Result result = target.ReadExtra(COMM_NUM, DataRead_Callback, false);
            if (result != CommManage_Result.Success)
            {
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
            }
        }

        //データ読込のコールバック
        private void DataRead_Callback(CommManage_Result result, CommManage_RwParameter[] readData)
        {
            if (result != CommManage_Result.Success)
            {
                AlarmManage.GetInstance().CommErrorSequence(AxisSelected);
            }
            else
            {
                // The comm parameters are converted with IoTable_RecordNumMax as the row limit,
                // then merged into the existing rows rather than replacing them.
                IoTableFile ioTableFile = CommManage.GetInstance().ToIoTable_FromCommData(readData, ParamManage.IoTable_RecordNumMax);
                ToShowList_FromFormat(ioTableFile);
                MsgDataRead = Msg_Success;
            }
        }


        private void MsgInit()
        {
            MsgDataWrite = Msg_Init;
            MsgDataRead = Msg_Init;
            MsgFileLoad = Msg_Init;
            MsgFileSave = Msg_Init;
        }


        //表示データから変換(ファイルからの読み込み、機器からの読み込み用)
        private void ToShowList_FromFormat(IoTableFile format)
        {
            // RecordNum is set first, which already recomputes IsEnable; the loop below then
            // overwrites the row values in place. The list is copied only so that the DataList
            // setter sees a new instance.
            RecordNum = format.RecordNum;

            List<IoTableConfigDataUnit> dataBuffer = new List<IoTableConfigDataUnit>(DataList);
            // The loop runs over DataList.Count, so format.Data must hold at least that many
            // entries or the indexing throws; Num is not copied, so rows keep their existing
            // numbers.
            for (int i = 0; i < DataList.Count; i++)
            {
                dataBuffer[i].Position = format.Data[i].Position;
                dataBuffer[i].Speed = format.Data[i].Speed;
                dataBuffer[i].AccelerationTime = format.Data[i].AccelerationTime;
                dataBuffer[i].WaitTime = format.Data[i].WaitTime;
                dataBuffer[i].NumNext = format.Data[i].NumNext;
                dataBuffer[i].PositionMethod = format.Data[i].PositionMethod;
            }
            DataList = DataListCheck(dataBuffer);
        }


        //表示データを変換(ファイルへの書き込み、機器への書き込み用)
        private IoTableFile FromShowList_ToFormat()
        {
            // Rows are converted in list order; Num is not set here, unlike SaveDataList.
            var target = new IoTableFile()
            {
                RecordNum = RecordNum,
                Data = new List<IoTableFileUnit>()
            };
            for (int i = 0; i < DataList.Count; i++)
            {
                target.Data.Add(new IoTableFileUnit());
                target.Data[i].Position = DataList[i].Position;
                target.Data[i].Speed = DataList[i].Speed;
                target.Data[i].AccelerationTime = DataList[i].AccelerationTime;
                target.Data[i].WaitTime = DataList[i].WaitTime;
                target.Data[i].NumNext = DataList[i].NumNext;
                target.Data[i].PositionMethod = DataList[i].PositionMethod;
            }
            return target;
        }


        #endregion

        #region ファイル読み込み処理

        /// <summary>
        /// Static, so one dialog is shared by every instance of this view model and the last chosen
        /// file name is offered again next time.
        /// </summary>
        private static readonly OpenFileDialog _loadDialog = new OpenFileDialog()
        {
            Title = "ファイルを開く",
            FileName = "iodata.hrio",
            Filter = "I/O指令運転データ|*.hrio",
            FilterIndex = 1
        };


        private static readonly SaveFileDialog _saveDialog = new SaveFileDialog()
        {
            Title = "ファイルに保存",
            FileName = "iodata.hrio",
            Filter = "I/O指令運転データ|*.hrio",
            FilterIndex = 1
        };


        private void LoadFile()
        {


            MsgInit();


            bool? result = _loadDialog.ShowDialog();
            // Anything other than true, including closing the dialog, is reported as Cancel.
            if (result != true)
            {
                MsgFileLoad = Msg_Cancel;
                return;
            }

            var ioTableFile = new IoTableFile();
            bool check = ioTableFile.LoadFile(_loadDialog.FileName);
            // A false return from LoadFile leaves the table unchanged and reports Error.
            if (check == false)
            {
                MsgFileLoad = Msg_Error;
                return;
            }
            //ファイルから読んだものを表示に反映
            ToShowList_FromFormat(ioTableFile);
            MsgFileLoad = Msg_Success;
        }


        private void SaveFile()
        {


            MsgInit();


            bool? result = _saveDialog.ShowDialog();
            if (result != true)
            {
                MsgFileSave = Msg_Cancel;
                return;
            }

            IoTableFile ioTableFile = FromShowList_ToFormat();
            bool check = ioTableFile.SaveFile(_saveDialog.FileName);
            if (check == false)
            {
                MsgFileSave = Msg_Error;
                return;
            }

            MsgFileSave = Msg_Success;
        }

        #endregion


        //プロファイル計算
        private List<CalcMotorPlotData> GetProfiles(MachineryType type)
        {
            // Returns null when the machinery type has no case, which is only logged. Both cases
            // pass the same inputs: motor parameter 0x08A2 of the axis and the selected row's
            // Speed, AccelerationTime and Position.
            List<CalcMotorPlotData> profiles = null;

            switch (type)
            {
                case MachineryType.RotaryReducer:
                    profiles = CalcMotorProfile.CalcRotaryReducer(_paramManage.MotorInfo[AxisSelected][0x08A2].Data, DataListSelected.Speed, DataListSelected.AccelerationTime, DataListSelected.Position);
                    break;

                case MachineryType.BallScrew:
                    profiles = CalcMotorProfile.CalcBallScew(_paramManage.MotorInfo[AxisSelected][0x08A2].Data, DataListSelected.Speed, DataListSelected.AccelerationTime, DataListSelected.Position);
                    break;

                default:
                    log4net.ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
                    log.Error("case文の異常");
                    break;
            }

            return profiles;
        }


        #region グラフ処理


        private PlotModel _graphModel;
        public PlotModel GraphModel
        {
            get { return _graphModel; }
            private set { SetProperty(ref _graphModel, value); }
        }

        /// <summary>
        /// Builds a new PlotModel on each call and assigns it to GraphModel, which notifies the
        /// view; DataListSelected must be set because GetProfiles reads its values.
        /// </summary>
        private void ShowProfile()
        {

            var model = new PlotModel();

            MachineryParam machinery = _paramManage.GetMachineryInfo(AxisSelected);
            List<CalcMotorPlotData> profiles = GetProfiles(machinery.Type);


            //=== グラフを作成 ===
            //X軸 (時刻軸)
            double rangeTimeMin = profiles[0].x;
            // The time axis spans the first to the last profile x with a 10% margin on each side,
            // e.g. x from 0 to 200 gives a margin of 20 and an axis from -20 to 220; this takes
            // the profile points as ordered by x.
            double rangeTimeMax = profiles[profiles.Count - 1].x;
            double allowedRange = Math.Abs(rangeTimeMax - rangeTimeMin) * 0.1;

            var chX = new LinearAxis()
            {
                Position = AxisPosition.Bottom,
                EndPosition = 1.0,
                AxislineColor = OxyColors.White,
                MajorGridlineColor = OxyColors.Gray,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineColor = OxyColors.Gray,
                TicklineColor = OxyColors.White,
                TextColor = OxyColors.White,
                Maximum = rangeTimeMax + allowedRange,
                Minimum = rangeTimeMin - allowedRange,
                Title = "Time[ms]",
                TitleColor = OxyColors.White,
                Key = "ChX",
            };
            model.Axes.Add(chX);

            //Y軸 (速度軸)
            double rangeSpeedMin = double.MaxValue;
            double rangeSpeedMax = double.MinValue;
            for (int n = 0; n < profiles.Count; ++n)
            {
                if (profiles[n].speed < rangeSpeedMin) rangeSpeedMin = profiles[n].speed;
                if (profiles[n].speed > rangeSpeedMax) rangeSpeedMax = profiles[n].speed;
            }
            // The speed axis uses the observed minimum and maximum with a 20% margin, e.g. speeds
            // 0 to 1000 give a margin of 200 and an axis from -200 to 1200.
            allowedRange = Math.Abs(rangeSpeedMax - rangeSpeedMin) * 0.2;

            var chY = new LinearAxis()
            {
                Position = AxisPosition.Left,
                EndPosition = 1.0,
                AxislineColor = OxyColors.White,
                MajorGridlineColor = OxyColors.Gray,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineColor = OxyColors.Gray,
                TicklineColor = OxyColors.White,
                TextColor = OxyColors.White,
                Maximum = rangeSpeedMax + allowedRange,
                Minimum = rangeSpeedMin - allowedRange,
                Title = "速度" + machinery.SpeedUnit,
                TitleColor = OxyColors.White,
                Key = "ChY",
            };
            model.Axes.Add(chY);

            //プロットデータ
            var posDat = new LineSeries()
            {
                Color = OxyColors.Red
            };
            for (int n = 0; n < profiles.Count; ++n)
            {
                posDat.Points.Add(new DataPoint(profiles[n].x, profiles[n].speed));
            }
            // The keys bind the series to the ChX and ChY axes added above.
            posDat.YAxisKey = "ChY";
            posDat.XAxisKey = "ChX";
            model.Series.Add(posDat);

            GraphModel = model;
        }

        #endregion
    }





    //I/O指令運転データ１件をまとめたクラス
    public class IoTableConfigDataUnit
    {
        /// <summary>
        /// One table row. Num identifies the row and is compared with RecordNum; the other values
        /// are carried between file, device and project.
        /// </summary>
        public int Num { get; set; }
        public double Position { get; set; }
        public double Speed { get; set; }
        public int AccelerationTime { get; set; }
        public int WaitTime { get; set; }
        public int NumNext { get; set; }
        public int PositionMethod { get; set; }

        /// <summary>
        /// Set by DataListCheck: true when Num is below RecordNum.
        /// </summary>
        public bool IsEnable { get; set; }
    }
}
