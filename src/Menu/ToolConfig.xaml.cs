/*
 * Code-behind for a settings window: loads its markup and closes when OK is clicked.
 */
using System.Windows;


namespace MotorSupport.Menu
{
    public partial class ToolConfig : Window
    {
        public ToolConfig()
        {
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e) => this.Close();
    }
}
