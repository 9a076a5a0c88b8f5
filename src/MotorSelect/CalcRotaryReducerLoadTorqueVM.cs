/*
 * View model for the rotary reducer load torque window. It takes the rotary reducer data object
 * from the MotorSelectModel singleton, exposes its diameter, friction and load torque, and has
 * each setter write through to that object. Calc computes the torque with the CalcMotorSelect
 * singleton. Apply recalculates, stores the data in the model, passes the torque to the reducer
 * condition page view model and closes the window registered in MotorSelectPageManage.
 */
using MotorSupport.CalcMotor;
using MotorSupport.ViewModel;

using System.Windows;
using System.Windows.Input;




namespace MotorSupport.MotorSelect
{
    class CalcRotaryReducerLoadTorqueVM : ViewModelBase
    {

        private MotorSelectModel _model = MotorSelectModel.GetInstance();
        private CalcMotorSelect _calc = CalcMotorSelect.GetInstance();

        private double _diameter;
        public double Diameter 
        { 
            get 
            {
                return _diameter;  
            } 
            set
            {

                // The data object is updated before the field, so Apply stores the typed diameter
                // even if Calc was never pressed.
                data.rotaryReducer.loadTorque.diameter = value;
                SetProperty(ref _diameter, value);
            } 
        }
        private double _friction;
        public double Friction
        {
            get
            {
                return _friction;
            }
            set
            {
                data.rotaryReducer.loadTorque.friction = value;
                SetProperty(ref _friction, value);
            }
        }
        private double _calcResult;
        public double ResultLoadTorque
        {
            get
            {
                return _calcResult;
            }
            set
            {
                data.rotaryReducer.loadTorque.loadTorque = value;
                SetProperty(ref _calcResult, value);
            }
        }

        private MotorSelectDataRotaryReducer data;
        public ICommand Calc { get; private set; }
        public ICommand Apply { get; private set; }
        public ICommand Cancel { get; private set; }
        public CalcRotaryReducerLoadTorqueVM()
        {
            // Backing fields are filled directly, so construction neither notifies nor writes back
            // to data.
            data = _model.GetMotorSelectDataRotaryReducer();
            _diameter = data.rotaryReducer.loadTorque.diameter;
            _friction = data.rotaryReducer.loadTorque.friction;
            _calcResult = data.rotaryReducer.loadTorque.loadTorque;
            Calc = CreateCommand(v => ActionCalc());
            Apply = CreateCommand(v => ActionApply());
            Cancel = CreateCommand(v => ActionCancel());
        }
        
        public void ActionCalc()
        {
            // Friction is passed first and diameter second. The result is kept in the field and in
            // data and announced without going through the ResultLoadTorque setter.
            _calcResult = _calc.CalcMotorTorque(_friction, _diameter);
            data.rotaryReducer.loadTorque.loadTorque = _calcResult;
            OnPropertyChanged(nameof(ResultLoadTorque));
        }
        public void ActionApply()
        {
            // Calculating before storing means the model and the condition page both receive a
            // torque that matches the current inputs.
            ActionCalc();
            _model.SetMotorSelectData_RotaryReducerLoadTorque(data);
            MotorSelectPageManage.motorSelectPageRotaryReducerConditionVM.SetLoadTorque(data.rotaryReducer.loadTorque.loadTorque);
            MotorSelectPageManage.CalcRotaryReducerLoadTorque.Close();
        }
        public void ActionCancel()
        {
            // Closing alone leaves the model and condition page untouched, though values typed
            // earlier are already in data.
            MotorSelectPageManage.CalcRotaryReducerLoadTorque.Close();
        }
    }
}
