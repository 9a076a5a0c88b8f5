// Test doubles for the WPF / WinForms types that the linked non-UI sources of src/ name.
// WPF cannot run here; each double holds only what those files call.
using System.Collections.Generic;

namespace System.Windows
{
	public enum Visibility { Visible, Hidden, Collapsed }
	public enum MessageBoxButton { OK, OKCancel, YesNoCancel, YesNo }
	/// <summary>
	/// The numbers follow WPF, where Hand and Error share 16 and Asterisk and Information share 64.
	/// </summary>
	public enum MessageBoxImage { None = 0, Hand = 16, Error = 16, Asterisk = 64, Question = 32, Warning = 48, Information = 64 }
	public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

	/** @brief メッセージボックスの代役：表示文を記録し、テストの決めた答えを返す */
	public static class MessageBox
	{
		/// <summary>
		/// Shown is static and nothing here clears it, so a test that inspects it sees every
		/// message since it was last cleared.
		/// </summary>
		public static List<string> Shown { get; } = new List<string>();
		/// <summary>
		/// Show returns Answer whatever buttons are asked for; with the default Yes, confirmations
		/// go ahead.
		/// </summary>
		public static MessageBoxResult Answer { get; set; } = MessageBoxResult.Yes;

		/// <summary>
		/// Every overload ends in the two-argument Show, so button, icon and default result have no
		/// effect.
		/// </summary>
		public static MessageBoxResult Show(string text) => Show(text, "");
		public static MessageBoxResult Show(string text, string caption) { Shown.Add(text); return Answer; }
		public static MessageBoxResult Show(string text, string caption, MessageBoxButton button) => Show(text, caption);
		public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon) => Show(text, caption);
		public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult) => Show(text, caption);
	}
}

namespace System.Windows.Controls { }
namespace System.Windows.Documents { }
namespace System.Windows.Media { }
namespace System.Windows.Media.Effects { }
namespace System.Windows.Navigation { }
namespace System.Windows.Threading { }

namespace Microsoft.Win32
{
	/** @brief ファイルダイアログの代役：テストが Next に入れた名前を選んだことにする（空なら取消） */
	public abstract class FileDialog
	{
		/// <summary>
		/// This queue is shared by all file dialogs, including the WinForms SaveFileDialog below.
		/// Each ShowDialog takes one name, so a test queues one name for each dialog it expects.
		/// </summary>
		public static Queue<string> Next { get; } = new Queue<string>();
		public string FileName { get; set; } = "";
		public string Filter { get; set; }
		public int FilterIndex { get; set; }
		public string Title { get; set; }
		public string InitialDirectory { get; set; }
		public string DefaultExt { get; set; }

		public bool? ShowDialog()
		{
			// An empty queue counts as a cancel and leaves FileName unchanged.
			if (Next.Count == 0) return false;
			FileName = Next.Dequeue();
			return true;
		}
	}
	public class OpenFileDialog : FileDialog { }
	public class SaveFileDialog : FileDialog { }
}

namespace System.Windows.Forms
{
	public enum DialogResult { None, OK, Cancel }

	/** @brief WinForms の保存ダイアログの代役：Microsoft.Win32 側と同じ Next を使う */
	public class SaveFileDialog
	{
		public string FileName { get; set; } = "";
		public string Filter { get; set; }
		public int FilterIndex { get; set; }
		public string Title { get; set; }

		public DialogResult ShowDialog()
		{
			// As in the Win32 double, an empty queue gives Cancel and leaves FileName unchanged.
			if (Microsoft.Win32.FileDialog.Next.Count == 0) return DialogResult.Cancel;
			FileName = Microsoft.Win32.FileDialog.Next.Dequeue();
			return DialogResult.OK;
		}
	}

	public static class DataFormats { public const string Text = "Text"; }

	public static class Clipboard
	{
		/// <summary>
		/// Data keeps only the last object set; the format argument is dropped.
		/// </summary>
		public static object Data { get; private set; }
		public static void SetData(string format, object data) { Data = data; }
	}
}
