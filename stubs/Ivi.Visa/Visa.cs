// Stand-in for VISA.NET (Ivi.Visa), which no registry serves here. It holds only the members that
// AngleErrorTestVM calls and does the real work for TCPIP0::<host>::<port>::SOCKET resources:
// SCPI lines over TCP. Other resource kinds (USB, GPIB, …) are refused.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Ivi.Visa
{
	public interface IMessageBasedSession : IDisposable
	{
		int TimeoutMilliseconds { get; set; }
		IMessageBasedFormattedIO FormattedIO { get; }
	}

	public interface IMessageBasedFormattedIO
	{
		void WriteLine(string line);
		double ReadLineDouble();
		double[] ReadLineListOfDouble();
	}

	public static class GlobalResourceManager
	{
		/** @brief TCPIP0::host::port::SOCKET のリソースを開く */
		public static IMessageBasedSession Open(string resourceName)
		{
			string[] parts = resourceName.Split("::");
			if (parts.Length != 4 || !parts[0].StartsWith("TCPIP", StringComparison.OrdinalIgnoreCase)
				|| !parts[3].Equals("SOCKET", StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException("resource not found: " + resourceName);
			}
			return new SocketSession(parts[1], int.Parse(parts[2], CultureInfo.InvariantCulture));
		}
	}

	/// <summary>
	/// SCPI lines over one TCP connection
	/// </summary>
	internal class SocketSession : IMessageBasedSession, IMessageBasedFormattedIO
	{
		private readonly TcpClient _client;
		private readonly StreamReader _reader;
		private readonly StreamWriter _writer;

		public SocketSession(string host, int port)
		{
			_client = new TcpClient();
			if (!_client.ConnectAsync(host, port).Wait(2000))
			{
				_client.Dispose();
				throw new IOException("connection timed out: " + host + ":" + port);
			}
			NetworkStream stream = _client.GetStream();
			_reader = new StreamReader(stream, Encoding.ASCII);
			_writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\n", AutoFlush = true };
			TimeoutMilliseconds = 2000;
		}

		public int TimeoutMilliseconds
		{
			get => _client.ReceiveTimeout;
			set => _client.ReceiveTimeout = value;
		}

		public IMessageBasedFormattedIO FormattedIO => this;

		public void WriteLine(string line) => _writer.WriteLine(line);

		public double ReadLineDouble() => ReadLineListOfDouble()[0];

		public double[] ReadLineListOfDouble()
		{
			string line = _reader.ReadLine() ?? throw new IOException("connection closed");
			return line.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
		}

		public void Dispose() => _client.Dispose();
	}
}
