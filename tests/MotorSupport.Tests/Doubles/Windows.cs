// Test doubles for the program's windows that the linked view models hold (src/*.xaml.cs cannot
// compile without WPF). A wizard window records the pages it is asked to show.
using System;
using System.Collections.Generic;

namespace MotorSupport.Tests
{
	public class NavigationDouble
	{
		public List<Uri> Visited { get; } = new List<Uri>();
		public void Navigate(Uri page) { Visited.Add(page); }
	}

	public class WindowDouble
	{
		public NavigationDouble NavigationService { get; } = new NavigationDouble();
		public bool Closed { get; private set; }
		public object Owner { get; set; }
		public void Close() { Closed = true; }
		public bool? ShowDialog() => true;
	}
}

namespace MotorSupport
{
	public class MainWindow : Tests.WindowDouble { }
}

namespace MotorSupport.Menu
{
	public class AxisAdd : Tests.WindowDouble { }
	public class AxisDelete : Tests.WindowDouble { public static int? Opened; public AxisDelete(int axis) { Opened = axis; } }
}

namespace MotorSupport.MotorSelect
{
	public class MotorSelectMain : Tests.WindowDouble { }
	public class CalcRotaryReducerLoadInertia : Tests.WindowDouble { }
	public class CalcRotaryReducerLoadTorque : Tests.WindowDouble { }
	public class CalcBallScrewInertia : Tests.WindowDouble { }
}

namespace MotorSupport.MotorConfig
{
	public class MotorConfigMain : Tests.WindowDouble { }
}
