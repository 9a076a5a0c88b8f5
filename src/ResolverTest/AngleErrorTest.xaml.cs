/*
 * Code-behind for a window whose only behavior is loading its XAML layout and closing on a button
 * click.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotorSupport.ResolverTest
{
  /// <summary>
  /// AngleErrorTest.xaml の相互作用ロジック
  /// </summary>
  public partial class AngleErrorTest : Window
  {

    public AngleErrorTest()
    {
      InitializeComponent();
    }

    private void ButtonClick_Close(object sender, RoutedEventArgs e)
    {
      Close();
    }

  }
}
