/*
 * Backs a serial test window. The user picks a COM port, types hex bytes one pair per line,
 * optionally appends two bytes from Crc16, and sends the frame. Each received byte is shown on its
 * own line as two hex digits. Choosing a port opens it at once and attaches the receive handler,
 * so sending and receiving both depend on the Port setter having run. Commands come from
 * ViewModelBase.CreateCommand, and property changes go through SetProperty.
 */
using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Windows.Input;
using MotorSupport.ViewModel;

namespace MotorSupport.Comm
{
    class ModbusTestVM : ViewModelBase
    {
        private string _sendData;
        private string _receiveData;
        private bool _addCrc;

        /// <summary>
        /// The open port for the current Port value; it is null until a port is chosen, and
        /// Sequence_Send checks this to report that none is selected.
        /// </summary>
        private SerialPort _serialPort;

        public string SendData { get => _sendData; set => SetProperty(ref _sendData, value); }
        public string ReceiveData { get => _receiveData; set => SetProperty(ref _receiveData, value); }
        public bool AddCrc { get => _addCrc; set => SetProperty(ref _addCrc, value); }

        public ICommand SendButton { get; private set; }
        public ICommand ClearButton { get; private set; }

        private string _port;
        public string Port
        {
            get
            {
                return _port;
            }
            set
            {
                // Choosing the same name again keeps the open port as it is, rather than reopening
                // it.
                if (_port == value)
                {
                    return;
                }

                // The old port is unhooked and closed before the new one is opened, so events from
                // it stop reaching this view model.
                if (_serialPort != null)
                {
                    _serialPort.DataReceived -= SerialPort_DataReceived;
                    _serialPort.Close();
                    _serialPort = null;
                }

                // Fixed at 2,000,000 baud, no parity, 8 data bits and 1 stop bit. If Open throws,
                // _serialPort stays null and _port keeps its old name, even though the old port is
                // already closed.
                var serialPort = new SerialPort(value, 2000000, Parity.None, 8, StopBits.One);
                serialPort.DataReceived += SerialPort_DataReceived;
                serialPort.Open();
                _serialPort = serialPort;

                _port = value;
                OnPropertyChanged("Port");
            }
        }

        private ObservableCollection<ComPort> _portNames;
        public ObservableCollection<ComPort> PortNames
        {
            get
            {
                // Port names are read once on first access, so ports attached later do not appear;
                // each entry uses the port name as both ID and description.
                if (_portNames == null)
                {
                    _portNames = new ObservableCollection<ComPort>();
                    string[] ports = SerialPort.GetPortNames();
                    foreach (var port in ports)
                    {
                        _portNames.Add(new ComPort(){ DeviceID = port, Description = port });
                    }
                }
                return _portNames;
            }
        }
        public class ComPort
        {
            public string DeviceID { get; set; }
            public string Description { get; set; }
        }



        #region Command
        public ModbusTestVM()
        {
            // The default frame is six bytes (01 4E 00 00 00 00) that become eight when AddCrc is
            // on.
            SendData = "01\r\n4E\r\n00\r\n00\r\n00\r\n00";
            ReceiveData = "";
            AddCrc = true;

            SendButton = CreateCommand(v => 
            { 
                Sequence_Send();
            });
            ClearButton = CreateCommand(v => 
            { 
                ReceiveData = "";
            });
        }
        #endregion

        #region SenserSheet
        private void Sequence_Send()
        {
            // Each send begins with a separator line, but a missing port replaces the whole
            // receive text with the error instead.
            ReceiveData += "-----\r\n";

            if (_serialPort == null)
            {
                ReceiveData = "[Error]\r\nSelect COM port.\r\n";
                return;
            }

            // Line breaks are removed and the rest is read as hex pairs, so "01\r\n4E" gives 0x01,
            // 0x4E. An odd last digit is dropped, and a non-hex pair is reported in the receive box.
            string data = SendData.Replace("\r\n", "");
            byte[] sendData = new byte[data.Length / 2];
            try
            {
                for (int i = 0; i < sendData.Length; i++)
                {
                    sendData[i] = Convert.ToByte(data.Substring(i * 2, 2), 16);
                }
            }
            catch (FormatException)
            {
                ReceiveData += "[Error]\r\nInvalid hex data.\r\n";
                return;
            }

            if (AddCrc)
            {
                // The two CRC bytes are appended in the order Crc16.CalcCrc returns them, index 0
                // first.
                var crc16 = Crc16.CalcCrc(in sendData);

                Array.Resize(ref sendData, sendData.Length + 2);
                sendData[sendData.Length - 2] = crc16[0];
                sendData[sendData.Length - 1] = crc16[1];
            }

            _serialPort?.Write(sendData, 0, sendData.Length);
        }

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Reads everything buffered at the moment the event fires, so one reply may be shown
            // across several events.
            var length = _serialPort.BytesToRead;
            var receiveData = new byte[length];
            _serialPort.Read(receiveData, 0, length);

            string tmpData = "";
            for (int i = 0; i < length; i++)
            {
                // Each byte becomes two uppercase hex digits on its own line, matching the
                // one-pair-per-line format of the send box.
                tmpData +=  $"{receiveData[i]:X2}\r\n";
            }

            ReceiveData += tmpData;
        }
        #endregion

    }
}
