// Plain stand-in DMM, not a real instrument: a TCP listener on 127.0.0.1 (ephemeral port) that
// answers the SCPI lines AngleErrorTestVM sends through Ivi.Visa's TCPIP0::<host>::<port>::SOCKET
// session. FETC? returns SAMP:COUN readings alternating Level + Ripple and Level - Ripple.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MotorSupport.Stubs
{
	public sealed class Dmm : IDisposable
	{
		private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
		private int _count = 1;

		/** @brief 読み値の中心 [V] */
		public double Level { get; set; } = 1.0;
		/** @brief 読み値の振れ幅 [V]（Level ± Ripple を交互に返す） */
		public double Ripple { get; set; }

		public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
		public string Address => "TCPIP0::127.0.0.1::" + Port.ToString(CultureInfo.InvariantCulture) + "::SOCKET";

		public Dmm()
		{
			_listener.Start();
			new Thread(Accept) { IsBackground = true, Name = "Dmm" }.Start();
		}

		private void Accept()
		{
			try
			{
				while (true)
				{
					TcpClient client = _listener.AcceptTcpClient();
					new Thread(() => Serve(client)) { IsBackground = true, Name = "Dmm session" }.Start();
				}
			}
			catch (SocketException)
			{
				// listener stopped
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					var reader = new StreamReader(stream, Encoding.ASCII);
					var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\n", AutoFlush = true };
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						foreach (string command in line.Split(';'))
						{
							string reply = Answer(command.Trim());
							if (reply != null)
							{
								writer.WriteLine(reply);
							}
						}
					}
				}
				catch (IOException)
				{
					// the session closed
				}
			}
		}

		/** @brief 1 コマンドを処理して応答を返す。null は応答なし */
		private string Answer(string command)
		{
			string upper = command.ToUpperInvariant();
			if (upper == "*RST")
			{
				_count = 1;
			}
			else if (upper.StartsWith("SAMP:COUN ", StringComparison.Ordinal))
			{
				_count = int.Parse(command.Substring(10).Trim(), CultureInfo.InvariantCulture);
			}
			else if (upper == "*OPC?")
			{
				return "1";
			}
			else if (upper == "FETC?")
			{
				return string.Join(",", Enumerable.Range(0, _count).Select(k =>
					(k % 2 == 0 ? Level + Ripple : Level - Ripple).ToString("E8", CultureInfo.InvariantCulture)));
			}
			// *CLS, DISP, CONF, VOLT, TRIG, SAMP:SOUR/TIM, INIT: 設定・起動のみ
			return null;
		}

		public void Dispose() => _listener.Stop();
	}
}
