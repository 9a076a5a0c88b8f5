/*
 * WPF window code-behind that only loads its XAML layout and closes the window when
 * ButtonClick_Close is raised.
 */
using System.Windows;

namespace MotorSupport.Display
{
    /// <summary>
    /// ParamList.xaml 的互動邏輯
    /// </summary>
    public partial class ParamList : Window
    {
        public ParamList()
        {
            InitializeComponent();
        }

        private void ButtonClick_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
