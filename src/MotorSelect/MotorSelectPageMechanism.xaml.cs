/*
 * Code-behind for the mechanism page; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotorSupport.MotorSelect
{
  /// <summary>
  /// MotorSelectPageMechanism.xaml の相互作用ロジック
  /// </summary>
  public partial class MotorSelectPageMechanism : Page
  {
    public MotorSelectPageMechanism()
    {
      InitializeComponent();
    }
  }
}
