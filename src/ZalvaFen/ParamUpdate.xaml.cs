/*
 * Code-behind for the ParamUpdate window; its constructor only loads the XAML layout.
 */
using System.Windows;

namespace MotorSupport.ZalvaFen
{
    /// <summary>
    /// ParamUpdate.xaml の相互作用ロジック
    /// </summary>
    public partial class ParamUpdate : Window
    {
        public ParamUpdate()
        {
            InitializeComponent();
        }
    }
}
