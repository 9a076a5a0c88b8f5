/*
 * View model for the rotary reducer load inertia window. It handles three load shapes (column,
 * cylinder, cube) through one set of generic inputs. _loadShape decides which shape's backing
 * fields the Param1/Param2/Param3 values and Param1/Param2 label texts read and write. The
 * ColumnChecked, CylinderChecked and CubeChecked setters switch it, update the image, labels and
 * Param2 visibility, and re-announce the generic properties so the view shows that shape's stored
 * values. Value setters write through to the rotary reducer data object taken from the
 * MotorSelectModel singleton. ActionCalcResult computes the inertia for the current shape, and
 * Apply also hands it to the condition page and the model.
 */
using log4net;

using MotorSupport.CalcMotor;
using MotorSupport.ViewModel;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace MotorSupport.MotorSelect
{
    class CalcRotaryReducerLoadInertiaVM : ViewModelBase
    {

        

        private MotorSelectModel _model = MotorSelectModel.GetInstance();
        private CalcMotorSelect _calc = CalcMotorSelect.GetInstance();

        /// <summary>
        /// Images indexed 0 column, 1 cylinder, 2 cube; the shape setters and the constructor pick
        /// entries by these positions, so the order must stay in step with them.
        /// </summary>
        private List<string> ShapesImageSource = new List<string>()
        {
            "/Resource/MotorSelect/Column.png",
            "/Resource/MotorSelect/Cylinder.png",
            "/Resource/MotorSelect/Cube.png"
        };

        private bool _columnChecked;
        private bool _cylinderChecked;
        /// <summary>
        /// The shape every generic Param and label property dispatches on; it starts from the
        /// stored data and afterwards changes only when a shape setter receives true.
        /// </summary>
        private LoadShape _loadShape;
        /// <summary>
        /// ワーク形状をselectionして、
        /// </summary>
        public bool ColumnChecked
        {
            get { return _columnChecked; }
            set
            {
                // A false value is stored and nothing else happens, so only the setter that
                // receives true reconfigures the view and the stored shape.
                SetProperty(ref _columnChecked, value);
                if (_columnChecked)
                {
                    _loadShape = LoadShape.Column;
                    data.rotaryReducer.loadInertia.loadShape = LoadShape.Column;
                    SetProperty(ref _selectedShape, ShapesImageSource[0], nameof(SelectedShape)); //ColumnChecked=true時は、図表示もColumnに
                    // The label field is set but announced as Param1LabelText, whose getter
                    // returns this field while the shape is Column.
                    SetProperty(ref _columnDiameterLabelText, "直径", nameof(Param1LabelText));
                    SetProperty(ref _param2Visible, Visibility.Collapsed, nameof(Param2Visible));
                    // These notifications are raised unconditionally so the view re-reads the
                    // generic properties, which now return the column's fields. Param2TextBox is
                    // left out because Param2 is collapsed for this shape.
                    OnPropertyChanged(nameof(Param1LabelText));
                    OnPropertyChanged(nameof(Param1TextBox));
                    OnPropertyChanged(nameof(Param3TextBox));
                }
            }
        }
        public bool CylinderChecked
        {
            get { return _cylinderChecked; }
            set
            {
                SetProperty(ref _cylinderChecked, value);
                if (_cylinderChecked)
                {
                    _loadShape = LoadShape.Cylinder;
                    data.rotaryReducer.loadInertia.loadShape = LoadShape.Cylinder;
                    SetProperty(ref _selectedShape, ShapesImageSource[1], nameof(SelectedShape));
                    // For the cylinder, Param1 shows the outer-diameter text kept in
                    // _cylinderInnerDiamenterLabelText and Param2 the inner-diameter text kept in
                    // _cylinderOuterDiamenterLabelText, the same pairing the label getters use.
                    SetProperty(ref _cylinderInnerDiamenterLabelText, "外径", nameof(Param1LabelText));
                    SetProperty(ref _cylinderOuterDiamenterLabelText, "内径", nameof(Param2LabelText));
                    SetProperty(ref _param2Visible, Visibility.Visible, nameof(Param2Visible));

                    // All five generic properties are re-announced because Param2 becomes visible
                    // again and now maps to the cylinder's second diameter.
                    OnPropertyChanged(nameof(Param1LabelText));
                    OnPropertyChanged(nameof(Param2LabelText));
                    OnPropertyChanged(nameof(Param1TextBox));
                    OnPropertyChanged(nameof(Param2TextBox));
                    OnPropertyChanged(nameof(Param3TextBox));
                }
            }
        }
        private bool _cubeChecked;
        public bool CubeChecked
        {
            get { return _cubeChecked; }
            set
            {
                SetProperty(ref _cubeChecked, value);
                if (_cubeChecked)
                {
                    _loadShape = LoadShape.Cube;
                    data.rotaryReducer.loadInertia.loadShape = LoadShape.Cube;
                    SetProperty(ref _selectedShape, ShapesImageSource[2], nameof(SelectedShape));
                    // For the cube, Param1 maps to height and Param2 to width, matching the labels
                    // set here.
                    SetProperty(ref _cubeHeightLabelText, "縦", nameof(Param1LabelText));
                    SetProperty(ref _cubeWidthLabelText, "横", nameof(Param2LabelText));
                    SetProperty(ref _param2Visible, Visibility.Visible, nameof(Param2Visible));
                    OnPropertyChanged(nameof(Param1LabelText));
                    OnPropertyChanged(nameof(Param2LabelText));
                    OnPropertyChanged(nameof(Param1TextBox));
                    OnPropertyChanged(nameof(Param2TextBox));
                    OnPropertyChanged(nameof(Param3TextBox));
                }
            }
        }
        private string _selectedShape;
        public string SelectedShape
        {
            get { return _selectedShape; }
            set
            { SetProperty(ref _selectedShape, value); }
        }
        private string _columnDiameterLabelText; //円柱と円筒の直径
        private string _cylinderInnerDiamenterLabelText; //円筒の内径
        private string _cylinderOuterDiamenterLabelText; //円筒の外形
        private string _cubeHeightLabelText;
        private string _cubeWidthLabelText;
        /// <summary>
        /// Label texts are kept per shape. The getter returns the current shape's text and falls
        /// back to the column text for an unknown shape, while the setter ignores an unknown shape.
        /// </summary>
        public string Param1LabelText
        {
            get
            {
                switch (_loadShape)
                {
                    case LoadShape.Column:
                        return _columnDiameterLabelText;
                    case LoadShape.Cylinder:
                        return _cylinderInnerDiamenterLabelText;
                    case LoadShape.Cube:
                        return _cubeHeightLabelText;
                    default:
                        return _columnDiameterLabelText;
                }
            }
            set
            {
                switch (_loadShape)
                {
                    case LoadShape.Column:
                        SetProperty(ref _columnDiameterLabelText, value);
                        break;
                    case LoadShape.Cylinder:
                        SetProperty(ref _cylinderInnerDiamenterLabelText, value);
                        break;
                    case LoadShape.Cube:
                        SetProperty(ref _cubeHeightLabelText, value);
                        break;
                }
            }
        }
        /// <summary>
        /// For Column this returns the column label, since Param2 is collapsed for that shape.
        /// </summary>
        public string Param2LabelText
        {
            get
            {
                switch ( _loadShape)
                {
                    case LoadShape.Column:
                        return _columnDiameterLabelText;
                    case LoadShape.Cylinder:
                        return _cylinderOuterDiamenterLabelText;
                    case LoadShape.Cube:
                        return _cubeWidthLabelText;
                    default:
                        return _columnDiameterLabelText;
                }
            }
            set
            {
                switch (_loadShape)
                {
                    case LoadShape.Column:
                        SetProperty(ref _columnDiameterLabelText, value);
                        break;
                    case LoadShape.Cylinder:
                        SetProperty(ref _cylinderOuterDiamenterLabelText, value);
                        break;
                    case LoadShape.Cube:
                        SetProperty(ref _cubeWidthLabelText, value);
                        break;
                }
            }
        }
        private double _columnDiameter;
        private double _columnWeight;
        private double _cylinderInnerDiameter;
        private double _cylinderOuterDiameter;
        private double _cylinderWeight;
        private double _cubeHeight;
        private double _cubeWidth;
        private double _cubeWeight;
        private double _resultLoadInertia;
        /// <summary>
        /// Each shape keeps its own values, so switching shape and back restores what was entered.
        /// For example, with Cube selected, setting Param1 to 30 stores 30 in _cubeHeight and in
        /// the data's cube height. After a switch to Column this getter returns _columnDiameter,
        /// and returning to Cube shows 30 again.
        /// </summary>
        public double Param1TextBox
        {
            get 
            {
                switch (_loadShape)
                {
                    case LoadShape.Column:
                        return _columnDiameter;
                    case LoadShape.Cylinder:
                        return _cylinderInnerDiameter;
                    case LoadShape.Cube:
                        return _cubeHeight;
                    default:
                        return _columnDiameter;

                }
            }
            set
            {
                // The data object is written before the backing field. With a shape outside the
                // three, the value is dropped entirely.
                switch (_loadShape)
                {
                    case LoadShape.Column:
                        data.rotaryReducer.loadInertia.column.diameter = value;
                        SetProperty(ref _columnDiameter, value);
                        break;
                    case LoadShape.Cylinder:
                        // Param1 is labelled outer diameter and is stored to outerDiameter, the
                        // field the constructor loads it from.
                        data.rotaryReducer.loadInertia.cylinder.outerDiameter = value;
                        SetProperty(ref _cylinderInnerDiameter, value);
                        break;
                    case LoadShape.Cube:
                        data.rotaryReducer.loadInertia.cube.height = value;
                        SetProperty(ref _cubeHeight, value);
                        break;
                }
            }
        }
        public double Param2TextBox
        {
            get
            { 
                // Param2 is collapsed for Column, and this getter and setter then fall back to the
                // column diameter, so a write here changes that diameter as well.
                switch (_loadShape)
                {
                    case LoadShape.Column:
                        return _columnDiameter;
                    case LoadShape.Cylinder:
                        return _cylinderOuterDiameter;
                    case LoadShape.Cube:
                        return _cubeWidth;
                    default:
                        return _columnDiameter;
                }
            }
            set
            {
                switch (_loadShape)
                {
                    case LoadShape.Column:
                        data.rotaryReducer.loadInertia.column.diameter = value;
                        SetProperty(ref _columnDiameter, value);
                        break;
                    case LoadShape.Cylinder:
                        // Param2 is labelled inner diameter and is stored to innerDiamenter.
                        data.rotaryReducer.loadInertia.cylinder.innerDiamenter = value;
                        SetProperty(ref _cylinderOuterDiameter, value);
                        break;
                    case LoadShape.Cube:
                        data.rotaryReducer.loadInertia.cube.width = value;
                        SetProperty(ref _cubeWidth, value);
                        break;
                }
            }
        }
        public double Param3TextBox
        {
            // Param3 is the mass for every shape.
            get
            {
                switch (_loadShape)
                {
                    case LoadShape.Column:
                        return _columnWeight;
                    case LoadShape.Cylinder:
                        return _cylinderWeight;
                    case LoadShape.Cube:
                        return _cubeWeight;
                    default:
                        return _columnWeight;
                }
            }
            set
            {
                switch (_loadShape)
                {
                    case LoadShape.Column:
                        data.rotaryReducer.loadInertia.column.mass = value;
                        SetProperty(ref _columnWeight, value);
                        break;
                    case LoadShape.Cylinder:
                        data.rotaryReducer.loadInertia.cylinder.mass = value;
                        SetProperty(ref _cylinderWeight, value);
                        break;
                    case LoadShape.Cube:
                        data.rotaryReducer.loadInertia.cube.mass = value;
                        SetProperty(ref _cubeWeight, value);
                        break;
                }
            }
        }
        /// <summary>
        /// 計算結果
        /// </summary>
        public double ResultLoadInertia
        {
            get { return _resultLoadInertia; }
            set
            {
                // Unlike the input setters this does not write to data; the stored inertia is
                // changed only in ActionCalcResult.
                SetProperty(ref _resultLoadInertia, value);
            }
        }
        /// <summary>
        /// If the constructor's switch matches no shape this keeps Visibility's default value,
        /// Visible.
        /// </summary>
        private Visibility _param2Visible;
        public Visibility Param2Visible {

            get { return _param2Visible; }
            set
            {
                SetProperty(ref _param2Visible, value);
            }
        }

        /// <summary>
        /// The rotary reducer data object from the model; every input setter writes into it and
        /// Apply passes it back to the model.
        /// </summary>
        private MotorSelectDataRotaryReducer data;
        public ICommand CalcRelsut { get; private set; } //計算
        public ICommand Apply { get; private set; } //計算して適用して、メイン画面に戻る
        public ICommand Cancel { get; private set; } //メイン画面に戻る
        public CalcRotaryReducerLoadInertiaVM()
        {
            data = _model.GetMotorSelectDataRotaryReducer();
            _loadShape = data.rotaryReducer.loadInertia.loadShape;
            // Checked flags, label texts, Param2 visibility and image are set through the backing
            // fields for the stored shape only. A shape outside the three leaves no box checked
            // and the labels and image null.
            switch(data.rotaryReducer.loadInertia.loadShape)
            {
                case LoadShape.Column:
                    _cylinderChecked = false;
                    _cubeChecked = false;
                    _columnChecked = true;
                    _columnDiameterLabelText = "直径";
                    _param2Visible = Visibility.Collapsed;
                    _selectedShape = ShapesImageSource[0]; //画像
                    break;
                case LoadShape.Cylinder:
                    _cubeChecked = false;
                    _columnChecked = false;
                    _cylinderChecked = true;
                    _cylinderInnerDiamenterLabelText = "外径";
                    _cylinderOuterDiamenterLabelText = "内径";
                    _param2Visible = Visibility.Visible;
                    _selectedShape = ShapesImageSource[1]; //画像
                    break;
                case LoadShape.Cube:
                    _columnChecked = false;
                    _cylinderChecked = false;
                    _cubeChecked = true;
                    _cubeHeightLabelText = "縦";
                    _cubeWidthLabelText = "横";
                    _param2Visible = Visibility.Visible;
                    _selectedShape = ShapesImageSource[2]; //画像
                    break;
            }


            // Values for all three shapes are loaded whatever the current shape is, so switching
            // shape in the window shows what was stored for that shape.
            _columnDiameter = data.rotaryReducer.loadInertia.column.diameter;
            _columnWeight = data.rotaryReducer.loadInertia.column.mass;
            _resultLoadInertia = data.rotaryReducer.loadInertia.loadInertia;

            _cylinderInnerDiameter = data.rotaryReducer.loadInertia.cylinder.outerDiameter; //凡ミス。内径と外形はひっくり返してしまった
            _cylinderOuterDiameter = data.rotaryReducer.loadInertia.cylinder.innerDiamenter;
            _cylinderWeight = data.rotaryReducer.loadInertia.cylinder.mass;
            _resultLoadInertia = data.rotaryReducer.loadInertia.loadInertia;

            _cubeHeight = data.rotaryReducer.loadInertia.cube.height;
            _cubeWidth = data.rotaryReducer.loadInertia.cube.width;
            _cubeWeight = data.rotaryReducer.loadInertia.cube.mass;
            _resultLoadInertia = data.rotaryReducer.loadInertia.loadInertia;

            CalcRelsut = CreateCommand(v => ActionCalcResult());
            Apply = CreateCommand(v => ActionApply());
            Cancel = CreateCommand(v => ActionCancel());
        }
        public void ActionCalcResult()
        {
            // Only the current shape's fields feed the calculation. The result goes to the field,
            // a notification and the data object, bypassing the ResultLoadInertia setter.
            switch (_loadShape)
            {
                case LoadShape.Column:
                    _resultLoadInertia = _calc.CalcMotorInertiaColumn(_columnWeight, _columnDiameter);
                    OnPropertyChanged(nameof(ResultLoadInertia));
                    data.rotaryReducer.loadInertia.loadInertia = _resultLoadInertia;
                    break;
                case LoadShape.Cylinder:
                    // _cylinderInnerDiameter, holding the value stored as outerDiameter, is passed
                    // as the first diameter, and _cylinderOuterDiameter, holding innerDiamenter,
                    // as the second.
                    _resultLoadInertia = _calc.CalcMotorInertiaCylinder(_cylinderWeight, _cylinderInnerDiameter, _cylinderOuterDiameter);
                    OnPropertyChanged(nameof(ResultLoadInertia));
                    data.rotaryReducer.loadInertia.loadInertia = _resultLoadInertia;
                    break;
                case LoadShape.Cube:
                    _resultLoadInertia = _calc.CalcMotorInertiaCube(_cubeWeight, _cubeHeight, _cubeWidth);
                    OnPropertyChanged(nameof(ResultLoadInertia));
                    data.rotaryReducer.loadInertia.loadInertia = _resultLoadInertia;
                    break;
                default:
                        // An unknown shape only logs an error; the previous result stays in place
                        // and Apply still passes it on.
                        ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
                        _log.Error("Selected Shape wrong");
                        break;
            }
           

        }
        /// <summary>
        /// 結果を適用して、もとの画面に戻る
        /// </summary>
        public void ActionApply()
        {
            // Apply recalculates first, then sends the result to the reducer condition page view
            // model, stores data in the model and closes the window registered by its code-behind.
            ActionCalcResult();
            MotorSelectPageManage.motorSelectPageRotaryReducerConditionVM.SetLoadInertia(data.rotaryReducer.loadInertia.loadInertia);
            _model.SetMotorSelectData_RotaryReduceLoadInertia(data);
            MotorSelectPageManage.calcRotaryReducerLoadInertia.Close();
        }
        public void ActionCancel()
        {
            // Cancel closes without calling the model's setter or updating the condition page;
            // values the setters already wrote into data are not reverted here.
            MotorSelectPageManage.calcRotaryReducerLoadInertia.Close();
        }
    }
}
