/*
 * Writes hand-entered correction-signal values to one axis. The command clears the status, returns
 * early if the link is closed or the axis reports an error, then writes phase, amplitude and gain
 * in one CommandWrite. Only if that succeeds does it write 0 to address 2096. ConfigMsg shows the
 * outcome, and any change to the axis or a value resets it to the idle dash.
 */
using System.Collections.ObjectModel;
using System.Windows;

using MotorSupport.Comm;
using MotorSupport.Common;
using MotorSupport.Param;
using MotorSupport.ViewModel;

namespace MotorSupport.ResolverTest
{
    /// <summary>
    /// CsigConfig.xaml の相互作用ロジック
    /// </summary>
    public partial class CsigConfig : Window
    {
        public CsigConfig()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// View model for the manual correction-signal settings; Buttom_Config applies the three values
    /// to the selected axis.
    /// </summary>
    internal class CsigConfigVM : ViewModelBase
    {
        public ObservableCollection<ParamManage_AxisItem> AxisSource { get; private set; }
        /// <summary>
        /// Stays -1 only until the constructor selects the first axis item.
        /// </summary>
        private int _axisSelected = -1;
        public int AxisSelected
        {
            get => _axisSelected;
            set
            {
                if (_axisSelected == value) return;
                _axisSelected = value;
                OnPropertyChanged(nameof(AxisSelected));
                // Each input setter clears the status, so a result is never shown next to inputs
                // it was not produced from.
                CsigConfig_MsgInit();
            }
        }
        private int _csigShift = 0;
        public int CsigShift
        {
            get => _csigShift;
            set
            {
                if (_csigShift == value) return;
                _csigShift = value;
                OnPropertyChanged(nameof(CsigShift));
                CsigConfig_MsgInit();
            }
        }
        private int _csigAmp = 0;
        public int CsigAmp
        {
            get => _csigAmp;
            set
            {
                if (_csigAmp == value) return;
                _csigAmp = value;
                OnPropertyChanged(nameof(CsigAmp));
                CsigConfig_MsgInit();
            }
        }
        private int _csigCcgsl = 0;
        public int CsigCcgsl
        {
            get => _csigCcgsl;
            set
            {
                if (_csigCcgsl == value) return;
                _csigCcgsl = value;
                OnPropertyChanged(nameof(CsigCcgsl));
                CsigConfig_MsgInit();
            }
        }
        public System.Windows.Input.ICommand Buttom_Config { get; private set; }
        private string _configMsg;
        public string ConfigMsg
        {
            get => _configMsg;
            private set => SetProperty(ref _configMsg, value);
        }
        private readonly CommManage _commManage = CommManage.GetInstance();
        private readonly ParamManage _paramManage = ParamManage.GetInstance();

        /**
         * 列挙
         */
        private enum CsigConfigStatus
        {
            Init,
            Finish,
        }

        /**
         * コンストラクタ
         */
        public CsigConfigVM()
        {
            AxisSource = _paramManage.GetAxisItems();
            // Setting AxisSelected here also initialises the status through its setter.
            AxisSelected = AxisSource[0].Id;
            Buttom_Config = CreateCommand(obj => { CsigConfig(); });
            CsigConfig_MsgInit();
        }

        /**
         * CSIG手動設定(設定処理)
         */
        private void CsigConfig()
        {
            // Clears the previous result before the checks, so an early return leaves the dash
            // showing.
            CsigConfig_MsgInit();
            if(CsigConfig_CheckAlerm())
            {
                return;
            }
            // All three values target the selected axis at addresses taken from
            // ParamManage.InfoAddress and go out in a single write call.
            CommManage_RwParameter[] writeParams =
            [
                new CommManage_RwParameter() { Axis=AxisSelected, Address=(int)ParamManage.InfoAddress.CorrectionSigPhase, Data=CsigShift },
                new CommManage_RwParameter() { Axis=AxisSelected, Address=(int)ParamManage.InfoAddress.CorrectionAmp, Data=CsigAmp },
                new CommManage_RwParameter() { Axis=AxisSelected, Address=(int)ParamManage.InfoAddress.CorrectionGain, Data=CsigCcgsl }
            ];
            //設定
            CommManage_Result result = _commManage.CommandWrite(writeParams);
            // If the first write fails, the second write is not sent.
            if (result != CommManage_Result.Success)
            {
                ConfigMsg = CsigConfig_GetStatusMsg(CsigConfigStatus.Finish, result);
                return;
            }

            //位相反転 = 0
            writeParams =
            [
                new CommManage_RwParameter() { Axis=AxisSelected, Address=2096, Data=0 }
            ];
            //設定
            result = _commManage.CommandWrite(writeParams);
            // The message reflects only the second write, because reaching it means the first one
            // succeeded.
            ConfigMsg = CsigConfig_GetStatusMsg(CsigConfigStatus.Finish, result);
        }

        /**
         * CSIG手動設定前のアラームチェック
         */
        private bool CsigConfig_CheckAlerm()
        {
            // Returns true and shows the alarm window when the link is closed (id -1) or when the
            // selected axis reports an error code (under its slave address).
            AlermManage alermManage = AlermManage.GetInstance();
            WindowManage windowManage = WindowManage.GetInstance();
            if (!_commManage.IsOpen())
            {
                alermManage.addCurrentAlerm(-1, 101);
                windowManage.MainWindow_ShowAlerm();
                return true;
            }
            bool isError = _commManage.CheckErrorInfo(AxisSelected, out int code, out string msg);
            if (isError)
            {
                int id = _paramManage.AxisInfo[AxisSelected].SlaveAddress;
                alermManage.addCurrentAlerm(id, code);
                windowManage.MainWindow_ShowAlerm();
                return true;
            }
            return false;
        }

        /**
         * ステータスメッセージ生成
         */
        private string CsigConfig_GetStatusMsg(CsigConfigStatus status, CommManage_Result result)
        {
            // Init gives the dash; Finish shows the result's enum name, or 完了 on success.
            if (status == CsigConfigStatus.Init)
            {
                return "ステータス :  -";
            }
            if (result != CommManage_Result.Success)
            {
                return "ステータス :  " + result.ToString();
            }
            return "ステータス :  完了";
        }

        /**
         * ステータスメッセージ初期化
         */
        private void CsigConfig_MsgInit()
        {
            ConfigMsg = CsigConfig_GetStatusMsg(CsigConfigStatus.Init, CommManage_Result.Success);
        }
    }
}
