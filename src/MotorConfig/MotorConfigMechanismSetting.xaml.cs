/*
 * Code-behind for the mechanism page plus two converters for its bindings. The page filters
 * keystrokes the same way the direction page does. DoubleConverter and IntConverter turn numbers
 * into text for display and parse edited text back. When parsing fails they return
 * DependencyProperty.UnsetValue instead of throwing.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Globalization;


namespace MotorSupport.MotorConfig
{
    /// <summary>
    /// MotorConfigMechanismSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class MotorConfigMechanismSetting : Page
    {
        public MotorConfigMechanismSetting()
        {
            InitializeComponent();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            var textBox = (TextBox)sender;
            // '-' is accepted only into an empty box. Any other input is rejected once the
            // combined text contains a character outside digits, '.', 'e', 'E' and '-'.
            var regex = new Regex("[^0-9.eE-]+");
            if (textBox.Text.Length > 0 && e.Text == "-")
            {
                e.Handled = true;
            }

            else
            {
                var proposedText = textBox.Text + e.Text;
                e.Handled = regex.IsMatch(proposedText);
            }
        }

    }

    //XAMLへの表記を簡素化するために、数値変換コンバータを用意する

    //通常表示はG5で末尾0削除されたのち指数表記(E+n)になる
    [ValueConversion(typeof(double), typeof(string))]
    public class DoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ソース側の値はdouble型のためここでキャスト
            double val = (double)value;
            // G5 keeps five significant digits. For example, 0.5 gives "0.5" and 1234567 gives
            // "1.2346E+06".
            return string.Format("{0:G5}", val);
        }

        /// <summary>
        /// Parsing uses the current culture with NumberStyles.Float, so "1.5e3" gives 1500. Null or
        /// malformed text throws inside the try and ends as UnsetValue.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ターゲット側の値はstring型のためここでキャスト
            string val = value as string;
            try
            {
                // 読み込んだ文字列をdouble型に変換。指数表記も扱うのでFloat系を指定
                double parsedVal = double.Parse(val, NumberStyles.Float);
                // 変換成功時はソース値を返す
                return parsedVal;
            }
            catch
            {
                // 変換失敗時は"UnsetValue値(何も値を入力していない状態)"を返す
                return DependencyProperty.UnsetValue;
            }
        }
    }


    [ValueConversion(typeof(double), typeof(string))]
    public class IntConverter : IValueConverter
    {
        /// <summary>
        /// The source value must be a boxed int. Any other boxed type makes the cast throw.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ソース側の値はint型のためここでキャスト
            int val = (int)value;
            // The int is widened to double only for formatting. For example, 42 gives "42".
            return ((double)val).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ターゲット側の値はstring型のためここでキャスト
            string val = value as string;
            try
            {
                // 読み込んだ文字列をint型に変換
                int parsedVal = int.Parse(val, NumberStyles.Float);
                // 変換成功時はソース値を返す
                return parsedVal;
            }
            catch
            {
                // 変換失敗時は"UnsetValue値(何も値を入力していない状態)"を返す
                return DependencyProperty.UnsetValue;
            }
        }
    }

}
