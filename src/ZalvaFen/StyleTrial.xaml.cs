/*
 * Code-behind for the StyleTrial window; its constructor only loads the XAML layout.
 */
using System.Windows;

namespace MotorSupport.ZalvaFen
{
    /// <summary>
    /// StyleTrial.xaml の相互作用ロジック
    /// </summary>
    public partial class StyleTrial : Window
    {
        public StyleTrial()
        {
            InitializeComponent();
        }
    }
}
