/*
 * Backs a Modbus test form. Its string properties are bound to text boxes; each ModbusXX method
 * parses them, calls the matching CommFuncXX_Async on the shared CommModbus instance, and writes
 * the returned values back into the same properties. Every button goes through Request, which
 * catches parse and overflow failures and shows them in CommResult. A call that completes goes
 * through ShowInfo, which shows the status and the raw sent and received bytes. Read methods fill
 * Text1Read or Text3Data1 to Text3Data4; write methods take their values from the Text2, Text4 or
 * Text5 fields.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using MotorSupport.ViewModel;
using MotorSupport.Comm;

namespace MotorSupport.ZalvaFen
{
    class CommModbusTestVM : ViewModelBase
    {
        /// <summary>
        /// One static instance is shared by every view model, so the SendData and ReceiveData that
        /// ShowInfo reads are whatever that instance holds after its latest call.
        /// </summary>
        private static readonly CommModbus _commModbus = CommModbus.GetInstance();

        /// <summary>
        /// Each command is bound to a button, and the constructor wires it to the ModbusXX method
        /// with the same suffix.
        /// </summary>
        public ICommand Button_Modbus01 { get; private set; }
        public ICommand Button_Modbus02 { get; private set; }
        public ICommand Button_Modbus05 { get; private set; }
        public ICommand Button_Modbus03i { get; private set; }
        public ICommand Button_Modbus03f { get; private set; }
        public ICommand Button_Modbus04i { get; private set; }
        public ICommand Button_Modbus04f { get; private set; }
        public ICommand Button_Modbus76i { get; private set; }
        public ICommand Button_Modbus76f { get; private set; }
        public ICommand Button_Modbus06 { get; private set; }
        public ICommand Button_Modbus16i { get; private set; }
        public ICommand Button_Modbus16f { get; private set; }
        public ICommand Button_Modbus77i { get; private set; }
        public ICommand Button_Modbus77f { get; private set; }

        /// <summary>
        /// Shows the first value read by Modbus01 or Modbus02 in hex; it keeps its previous text
        /// when a read fails.
        /// </summary>
        private string _text1Read = "0x00";
        public string Text1Read
        {
            get { return _text1Read; }
            set { SetProperty(ref _text1Read, value); }
        }
        /// <summary>
        /// Coil address and value entered for Modbus05.
        /// </summary>
        private string _text2Addr = "0";
        public string Text2Addr
        {
            get { return _text2Addr; }
            set { SetProperty(ref _text2Addr, value); }
        }
        private string _text2Data = "0";
        public string Text2Data
        {
            get { return _text2Data; }
            set { SetProperty(ref _text2Data, value); }
        }
        /// <summary>
        /// Start address for the 03, 04 and 76 reads; the values read are shown in Text3Data1 to
        /// Text3Data4.
        /// </summary>
        private string _text3Addr = "0";
        public string Text3Addr
        {
            get { return _text3Addr; }
            set { SetProperty(ref _text3Addr, value); }
        }
        /// <summary>
        /// The default count of 4 matches the four display fields; a larger count is still sent,
        /// but only the first four values are shown.
        /// </summary>
        private string _text3Num = "4";
        public string Text3Num
        {
            get { return _text3Num; }
            set { SetProperty(ref _text3Num, value); }
        }
        private string _text3Data1 = "0";
        public string Text3Data1
        {
            get { return _text3Data1; }
            set { SetProperty(ref _text3Data1, value); }
        }
        private string _text3Data2 = "0";
        public string Text3Data2
        {
            get { return _text3Data2; }
            set { SetProperty(ref _text3Data2, value); }
        }
        private string _text3Data3 = "0";
        public string Text3Data3
        {
            get { return _text3Data3; }
            set { SetProperty(ref _text3Data3, value); }
        }
        private string _text3Data4 = "0";
        public string Text3Data4
        {
            get { return _text3Data4; }
            set { SetProperty(ref _text3Data4, value); }
        }
        /// <summary>
        /// Register address and value entered for Modbus06.
        /// </summary>
        private string _text4Addr = "0";
        public string Text4Addr
        {
            get { return _text4Addr; }
            set { SetProperty(ref _text4Addr, value); }
        }
        private string _text4Data = "0";
        public string Text4Data
        {
            get { return _text4Data; }
            set { SetProperty(ref _text4Data, value); }
        }
        /// <summary>
        /// Start address and values for the 16 and 77 writes, which take at most four values from
        /// Text5Data1 to Text5Data4.
        /// </summary>
        private string _text5Addr = "0";
        public string Text5Addr
        {
            get { return _text5Addr; }
            set { SetProperty(ref _text5Addr, value); }
        }
        /// <summary>
        /// Text5Num sets the length of the write array, not just how many fields are read.
        /// </summary>
        private string _text5Num = "4";
        public string Text5Num
        {
            get { return _text5Num; }
            set { SetProperty(ref _text5Num, value); }
        }
        private string _text5Data1 = "0";
        public string Text5Data1
        {
            get { return _text5Data1; }
            set { SetProperty(ref _text5Data1, value); }
        }
        private string _text5Data2 = "0";
        public string Text5Data2
        {
            get { return _text5Data2; }
            set { SetProperty(ref _text5Data2, value); }
        }
        private string _text5Data3 = "0";
        public string Text5Data3
        {
            get { return _text5Data3; }
            set { SetProperty(ref _text5Data3, value); }
        }
        private string _text5Data4 = "0";
        public string Text5Data4
        {
            get { return _text5Data4; }
            set { SetProperty(ref _text5Data4, value); }
        }
        /// <summary>
        /// AxisNum is parsed again on every call and passed as the first argument of every CommFunc
        /// call.
        /// </summary>
        private string _axisNum = "1";
        public string AxisNum
        {
            get { return _axisNum; }
            set { SetProperty(ref _axisNum, value); }
        }
        private string _commResult = "-";
        public string CommResult
        {
            get { return _commResult; }
            set { SetProperty(ref _commResult, value); }
        }
        /// <summary>
        /// SpecialId is only used by the 76 and 77 variants, as their last argument.
        /// </summary>
        private string _specialId = "1";
        public string SpecialId
        {
            get { return _specialId; }
            set { SetProperty(ref _specialId, value); }
        }
        private string _sendText = "-";
        public string SendText
        {
            get { return _sendText; }
            set { SetProperty(ref _sendText, value); }
        }
        private string _receiveText = "-";
        public string ReceiveText
        {
            get { return _receiveText; }
            set { SetProperty(ref _receiveText, value); }
        }

        /// <summary>
        /// Each command ignores its parameter and calls the matching ModbusXX method through Request.
        /// </summary>
        public CommModbusTestVM()
        {
            Button_Modbus01 = CreateCommand((v) => Request(Modbus01));
            Button_Modbus02 = CreateCommand((v) => Request(Modbus02));
            Button_Modbus05 = CreateCommand((v) => Request(Modbus05));
            Button_Modbus03i = CreateCommand((v) => Request(Modbus03i));
            Button_Modbus03f = CreateCommand((v) => Request(Modbus03f));
            Button_Modbus04i = CreateCommand((v) => Request(Modbus04i));
            Button_Modbus04f = CreateCommand((v) => Request(Modbus04f));
            Button_Modbus76i = CreateCommand((v) => Request(Modbus76i));
            Button_Modbus76f = CreateCommand((v) => Request(Modbus76f));
            Button_Modbus06 = CreateCommand((v) => Request(Modbus06));
            Button_Modbus16i = CreateCommand((v) => Request(Modbus16i));
            Button_Modbus16f = CreateCommand((v) => Request(Modbus16f));
            Button_Modbus77i = CreateCommand((v) => Request(Modbus77i));
            Button_Modbus77f = CreateCommand((v) => Request(Modbus77f));
        }

        /// <summary>
        /// Runs one request; a field that is not a number shows its error in place of the result.
        /// </summary>
        private async void Request(Func<Task> modbus)
        {
            try
            {
                // An int.Parse that throws inside the async method faults the returned task rather
                // than throwing at the call, so the exception surfaces here at the await; any
                // other exception type is not caught here.
                await modbus();
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                // modbus.Method.Name is the name of the method group that was passed in, so a bad
                // AxisNum in Modbus03i shows as "[Modbus03i]  " followed by the exception message.
                CommResult = $"[{modbus.Method.Name}]  " + ex.Message;
            }
        }
        public async Task Modbus01()
        {
            // AxisNum is parsed in the argument list, so a parse failure stops the call before any
            // request is sent; ShowInfo then does not run, and SendText and ReceiveText keep the
            // previous frame.
            var result = await _commModbus.CommFunc01_Async(int.Parse(AxisNum));
            ShowInfo(result.Result);
            // On any status other than Success, only the status is shown and Text1Read keeps its
            // old text.
            if (result.Result != CommModbus_Result.Success) return;
            // X4 pads to four hex digits, so 26 becomes "0x001A".
            Text1Read = "0x" + ((int)result.ReadData[0]).ToString("X4");
        }
        public async Task Modbus02()
        {
            var result = await _commModbus.CommFunc02_Async(int.Parse(AxisNum));
            ShowInfo(result.Result);
            if (result.Result != CommModbus_Result.Success) return;
            // X2 sets a minimum of two digits, so 26 becomes "0x1A" and 300 still prints in full
            // as "0x12C".
            Text1Read = "0x" + ((int)result.ReadData[0]).ToString("X2");
        }
        public async Task Modbus05()
        {
            // This call returns the status itself, with no read data, so it is passed straight to
            // ShowInfo.
            var result = await _commModbus.CommFunc05_Async(int.Parse(AxisNum), int.Parse(Text2Addr), int.Parse(Text2Data));
            ShowInfo(result);
        }
        public async Task Modbus03i()
        {
            var result = await _commModbus.CommFunc03i_Async(int.Parse(AxisNum), int.Parse(Text3Addr), int.Parse(Text3Num));
            ShowInfo(result.Result);
            if (result.Result != CommModbus_Result.Success) return;
            var readData = result.ReadData;
            // Only the entries that came back overwrite a field; with a count of 2, Data1 and
            // Data2 update while Data3 and Data4 keep their earlier values.
            if (1 <= readData.Length) Text3Data1 = readData[0].ToString();
            if (2 <= readData.Length) Text3Data2 = readData[1].ToString();
            if (3 <= readData.Length) Text3Data3 = readData[2].ToString();
            if (4 <= readData.Length) Text3Data4 = readData[3].ToString();
        }
        /// <summary>
        /// Follows the same flow as Modbus03i, calling CommFunc03f_Async instead.
        /// </summary>
        public async Task Modbus03f()
        {
            var result = await _commModbus.CommFunc03f_Async(int.Parse(AxisNum), int.Parse(Text3Addr), int.Parse(Text3Num));
            ShowInfo(result.Result);
            if (result.Result != CommModbus_Result.Success) return;
            var readData = result.ReadData;
            if (1 <= readData.Length) Text3Data1 = readData[0].ToString();
            if (2 <= readData.Length) Text3Data2 = readData[1].ToString();
            if (3 <= readData.Length) Text3Data3 = readData[2].ToString();
            if (4 <= readData.Length) Text3Data4 = readData[3].ToString();
        }
        /// <summary>
        /// Follows the same display flow with CommFunc04i_Async and CommFunc04f_Async.
        /// </summary>
        public async Task Modbus04i()
        {
            var result = await _commModbus.CommFunc04i_Async(int.Parse(AxisNum), int.Parse(Text3Addr), int.Parse(Text3Num));
            ShowInfo(result.Result);
            if (result.Result != CommModbus_Result.Success) return;
            var readData = result.ReadData;
            if (1 <= readData.Length) Text3Data1 = readData[0].ToString();
            if (2 <= readData.Length) Text3Data2 = readData[1].ToString();
            if (3 <= readData.Length) Text3Data3 = readData[2].ToString();
            if (4 <= readData.Length) Text3Data4 = readData[3].ToString();
        }
        public async Task Modbus04f()
        {
            var result = await _commModbus.CommFunc04f_Async(int.Parse(AxisNum), int.Parse(Text3Addr), int.Parse(Text3Num));
            ShowInfo(result.Result);
            if (result.Result != CommModbus_Result.Success) return;
            var readData = result.ReadData;
            if (1 <= readData.Length) Text3Data1 = readData[0].ToString();
            if (2 <= readData.Length) Text3Data2 = readData[1].ToString();
            if (3 <= readData.Length) Text3Data3 = readData[2].ToString();
            if (4 <= readData.Length) Text3Data4 = readData[3].ToString();
        }
        public async Task Modbus76i()
        {
            // Takes the same address and count as the 03 and 04 reads, plus the parsed SpecialId.
            var result = await _commModbus.CommFunc76i_Async(int.Parse(AxisNum), int.Parse(Text3Addr), int.Parse(Text3Num), int.Parse(SpecialId));
            ShowInfo(result.Result);
            if (result.Result != CommModbus_Result.Success) return;
            var readData = result.ReadData;
            if (1 <= readData.Length) Text3Data1 = readData[0].ToString();
            if (2 <= readData.Length) Text3Data2 = readData[1].ToString();
            if (3 <= readData.Length) Text3Data3 = readData[2].ToString();
            if (4 <= readData.Length) Text3Data4 = readData[3].ToString();
        }
        public async Task Modbus76f()
        {
            var result = await _commModbus.CommFunc76f_Async(int.Parse(AxisNum), int.Parse(Text3Addr), int.Parse(Text3Num), int.Parse(SpecialId));
            ShowInfo(result.Result);
            if (result.Result != CommModbus_Result.Success) return;
            var readData = result.ReadData;
            if (1 <= readData.Length) Text3Data1 = readData[0].ToString();
            if (2 <= readData.Length) Text3Data2 = readData[1].ToString();
            if (3 <= readData.Length) Text3Data3 = readData[2].ToString();
            if (4 <= readData.Length) Text3Data4 = readData[3].ToString();
        }
        public async Task Modbus06()
        {
            // Takes its address and value from the Text4 fields and returns the status only.
            var result = await _commModbus.CommFunc06_Async(int.Parse(AxisNum), int.Parse(Text4Addr), int.Parse(Text4Data));
            ShowInfo(result);
        }
        public async Task Modbus16i()
        {
            // A negative count makes the array allocation throw OverflowException, which Request
            // catches; a count of 0 gives an empty array.
            var num = int.Parse(Text5Num);
            var writeData = new int[num];
            // Only the first num fields are parsed, so with num = 2 invalid text in Data3 does not
            // fail; with num = 6, elements 4 and 5 are sent as 0.
            if (1 <= num) writeData[0] = int.Parse(Text5Data1);
            if (2 <= num) writeData[1] = int.Parse(Text5Data2);
            if (3 <= num) writeData[2] = int.Parse(Text5Data3);
            if (4 <= num) writeData[3] = int.Parse(Text5Data4);
            // All values are parsed before AxisNum and the address, so any bad field stops the
            // method before sending.
            var result = await _commModbus.CommFunc16i_Async(int.Parse(AxisNum), int.Parse(Text5Addr), num, writeData);
            ShowInfo(result);
        }
        public async Task Modbus16f()
        {
            var num = int.Parse(Text5Num);
            var writeData = new double[num];
            // Each value is parsed at single precision and then widened to double, so "0.1" is
            // stored as 0.10000000149011612.
            if (1 <= num) writeData[0] = float.Parse(Text5Data1);
            if (2 <= num) writeData[1] = float.Parse(Text5Data2);
            if (3 <= num) writeData[2] = float.Parse(Text5Data3);
            if (4 <= num) writeData[3] = float.Parse(Text5Data4);
            var result = await _commModbus.CommFunc16f_Async(int.Parse(AxisNum), int.Parse(Text5Addr), num, writeData);
            ShowInfo(result);
        }
        public async Task Modbus77i()
        {
            var num = int.Parse(Text5Num);
            var writeData = new int[num];
            if (1 <= num) writeData[0] = int.Parse(Text5Data1);
            if (2 <= num) writeData[1] = int.Parse(Text5Data2);
            if (3 <= num) writeData[2] = int.Parse(Text5Data3);
            if (4 <= num) writeData[3] = int.Parse(Text5Data4);
            // The same as Modbus16i, except that SpecialId is parsed and passed last.
            var result = await _commModbus.CommFunc77i_Async(int.Parse(AxisNum), int.Parse(Text5Addr), num, writeData, int.Parse(SpecialId));
            ShowInfo(result);
        }
        public async Task Modbus77f()
        {
            var num = int.Parse(Text5Num);
            var writeData = new double[num];
            if (1 <= num) writeData[0] = float.Parse(Text5Data1);
            if (2 <= num) writeData[1] = float.Parse(Text5Data2);
            if (3 <= num) writeData[2] = float.Parse(Text5Data3);
            if (4 <= num) writeData[3] = float.Parse(Text5Data4);
            // The same as Modbus16f, except that SpecialId is parsed and passed last.
            var result = await _commModbus.CommFunc77f_Async(int.Parse(AxisNum), int.Parse(Text5Addr), num, writeData, int.Parse(SpecialId));
            ShowInfo(result);
        }

        /// <summary>
        /// CallerMemberName fills name with the calling method's name, giving text such as
        /// "[Modbus06]  Success".
        /// </summary>
        private void ShowInfo(CommModbus_Result result, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            CommResult = $"[{name}]  " + result.ToString();
            // BitConverter.ToString writes hyphen-separated hex, so bytes 0x01, 0x03 show as
            // "01-03"; a null buffer shows "-".
            SendText = _commModbus.SendData==null ? "-" : System.BitConverter.ToString(_commModbus.SendData);
            ReceiveText = _commModbus.ReceiveData == null ? "-" : System.BitConverter.ToString(_commModbus.ReceiveData);
        }
    }
}
