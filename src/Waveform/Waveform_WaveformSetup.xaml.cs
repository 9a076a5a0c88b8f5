/*
 * Lets the user view and edit waveform capture settings in a WPF dialog: sampling time, the axis
 * and waveform name for each trace slot, and the trigger trace, type, level and auto mode. The
 * code-behind only filters keystrokes and closes on cancel; the view model does the rest. It loads
 * choice lists from the communication and parameter singletons, then copies the current settings
 * from the waveform model into fixed-length selection collections indexed by slot. The trigger
 * unit shown is derived from the slot the trigger trace points at, and is recomputed whenever that
 * trace, the name selection or that slot changes. Applying validates the text fields, then sends
 * sampling time, trace parameters and trigger settings to the model in that order, stopping at the
 * first failure.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;                   //Add ObserbableCollection

using System.Diagnostics;
using System.Windows.Threading;

using System.Resources;


using log4net;
using System.Reflection;

using MotorSupport.Param;
using MotorSupport.ViewModel;                                   //add for access ViewModelBase
using MotorSupport.Comm;
using System.Windows.Resources;

namespace MotorSupport.Waveform
{
    /// <summary>
    /// WaveformSetup.xaml の相互作用ロジック
    /// </summary>
    public partial class WaveformSetup : Window
    {

        public WaveformSetup()
        {
            InitializeComponent();
            // The view model gets the window so that a successful apply can close it.
            this.DataContext = new WaveformSetupVM(this);

        }
        private void Button_Click_WaveformSetup_Cancel(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void Sampling_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern is tested against the current text plus the new input, not at the caret,
            // so any non-digit anywhere blocks the keystroke. For example "12" plus "a" gives
            // "12a", which matches, so Handled is true and the character is dropped.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            string text = SamplingTime.Text + e.Text;
            e.Handled = regex.IsMatch(text);

        }
        private void TrigerLevel_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digits, '.', 'e', 'E' and '-' pass this filter. Strings such as "1-2" still get
            // through, so the real numeric check is CheckTrigerLevel at apply time.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[^0-9.eE-]+");
            string text = TriggerLevel.Text + e.Text;
            e.Handled = regex.IsMatch(text);
        }
    }


    class WaveformSetupVM: ViewModelBase
    {
	    #region "Notify"
		private string _samplingTime;
		public string SamplingTimeText
		{
			get { return _samplingTime; }
			set { SetProperty(ref _samplingTime, value); }
		}

		public ObservableCollection<ParamManage_AxisItem> AxisSource { get; set; }
		/// <summary>
		/// Has one entry per trace slot, and the entry at index i is the axis chosen for slot i.
		/// Elements are replaced through the indexer and never added, so the count stays at
		/// MaxOfWaveNum.
		/// </summary>
		private ObservableCollection<ParamManage_AxisItem> _selectAxisItem;
		public ObservableCollection<ParamManage_AxisItem> SelectAxisItem
		{
            get{ return _selectAxisItem; }
			set
			{
				SetProperty(ref _selectAxisItem, value);
			}
		}


        public ObservableCollection<Waveform_NameItems> WaveformNames { get; set; }
        private ObservableCollection<Waveform_NameItems> _selectWaveformNameItem;
        public ObservableCollection<Waveform_NameItems> SelectWaveformNameItem
        {
            get { return _selectWaveformNameItem;  }
            set
            {
                SetProperty(ref _selectWaveformNameItem, value);
                // A new name list can change the unit of the slot the trigger follows. The backing
                // field is written directly and notification is raised under the name
                // "SelectTrigerUnit".
                var unit = GetWaveformUnitItem(_selectedTrigerTrace.Id);
                SetProperty(ref _selectedTrigerUnit, unit, "SelectTrigerUnit");
            }
        }


        private Waveform_UnitItems _selectedTrigerUnit;
        public Waveform_UnitItems SelectTrigerUnit
        {
            get { return _selectedTrigerUnit; }
            set
            {
                SetProperty(ref _selectedTrigerUnit, value);
            }
        }


        public ObservableCollection<Waveform_TraceName> TrigerTrace { get; set; }
        private Waveform_TraceName _selectedTrigerTrace;
        public Waveform_TraceName SelectTrigerTrace
        {
            get { return _selectedTrigerTrace; }
            set
            {
                // The unit is computed from the incoming trace's Id before the field is stored, so
                // it does not read the old _selectedTrigerTrace.
                var unit = GetWaveformUnitItem(value.Id);
                SetProperty(ref _selectedTrigerUnit, unit, "SelectTrigerUnit");
                SetProperty(ref _selectedTrigerTrace, value);
            }
        }


        public bool IsAutoTrigerChecked { get; set; }
        public ObservableCollection<Waveform_TrigerTypes> TrigerTypes { get; set; }
        private Waveform_TrigerTypes _selectedTrigerType;
        public Waveform_TrigerTypes SelectTrigerTypes
        {
            get { return _selectedTrigerType; }
            set
            {
                SetProperty(ref _selectedTrigerType, value);
            }
        }
        public Waveform_TrigerInfo TrigerInfo { get; set; }


        private string _trigerLevelText;
		public string TriggerLevelText
		{
			get { return _trigerLevelText; }
			set { SetProperty(ref _trigerLevelText, value); }
		}

        #endregion //<Notify

        private readonly CommManage _commManage = CommManage.GetInstance();
        private readonly ParamManage _paramManage = ParamManage.GetInstance();
        private readonly WaveformModel _waveformModel = WaveformModel.GetInstance();
        private bool _applySucceeded;



		public System.Windows.Window WaveformSetupWindow;


        public ICommand WaveformSetupApplyCommand { get; set; }
        public ICommand WaveformSetupRead { get; private set; }
        public ICommand WaveformSetupWrite { get; private set; }


        public WaveformSetupVM(System.Windows.Window setupWin)
        {
            WaveformSetupWindow = setupWin;

			//Create for Collection Change detection
            _selectAxisItem = new ObservableCollection<ParamManage_AxisItem>();
            _selectWaveformNameItem = new ObservableCollection<Waveform_NameItems>();
            // Placeholder items fill each slot because UpdateAllInfo assigns by index, and
            // assigning past the end of an empty collection would throw.
            for (int ii = 0; ii < Constants.MaxOfWaveNum; ii++)
			{
                _selectAxisItem.Add(new ParamManage_AxisItem());
                _selectWaveformNameItem.Add(new Waveform_NameItems());
            }
            // The handlers are attached after the placeholders are added, so filling the
            // collections does not trigger the handler.
            _selectAxisItem.CollectionChanged += _selectWaveform_CollectionChanged;
            _selectWaveformNameItem.CollectionChanged += _selectWaveform_CollectionChanged;

            WaveformSetupApplyCommand = CreateCommand(v => WaveformSetyupApply(true));
            WaveformSetupRead = CreateCommand(v => ActionWaveformSetupRead());
            WaveformSetupWrite = CreateCommand(v => ActionWaveformSetupWrite());

            // The choice lists must exist before UpdateAllInfo, which searches them by Id.
            AxisSource = _paramManage.GetAxisItems();
            WaveformNames = GetWaveformNameItems();
            TrigerTrace = GetWaveformTraceName();
            TrigerTypes = GetWaveformTrigerTypes();

            UpdateAllInfo();

        }

        private void _selectWaveform_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_selectedTrigerTrace == null) return;
            // An indexer replacement reports the replaced index as NewStartingIndex. Only a change
            // to the slot the trigger follows affects the unit; for example, with trigger trace 2,
            // a change at index 0 is ignored.
            if (e.NewStartingIndex != _selectedTrigerTrace.Id) return;
            var unit = GetWaveformUnitItem(_selectedTrigerTrace.Id);
            SetProperty(ref _selectedTrigerUnit, unit, "SelectTrigerUnit");

        }

        public void UpdateAllInfo()
        {
            // Get Waveform Setting
            SamplingTimeText = _waveformModel.GetWaveform_SamplingTime().ToString();

            var traceInfo = _waveformModel.GetWaveform_TraceInfo();
            try
            {
                for (int ii = 0; ii < Constants.MaxOfWaveNum; ii++)
                {
                    // First throws if no item has the model's Id. The catch below then logs it and
                    // leaves this slot and every later slot as they were.
                    SelectAxisItem[ii] = AxisSource.First(t => t.Id == traceInfo[ii].AxisId);
                    SelectWaveformNameItem[ii] = WaveformNames.First(t => t.Id == traceInfo[ii].NameId);
                }
            }catch (Exception ex)
            {
                var logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error(ex.Message);
                logger.Error(ex.StackTrace);
            }

            // The trigger part has its own try, so a failure in the slot loop does not skip it.
            var trigerInfo = _waveformModel.GetWaveform_Triger();
            try
            {
                SelectTrigerTrace = TrigerTrace.First(t => t.Id == trigerInfo.TrigerTarget);
                SelectTrigerUnit = GetWaveformUnitItem(trigerInfo.TrigerTarget);
                SelectTrigerTypes = TrigerTypes.First(t => t.Id == trigerInfo.TrigerType);
                IsAutoTrigerChecked = trigerInfo.AutoTriger;
                // The double is formatted with the current culture, which matches the culture
                // CheckTrigerLevel parses with.
                TriggerLevelText = trigerInfo.TrigerLevel.ToString();
            }
            catch(Exception ex)
            {
                var logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                logger.Error(ex.Message);
                logger.Error(ex.StackTrace);
            }

        }


        public ObservableCollection<Waveform_NameItems> GetWaveformNameItems()
        {
            var tmp = _commManage.GetWaveFormNames();
            var obsCollection = new ObservableCollection<Waveform_NameItems>();
            // Each Id is the position in the communication name array, so a name's Id doubles as
            // its index.
            for(int ii=0; ii<tmp.Length; ii++)
            {
                obsCollection.Add(new Waveform_NameItems()
                {
                    Id = ii,
                    Name = tmp[ii]
                });
            }
            return obsCollection;
        }

        public Waveform_UnitItems GetWaveformUnitItem(int traceTarget)
        {
            // traceTarget is a slot index. For example, if slot 1 has axis Id 2 and name Id 5, the
            // unit comes from GetWaveFormUnit(2, 5) and carries Id 5.
            var nameId = SelectWaveformNameItem[traceTarget].Id;
            return new Waveform_UnitItems()
            {
                Id = nameId,
                Unit = _commManage.GetWaveFormUnit(SelectAxisItem[traceTarget].Id, nameId)
		    };
        }


        public string[] GetWavefomTriggerType()
        {
            // Ids are assigned from this order (0 to 4) in GetWaveformTrigerTypes and are what is
            // sent to the model, so reordering changes the meaning of the stored trigger type.
            return new string[] { "立上りエッジ", "立下りエッジ", "変化エッジ", "レベル（以上）", "レベル（以下）" };
        }


        public ObservableCollection<Waveform_TrigerTypes> GetWaveformTrigerTypes()
        {
            var tmp = GetWavefomTriggerType();
            var obsCollection = new ObservableCollection<Waveform_TrigerTypes>();
            for (int ii = 0; ii < tmp.Length; ii++)
            {
                obsCollection.Add(new Waveform_TrigerTypes()
                {
                    Id = ii,
                    Type = tmp[ii]
                });
            }
            return obsCollection;
        }


        public string[] GetTraceName()
        {
            return new string[] { "データトレース1", "データトレース2", "データトレース3", "データトレース4" };
        }

        public ObservableCollection<Waveform_TraceName> GetWaveformTraceName()
        {
            // Trace Ids 0 to 3 are used as slot indexes into SelectAxisItem and
            // SelectWaveformNameItem by GetWaveformUnitItem.
            var tmp = GetTraceName();
            var obsCollection = new ObservableCollection<Waveform_TraceName>();
            for (int ii = 0; ii < tmp.Length; ii++)
            {
                obsCollection.Add(new Waveform_TraceName()
                {
                    Id = ii,
                    Name = tmp[ii]
                });
            }
            return obsCollection;
        }

        public void WaveformSetyupApply(bool winClose)
        {
            // The flag is cleared first, so any early return below leaves it false for
            // ActionWaveformSetupWrite.
            _applySucceeded = false;
            if (CheckSamplingTime(SamplingTimeText) == false)
            {
                MessageBox.Show("Invalid Sampling Time Parameter", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (CheckTrigerLevel(TriggerLevelText) == false)
            {
                MessageBox.Show("Invalid Trigger Level Parameter", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Steps are not rolled back: if a later step fails, the sampling time set here stays
            // in the model.
            if (_waveformModel.SetWaveform_SamplingTime(SamplingTimeText) == false)
            {
                MessageBox.Show("Can't Apply Sampling Time Parameter", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            //WaveForm Trace parameter
            int[] traceAxis = new int[Constants.MaxOfWaveNum];
            int[] waveformId = new int[Constants.MaxOfWaveNum];
            int[] fixedChannel = new int[Constants.MaxOfWaveNum];
            for (int ii = 0; ii < Constants.MaxOfWaveNum; ii++)
            {
                traceAxis[ii] = SelectAxisItem[ii].Id;
                waveformId[ii] = SelectWaveformNameItem[ii].Id;
                // Each slot is sent with its own index as its channel number.
                fixedChannel[ii] = ii;
            }
            if (_waveformModel.SetWaveform_WaveformParameter(traceAxis, waveformId, fixedChannel) == false)
            {
                MessageBox.Show("Can't Apply Waveform Parameter", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            //Triger Settings
            if (_selectedTrigerTrace == null || SelectTrigerTypes == null)
            {
                MessageBox.Show("Can't Apply Triger Parameter", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (_waveformModel.SetWaveform_Triger(_selectedTrigerTrace.Id, SelectTrigerTypes.Id, TriggerLevelText, IsAutoTrigerChecked) == false)
            {
                MessageBox.Show("Can't Apply Triger Parameter", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            _applySucceeded = true;
            if (winClose)
            {
                // The window closes only after every step has passed.
                WaveformSetupWindow.Close();
            }
        }

        public bool CheckSamplingTime(string valueText)
        {
            try
            {
                // int.Parse throws on null, empty, non-digit or overflowing text, and the catch
                // turns that into false. "0" is rejected by the check below, while "250" passes.
                int ii = int.Parse(valueText);
                if (ii <= 0)
                    return false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool CheckTrigerLevel(string valueText)
        {
            // NumberStyles.Float accepts surrounding whitespace, a leading sign, a decimal point
            // and an exponent, but no thousands separator. For example "1.5e-3" passes and "1-2"
            // fails.
            var result = double.TryParse(valueText, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.CurrentInfo, out double value);
            if (!result)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void ActionWaveformSetupRead()
        {
            // The model's read runs first so that UpdateAllInfo then shows what was just read.
            WaveformModel.ActionWaveformRead(false);
            UpdateAllInfo();
        }

        public void ActionWaveformSetupWrite()
        {
            // The values are applied without closing the dialog, then, if that succeeded, written to the device.
            WaveformSetyupApply(false);
            // WaveformSetyupApply returns nothing, so its outcome reaches this method only through
            // _applySucceeded.
            if (_applySucceeded)
                WaveformModel.ActionWaveformWrite(false);
        }


    }



    /// <summary>
    /// Id is the position in the communication name array and is what the trace slots store and
    /// send.
    /// </summary>
    public class Waveform_NameItems
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
    /// <summary>
    /// Id is the waveform name Id of the slot it was built for, not an index of its own.
    /// </summary>
    class Waveform_UnitItems
    {
        public int Id { get; set; }
        public string Unit { get; set; }
    }
    class Waveform_TrigerTypes
    {
        public int Id { get; set; }
        public string Type { get; set; }
    }
    class Waveform_TraceName
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }



}
