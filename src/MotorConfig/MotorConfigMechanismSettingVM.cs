/*
 * Backs the mechanism settings page. On construction it copies the mechanism type, gear ratio M:N
 * and pitch from the shared MotorConfigModel singleton, and it writes them back to that model
 * before each navigation. Choosing a type toggles PitchEnable, which is true only for BallScrew.
 * Prev returns to the motor page and Next moves on, so edits are kept whichever way the user
 * leaves. The model's data must already be initialized, because the constructor reads its
 * Mechanism object directly.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Navigation;
using MotorSupport.Param;
using MotorSupport.ViewModel;

namespace MotorSupport.MotorConfig
{
    class MotorConfigMechanismSettingVM : ViewModelBase
    {
        public ObservableCollection<MachineryParam> Type { get; private set; }
        private MotorSupport.Param.MachineryParam _selectType;
        public MotorSupport.Param.MachineryParam SelectType
        {
            get => this._selectType;
            // Returns early when the same item is chosen again, so neither the notification nor
            // PitchEnable is raised twice; otherwise it notifies first and then derives
            // PitchEnable.
            set
            {
                if (this._selectType == value)
                    return;
                this._selectType = value;
                base.OnPropertyChanged("SelectType");

                if (value.Type == MotorSupport.Param.MachineryType.BallScrew)
                {
                    this.PitchEnable = true;
                }
                else
                {
                    this.PitchEnable = false;
                }
            }
        }

        private double _gearRatioM;
        public double GearRatioM
        {
            get => this._gearRatioM;
            set => this.SetProperty<double>(ref this._gearRatioM, value, "GearRatioM");
        }

        private double _gearRatioN;
        public double GearRatioN
        {
            get => this._gearRatioN;
            set => this.SetProperty<double>(ref this._gearRatioN, value, "GearRatioN");
        }

        private double _pitch;
        public double Pitch
        {
            get => this._pitch;
            set => this.SetProperty<double>(ref this._pitch, value, "Pitch");
        }

        private bool _pitchEnable;
        public bool PitchEnable
        {
            get => this._pitchEnable;
            set => this.SetProperty<bool>(ref this._pitchEnable, value, "PitchEnable");
        }

        public ICommand Prev { get; private set; }
        public ICommand Next { get; private set; }

        private MotorConfigModel _model = MotorConfigModel.GetInstance();

        public MotorConfigMechanismSettingVM()
        {
            {
                MotorConfigData data = this._model.GetMotorConfigData();
                // Backing fields are set directly, so no change notifications fire while the page
                // is still being built.
                this._gearRatioM = data.Mechanism.GearRatioM;
                this._gearRatioN = data.Mechanism.GearRatioN;
                this._pitch = data.Mechanism.Pitch;

                ParamManage paramManage = ParamManage.GetInstance();
                Type = paramManage.GetMachineryItems();
                // Assigning through the SelectType setter rather than the field makes PitchEnable
                // follow the restored type; for example, a stored BallScrew enables pitch input
                // straight away.
                SelectType = Type.Where(e => e.Type == data.Mechanism.Type).FirstOrDefault();

                Prev = CreateCommand(v => { ActionPrev(); }, null);
                Next = CreateCommand(v => { ActionNext(); }, null);
            }
        }

        public void ActionPrev()
        {
            // Saves the current values before leaving, so the model holds them for whichever page
            // reads it next.
            this._model.SetMotorConfigMechanism(this.SelectType.Type, this._gearRatioM, this._gearRatioN, this._pitch);
            MotorConfigPageManage.mainWin.NavigationService.Navigate(MotorConfigPageManage.PageList[1]);
        }
        public void ActionNext()
        {
            this._model.SetMotorConfigMechanism(this.SelectType.Type, this._gearRatioM, this._gearRatioN, this._pitch);
            // MotorConfig_Pages.Transmission (index 3) is the direction and position page in PageList.
            MotorConfigPageManage.mainWin.NavigationService.Navigate(MotorConfigPageManage.PageList[(int)MotorConfig_Pages.Transmission]);
        }
    }
}
