using System.Windows;
using System.Windows.Controls;

namespace MotorSupport.Display
{
    /// <summary>
    /// FrequencyAnalyze.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FrequencyAnalyze : Window
    {
        /// <summary>
        /// InitializeComponent loads the markup, which creates the view model.
        /// </summary>
        public FrequencyAnalyze()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closing this window fires Closed, which frees its slot in WindowManage.
        /// </summary>
        private void ButtonClick_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
