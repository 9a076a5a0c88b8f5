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
            // A window with an empty grid and no logic of its own.
            InitializeComponent();
        }
    }
}
