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
        /// InitializeComponent loads the markup, which currently defines an empty window.
        /// </summary>
        public FrequencyAnalyze()
        {
            InitializeComponent();
        }
    }
}
