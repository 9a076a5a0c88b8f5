/*
 * Code-behind for a window that only loads its XAML layout.
 */
using System.Windows;

using MotorSupport.Common;

namespace MotorSupport.ResolverTest
{
    /// <summary>
    /// MntoutWatch.xaml の相互作用ロジック
    /// </summary>
    public partial class MntoutWatch : Window
    {
        public MntoutWatch()
        {
            InitializeComponent();
        }
    }
}
