/*
 * Code-behind for the serial test window; it only loads the XAML.
 */
using System.Windows;

namespace MotorSupport.Comm
{
    /// <summary>
    /// ModbusTest.xaml の相互作用ロジック
    /// </summary>
    public partial class ModbusTest : Window
    {
        public ModbusTest()
        {
            InitializeComponent();
        }
    }
}
