using System.Windows;
using System.Windows.Controls;


using MotorSupport.Comm;

using MotorSupport.Param;

namespace MotorSupport.ZalvaFen
{
    /// <summary>
    /// commManageTest.xaml の相互作用ロジック
    /// </summary>
    public partial class CommManageTest : Window
    {
        public CommManageTest()
        {
            // The view model and its bindings come from the XAML.
            InitializeComponent();
        }
    }
}
