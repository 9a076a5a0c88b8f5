/*
 * Code-behind for a WPF window whose constructor does nothing beyond loading its XAML layout.
 */
using System.Windows;

namespace MotorSupport.ZalvaFen
{
    /// <summary>
    /// PreParamList.xaml の相互作用ロジック
    /// </summary>
    public partial class PreParamList : Window
    {
        public PreParamList()
        {
            InitializeComponent();
        }
    }
}
