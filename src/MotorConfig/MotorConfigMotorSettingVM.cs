/*
 * Backs the motor selection page. It builds a MotorInfo list from the lineup in ParamManage and
 * restores the previous choice from the shared MotorConfigModel. Each selection change writes the
 * motor's display name into the model at once, so Next only has to navigate to the mechanism page.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Navigation;
using MotorSupport.Param;
using MotorSupport.ViewModel;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using MathNet.Numerics.LinearAlgebra.Factorization;
using System.Windows.Controls;
using log4net;

namespace MotorSupport.MotorConfig
{
    class MotorConfigMotorSettingVM : ViewModelBase
    {
        private MotorInfo _motorSelected;
        public MotorInfo MotorSelected
        {
            get => _motorSelected;
            set
            {
                if (_motorSelected == value)
                    return;
                _motorSelected = value;
                OnPropertyChanged("MotorSelected");

                // Stores ShowName, the same text the constructor later matches against to restore
                // the selection.
                _model.SetMotorConfigMotorName(MotorSelected.MotorName);
            }
        }
        public ObservableCollection<MotorInfo> MotorData { get; private set; }

        public ICommand Next { get; private set; }

        private MotorConfigModel _model = MotorConfigModel.GetInstance();

        public MotorConfigMotorSettingVM()
        {
            {
                Next = CreateCommand(v => { ActionNext(); }, null);

                ObservableCollection<MotorInfo> motorData = new ObservableCollection<MotorInfo>();

                foreach (MotorSupport.Param.BriefMotorInfo info in ParamManage.GetInstance().LineupMotor.BriefMotors)
                {
                    string path = "";

                    // Entries starting with http are kept as web links; anything else is resolved
                    // to an absolute path against the current working directory.
                    if (info.FileTorqueSpeed.StartsWith("http"))
                    {
                        path = info.FileTorqueSpeed;
                    }
                    else
                    {
                        path = Path.GetFullPath(info.FileTorqueSpeedPath);
                    }

                    motorData.Add(new MotorInfo { MotorName = info.ShowName, Inertia = info.RotorInertia, Torque = info.RatedTorque, TorqueSpeedUrl = path });
                }

                MotorData = motorData;

                string motorName = _model.GetMotorConfigData().MotorName;
                // Restores the earlier choice by name; if the stored name matches no entry, no
                // motor is selected.
                for (int i = 0; i < this.MotorData.Count; i++)
                {
                    if (motorName == this.MotorData[i].MotorName)
                    {
                        MotorSelected = this.MotorData[i];
                        break;
                    }
                }

                // An empty name means nothing was chosen yet, so the first motor is selected and,
                // through the setter, its name is written to the model.
                if (motorName == "")
                {
                    MotorSelected = this.MotorData[0];
                }
            }
        }

        public void ActionNext()
        {
            // Index 2 is the mechanism settings page.
            MotorConfigPageManage.mainWin.NavigationService.Navigate(MotorConfigPageManage.PageList[2]);
        }
    }

    public class MotorInfo
    {
        public string MotorName { get; set; }
        public double Inertia { get; set; }
        public double Torque { get; set; }
        public string TorqueSpeedUrl { get; set; }
    }
}
