/*
 * View model for the ball screw inertia window. It takes the ball screw data object from the
 * MotorSelectModel singleton and copies its diameter, length, density and inertia into backing
 * fields. Each setter writes through to that object before notifying. Calc gets the inertia from
 * the CalcMotorSelect singleton. Apply recalculates, stores the data in the model, passes the
 * result to the ball screw condition page view model and closes the window that registered itself
 * in MotorSelectPageManage.
 */
using MotorSupport.CalcMotor;
using MotorSupport.ViewModel;
using System.Windows.Input;

namespace MotorSupport.MotorSelect
{
    class CalcBallScrewInertiaVM : ViewModelBase
    {
        private double _diameter;
        public double Diameter 
        {
            get { return _diameter; }
            set
            {
                // The data object is updated before the backing field, so it holds every typed
                // value even if Calc is never pressed.
                data.ballScrew.ballScrewInertia.diameter = value;
                SetProperty(ref _diameter, value);
            }
        }
        private double _length;
        public double Length 
        {
            get { return _length; }
            set
            {
                data.ballScrew.ballScrewInertia.length = value;
                SetProperty(ref _length, value);
            }
        }
        private double _density;
        public double Density
        {
            get { return _density; }
            set
            {
                data.ballScrew.ballScrewInertia.density = value;
                SetProperty(ref _density, value);
            }
        }
        private double _resultInertia;
        public double ResultInertia
        {
            get { return _resultInertia; }
            set
            {
                data.ballScrew.ballScrewInertia.ballScrewInertia = value;
                SetProperty(ref _resultInertia, value);
            }
        }
        private MotorSelectModel _model = MotorSelectModel.GetInstance();
        private CalcMotorSelect _calc = CalcMotorSelect.GetInstance();
        private MotorSelectDataBallScrew data;
        public ICommand Calc { get; private set; }
        public ICommand Apply { get; private set; }
        public ICommand Cancel { get; private set; }
        public CalcBallScrewInertiaVM()
        {
            // The backing fields are filled directly rather than through the setters, so
            // construction raises no notifications and writes nothing back.
            data = _model.GetMotorSelectDataBallScrew();
            _diameter = data.ballScrew.ballScrewInertia.diameter;
            _length = data.ballScrew.ballScrewInertia.length;
            _density = data.ballScrew.ballScrewInertia.density;
            _resultInertia = data.ballScrew.ballScrewInertia.ballScrewInertia;
            Calc = CreateCommand(v => ActionCalc());
            Apply = CreateCommand(v => ActionApply());
            Cancel = CreateCommand(v => ActionCancel());
        }
        
        public void ActionCalc()
        {
            // The field, the data object and the notification are updated separately because
            // assigning the field bypasses the ResultInertia setter.
            _resultInertia = _calc.CalcBallScrewInertia(_diameter, _length, _density);
            data.ballScrew.ballScrewInertia.ballScrewInertia = _resultInertia;
            OnPropertyChanged(nameof(ResultInertia));
        }
        public void ActionApply()
        {
            // Recalculating first means the model and the condition page both get an inertia that
            // matches the current diameter, length and density.
            ActionCalc();
            _model.SetMotorSelectData_BallScrewBallScrewInertia(data);
            MotorSelectPageManage.MotorSelectPageBallScrewConditionVM.setBallScrewInertia(data.ballScrew.ballScrewInertia.ballScrewInertia);
            // Closing goes through the reference the window's constructor registered, so that
            // window must have been created before this command runs.
            MotorSelectPageManage.CalcBallScrewInertia.Close();
        }
        public void ActionCancel()
        {
            MotorSelectPageManage.CalcBallScrewInertia.Close();
        }
    }
}
