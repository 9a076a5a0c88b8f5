/*
 * Code-behind for a window that only loads its markup.
 */
using System.Windows;


namespace MotorSupport.Menu
{
    public partial class SpecialDataRw : Window
    {
        public SpecialDataRw()
        {
            InitializeComponent();
        }
    }
}
