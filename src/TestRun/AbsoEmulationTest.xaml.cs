/*
 * Window code-behind that builds its XAML content, opens a guide PDF through the shell and closes
 * on request.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MotorSupport.TestRun
{
    /// <summary>
    /// AbsoEmulationTest.xaml の相互作用ロジック
    /// </summary>
    public partial class AbsoEmulationTest : Window
    {
        public AbsoEmulationTest()
        {
            InitializeComponent();
        }

        private void ButtonClick_Guide(object sender, RoutedEventArgs e)
        {
            // ガイドを表示
            string pdfPath = AppDomain.CurrentDomain.BaseDirectory + @"\Pdf\AbsoEmulationTestGuide.pdf";
            // UseShellExecute makes the shell open the file with its associated viewer instead of
            // starting it as a program.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(pdfPath) { UseShellExecute = true });
        }

        private void ButtonClick_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
