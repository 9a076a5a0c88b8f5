/*
 * Holds one motor parameter: address, item, unit, type, category, command and hide flags, plus an
 * editable value, the last committed value and the initial value. It raises PropertyChanged for
 * the value and for a changed flag. IsDataChange is recomputed by the Data setter as Data
 * differing from DataFixed. SetDataFixed commits a value, SetDataUnfixed forces the flag on, and
 * InitializeData resets all three values. MotorParam_FileInfo is a DataContract form with fixed
 * member order, and the second constructor builds a MotorParam from it.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace MotorSupport.Param
{
    public class MotorParam : INotifyPropertyChanged
    {
        private bool _isDataChange;
        public int Address { get; private set; }
        public string Item { get; private set; }
        public string Unit { get; private set; }
        public PType Type { get; private set; }
        public string Category { get; private set; }
        public bool IsCommand { get; private set; }
        public bool IsHide { get; private set; }

        /// <summary>
        /// Notifies only on an actual change; the setter is private, so the flag moves only through
        /// Data, the constructors and the methods below.
        /// </summary>
        public bool IsDataChange { get => _isDataChange;
            private set
            {
                if(_isDataChange == value) return;
                _isDataChange = value;
                OnPropertyChanged(nameof(IsDataChange));
            }
        }

        private double _data;

        public double Data { 
            get => _data;
            set 
            {
                // An equal value returns early with no notification and no flag update. NaN never
                // compares equal, so assigning NaN always notifies and sets the flag.
                if (_data == value) return;
                _data= value;
                OnPropertyChanged(nameof(Data));
                // Recomputed after every change: with DataFixed 10, setting 12 turns the flag on
                // and setting 10 again turns it off.
                IsDataChange = (Data == DataFixed) ? false : true; 
            }
        }
        /// <summary>
        /// The committed value that IsDataChange compares against.
        /// </summary>
        public double DataFixed { get; private set; }
        public double DataInit { get; private set; }
        /// <summary>
        /// Limits are only stored; nothing in this class clamps Data to them.
        /// </summary>
        public double DataMin { get; private set; }
        public double DataMax { get; private set; }

        public MotorParam(int address, string item, string unit, PType type, string category, bool isCommand, bool isHide, double data, double dataMin, double dataMax)
        {
            Address = address;
            Item = item;
            Unit = unit;
            Type = type;
            Category = category;
            IsCommand = isCommand;
            IsHide = isHide;
            // Data is assigned while DataFixed is still 0, so for data 5 the setter briefly sets
            // the flag; it is cleared at the end of the constructor.
            Data = data;
            DataFixed = data;
            DataInit = data;
            DataMin = dataMin;
            DataMax = dataMax;
            IsDataChange = false;
        }

        public MotorParam(MotorParam_FileInfo fileInfo) {
            Address = fileInfo.Address;
            Item = fileInfo.Item;
            Unit = fileInfo.Unit;
            Type = fileInfo.Type;
            Category = fileInfo.Category;
            IsCommand = fileInfo.IsCommand;
            IsHide = fileInfo.IsHide;
            // As in the other constructor, the flag raised while DataFixed is still 0 is cleared
            // at the end; the saved Data also becomes the fixed and initial value.
            Data = fileInfo.Data;
            DataFixed = Data;
            DataInit = Data;
            DataMin = fileInfo.DataMin;
            DataMax = fileInfo.DataMax;
            IsDataChange = false;
        }

        public void SetDataFixed(double data)
        {
            // DataFixed is set before Data so the Data setter already finds them equal; the
            // explicit false also covers data equal to the old Data, where the setter returns
            // early.
            DataFixed = data;
            Data = data;
            IsDataChange = false;
        }
        public void SetDataUnfixed(double data)
        {
            // The flag is forced on even when data equals DataFixed, marking the value as pending
            // regardless of the comparison.
            Data = data;
            IsDataChange = true;
        }
        public void InitializeData(double data)
        {
            // Initial, fixed and current values are reset together and the changed flag cleared.
            DataInit = data;
            DataFixed = data;
            Data = data;
            IsDataChange= false;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Serialisable form with member order 0 to 9. It carries a single value, which the MotorParam
    /// constructor uses as current, fixed and initial value alike.
    /// </summary>
    [DataContract()]
    public class MotorParam_FileInfo
    {
        [DataMember(Order = 0)]
        public int Address { get; private set; }
        [DataMember(Order = 1)]
        public string Item { get; private set; }
        [DataMember(Order = 2)]
        public string Unit { get; private set; }
        [DataMember(Order = 3)]
        public PType Type { get; private set; }
        [DataMember(Order = 4)]
        public string Category { get; private set; }
        [DataMember(Order = 5)]
        public bool IsCommand { get; private set; }
        [DataMember(Order = 6)]
        public bool IsHide { get; private set; }
        [DataMember(Order = 7)]
        public double Data { get; private set; }
        [DataMember(Order = 8)]
        public double DataMin { get; private set; }
        [DataMember(Order = 9)]
        public double DataMax { get; private set; }
    }
}
