using System.Text;
using System.Windows;

namespace MotorSupport
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
	{
		public App()
		{
			// SHIFT_JIS のファイルを読むためのコードページ登録
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}
	}
}
