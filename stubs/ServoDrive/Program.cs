// Plain stand-in servo drive, not the real device: runs ServoDrive by hand on a serial port path,
//   dotnet run --project stubs/ServoDrive -- <port> [format-or-board.json] [baud]
// (on Linux one end of `socat -d -d pty,raw,echo=0 pty,raw,echo=0`, on Windows one end of a virtual COM pair).
using System;
using System.Threading;

namespace MotorSupport.Stubs
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("usage: ServoDrive <port> [format-or-board.json] [baud]");
				return 1;
			}
			using var drive = new ServoDrive(args[0], args.Length > 1 ? args[1] : null, args.Length > 2 ? int.Parse(args[2]) : 115200);
			drive.Log = Console.WriteLine;
			drive.Start();
			Console.WriteLine("ServoDrive stand-in on " + args[0] + ", Ctrl+C stops it");
			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			stop.Wait();
			return 0;
		}
	}
}
