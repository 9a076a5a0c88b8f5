// Test double for MotorSupport.Common.WindowManage (src/Common/WindowManage.cs opens WPF windows,
// which cannot run here). It records what the program asks of it.
namespace MotorSupport.Common
{
	public class WindowManage
	{
		private static readonly WindowManage _instance = new WindowManage();
		public static WindowManage GetInstance() => _instance;

		public int ShowAlermCount { get; private set; }
		public int UpdateAxisCount { get; private set; }

		public void Open(WindowManageType type) { }
		public void MainWindow_Set(MainWindow mainWindow, MainWindowVM mainWindowVM) { }
		public void CloseAll() { }
		public void CloseAll_forMotorConfig() { }
		public void MainWindow_UpdateAxis() { UpdateAxisCount++; }
		public void MainWindow_ShowAlerm() { ShowAlermCount++; }
		public void MainWindow_UpdateAlarm(bool active) { }
	}
}
