/*
 * Code-behind for a window that loads its markup and closes on its close button.
 */
using System.Windows;


namespace MotorSupport.Menu
{
    public partial class ProjectInfo : Window
    {
        public ProjectInfo()
        {
            InitializeComponent();
        }

        private void ButtonClick_Close(object sender, RoutedEventArgs e) => this.Close();
    }
}
