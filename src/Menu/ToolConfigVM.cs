/*
 * Backs the settings dialog for the serial port and baud rate of the shared CommManage link. The
 * backing fields are static, so the chosen values outlive the window and each new instance shows
 * them. Choosing a port opens it at the current rate; changing the rate reopens the port only if
 * it is already open.
 */
using MotorSupport.Comm;
using MotorSupport.ViewModel;
using System.Collections.ObjectModel;


namespace MotorSupport.Menu
{
    class ToolConfigVM : ViewModelBase
    {
        public class ComPort
        {
            public string DeviceID { get; set; }
            public string Description { get; set; }
        }

        public int Baudrate
        {
            get { return _baudrate; }
            set
            {
                if (_baudrate == value) return;
                // The port is closed and reopened at the new rate. If reopening fails, the old
                // rate is kept and no change is raised. When the port is closed, only the stored
                // value changes and is used by the next Open.
                if (_commManage.IsOpen())
                {
                    _commManage.Close();
                    if (!_commManage.Open(this.PortSelect, value)) return;
                }
                _baudrate = value;
                OnPropertyChanged();
            }
        }
        public string PortSelect
        {
            get { return _portSelect; }
            set
            {
                if (_portSelect == value) return;
                // The port is opened before the value is stored, so a port that fails to open
                // never becomes the selection.
                if (!_commManage.Open(value, this.Baudrate)) return;
                _portSelect = value;
                OnPropertyChanged();
            }
        }
        public ObservableCollection<ComPort> PortItems
        {
            get
            {
                // The list is rebuilt from GetPortNames on every read, so each binding refresh
                // re-enumerates the ports; DeviceID and Description both hold the port name.
                ObservableCollection<ComPort> items = new ObservableCollection<ComPort>();
                foreach (var item in _commManage.GetPortNames())
                {
                    items.Add(new ComPort { DeviceID = item, Description = item });
                }
                _portItems = items;
                return _portItems;
            }
        }
        private readonly CommManage _commManage = CommManage.GetInstance();

        /// <summary>
        /// Starting rate used the first time a port is opened, before any rate has been chosen.
        /// </summary>
        private static int _baudrate = 2000000;
        private static string _portSelect;
        private static ObservableCollection<ComPort> _portItems;


        public ToolConfigVM()
        {

        }
    }
}
