/*
 * Code-behind for the configuration top page; it only loads the page's XAML layout.
 */
using System.Windows.Controls;

namespace MotorSupport.MotorConfig
{
    /// <summary>
    /// MotorConfigPageTop.xaml の相互作用ロジック
    /// </summary>
    public partial class MotorConfigPageTop : Page
    {
        public MotorConfigPageTop()
        {
            InitializeComponent();
        }
    }
}
