/*
 * Code-behind for a WPF window that only loads its XAML.
 */
using System.Windows;

namespace MotorSupport.ZalvaFen
{
    public partial class CommModbusTest : Window
    {
        public CommModbusTest()
        {
            InitializeComponent();
        }
    }
}
