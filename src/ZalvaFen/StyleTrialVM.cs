/*
 * Supplies a combo box with two machinery-type choices and tracks the selected Id, raising change
 * notification through SetProperty. ComboBoxDescription pairs the stored int Id with its display
 * text.
 */
using System.Collections.ObjectModel;

using MotorSupport.ViewModel;
using MotorSupport.Param;

namespace MotorSupport.ZalvaFen
{
    public class StyleTrialVM : ViewModelBase
    {
        public ObservableCollection<ComboBoxDescription> IdSource { get; set; }

        private int _idSelected;
        public int IdSelected
        {
            get { return _idSelected; }
            set { SetProperty(ref _idSelected, value); }
        }

        public StyleTrialVM()
        {
            // The combo box stores Id, the MachineryType value cast to int, and displays Description.
            IdSource = new ObservableCollection<ComboBoxDescription>()
            {
                new ComboBoxDescription(){ Id = (int)MachineryType.RotaryReducer, Description = "回転減速機" },
                new ComboBoxDescription(){ Id = (int)MachineryType.BallScrew, Description = "ボールねじ" }
            };
            // Preselects the first entry, the RotaryReducer value; IdSource must be filled before
            // this line, or the index would fail.
            IdSelected = IdSource[0].Id;
        }
    }

    // Id/Description
    // comboBoxの表示データ用クラス
    public class ComboBoxDescription
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }
}
