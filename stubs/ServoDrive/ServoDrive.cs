// Plain stand-in servo drive, not the real device: a Modbus RTU slave on a serial port path that
// answers the frames MotorSupport's CommModbus sends (16-bit fields low byte first, floats as
// IEEE-754 little-endian over two registers, CRC-16/MODBUS low byte first), with a register store
// per slave address and per special-data id, and a motor that is at once where it was sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text.Json;
using System.Threading;

namespace MotorSupport.Stubs
{
	/// <summary>
	/// Plain stand-in servo drive. Every slave address 1-247 but SilentSlave answers; slave 0
	/// (broadcast) is acted on by every slave seen so far and never answered. Status bits: 1000
	/// ready, 1001 in-position, 1002 busy, 1004-1007 error code.
	/// </summary>
	public class ServoDrive : IDisposable
	{
		private class Slave
		{
			public ushort[] Reg;
			public ushort Coils;
			public uint Status;
			public double Position, Speed;
			public double? CpTarget;
			public readonly Dictionary<int, ushort[]> Special = new();
		}

		private const int Main = -1;     // area id of the parameter registers
		private readonly SerialPort _port;
		private readonly object _lock = new();
		private readonly Dictionary<int, Slave> _slaves = new();
		private readonly Dictionary<int, ushort[]> _defaults = new() { [Main] = new ushort[65536] };
		private readonly Dictionary<int, Dictionary<int, int>> _types = new() { [Main] = new() };
		private Thread _thread;
		private volatile bool _running;

		/** @brief 受信・送信フレームの表示先（null なら出さない） */
		public Action<string> Log;
		/** @brief このスレーブアドレスへのフレームには何もせず応答しない（0 なら無し） */
		public volatile int SilentSlave;
		/** @brief true なら次の応答の CRC を壊して送り、false に戻す */
		public volatile bool CorruptNextCrc;

		/// <param name="paramFile">parameter-format file (ParamFormat JSON) or board file (BriefBoardParam
		/// JSON: its format, Param values and special-data formats); null keeps every register 0</param>
		public ServoDrive(string portName, string paramFile = null, int baudRate = 115200)
		{
			_port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
			if (paramFile != null)
			{
				Load(paramFile);
			}
			// the program divides by these
			foreach (int a in new[] { 2015, 2210 })
			{
				if (Get(_defaults[Main], Main, a) == 0)
				{
					Put(_defaults[Main], Main, a, 1);
				}
			}
		}

		public void Start()
		{
			_port.Open();
			_running = true;
			_thread = new Thread(Run) { IsBackground = true, Name = "ServoDrive" };
			_thread.Start();
		}

		public void Stop()
		{
			if (!_running)
			{
				return;
			}
			_running = false;
			_thread.Join();
			_port.Close();
		}

		public void Dispose() => Stop();

		// ---- for tests ----
		public int GetRegister(int slave, int address) { lock (_lock) return At(slave).Reg[address]; }
		public void SetRegister(int slave, int address, int value) { lock (_lock) At(slave).Reg[address] = (ushort)value; }
		public float GetFloat(int slave, int address) { lock (_lock) return ToFloat(At(slave).Reg, address); }
		public void SetFloat(int slave, int address, float value) { lock (_lock) PutFloat(At(slave).Reg, address, value); }
		public bool GetCoil(int slave, int coil) { lock (_lock) return (At(slave).Coils >> coil & 1) != 0; }
		public void SetCoil(int slave, int coil, bool on) { lock (_lock) SetBit(ref At(slave).Coils, coil, on); }
		/** @brief address 1000-1031 (1001 位置決め完了, 1002 BUSY) */
		public bool GetStatus(int slave, int address) { lock (_lock) return (At(slave).Status >> (address - 1000) & 1) != 0; }
		public void SetStatus(int slave, int address, bool on)
		{
			lock (_lock)
			{
				var s = At(slave);
				s.Status = on ? s.Status | 1u << (address - 1000) : s.Status & ~(1u << (address - 1000));
			}
		}
		/** @brief 異常コード（1004-1007） */
		public int GetErrorCode(int slave) { lock (_lock) return (int)(At(slave).Status >> 4 & 0xF); }
		public void SetErrorCode(int slave, int code) { lock (_lock) At(slave).Status = At(slave).Status & ~0xF0u | (uint)(code & 0xF) << 4; }
		public int GetSpecial(int slave, int id, int address) { lock (_lock) return Area(At(slave), id)[address]; }
		public void SetSpecial(int slave, int id, int address, int value) { lock (_lock) Area(At(slave), id)[address] = (ushort)value; }
		public float GetSpecialFloat(int slave, int id, int address) { lock (_lock) return ToFloat(Area(At(slave), id), address); }
		public void SetSpecialFloat(int slave, int id, int address, float value) { lock (_lock) PutFloat(Area(At(slave), id), address, value); }

		// ---- store ----
		private Slave At(int slave)
		{
			if (!_slaves.TryGetValue(slave, out var s))
			{
				_slaves[slave] = s = new Slave { Reg = (ushort[])_defaults[Main].Clone(), Status = 1 };    // 1000 運転準備完了
				Put(s.Reg, Main, 2019, slave);     // スレーブアドレス
			}
			return s;
		}

		private ushort[] Area(Slave s, int id)
		{
			if (!s.Special.TryGetValue(id, out var r))
			{
				s.Special[id] = r = _defaults.TryGetValue(id, out var d) ? (ushort[])d.Clone() : new ushort[65536];
			}
			return r;
		}

		/** @brief 型はフォーマットファイルから。無ければ 2200-2999, 3200- が float、特殊データは float（CommManage と同じ） */
		private bool IsFloat(int id, int a)
		{
			if (_types.TryGetValue(id, out var t) && t.TryGetValue(a, out int type))
			{
				return (type & 0x30) != 0;
			}
			return id != Main || (a >= 2200 && a < 3000) || a >= 3200;
		}

		private static float ToFloat(ushort[] r, int a) => BitConverter.Int32BitsToSingle(r[a] | r[(a + 1) & 0xFFFF] << 16);

		private static void PutFloat(ushort[] r, int a, double v)
		{
			int bits = BitConverter.SingleToInt32Bits((float)v);
			r[a] = (ushort)bits;
			r[(a + 1) & 0xFFFF] = (ushort)(bits >> 16);
		}

		private double Get(ushort[] r, int id, int a) => IsFloat(id, a) ? ToFloat(r, a) : (short)r[a];

		private void Put(ushort[] r, int id, int a, double v)
		{
			if (IsFloat(id, a))
			{
				PutFloat(r, a, v);
			}
			else
			{
				r[a] = (ushort)(int)v;
			}
		}

		private static void SetBit(ref ushort bits, int n, bool on) => bits = (ushort)(on ? bits | 1 << n : bits & ~(1 << n));

		// ---- files (parsed by the DataMember names of ParamFormat / BriefBoardParam / SpecialDataFormat) ----
		private void Load(string file)
		{
			using var doc = JsonDocument.Parse(File.ReadAllText(file));
			var root = doc.RootElement;
			if (!root.TryGetProperty("FileParamFormat", out var format))
			{
				LoadFormat(file, Main);
				return;
			}
			LoadFormat(Resolve(file, format.GetString()), Main);
			if (root.TryGetProperty("Param", out var param) && param.ValueKind == JsonValueKind.Array)
			{
				foreach (var kv in param.EnumerateArray())
				{
					Put(_defaults[Main], Main, kv.GetProperty("Key").GetInt32(), kv.GetProperty("Value").GetDouble());
				}
			}
			foreach (int id in new[] { 1, 2, 3, 4, 10 })
			{
				if (root.TryGetProperty($"FileSp{id:00}Format", out var sp) && File.Exists(Resolve(file, sp.GetString() ?? "")))
				{
					LoadFormat(Resolve(file, sp.GetString()), id);
				}
			}
		}

		private void LoadFormat(string file, int id)
		{
			var regs = _defaults.TryGetValue(id, out var d) ? d : _defaults[id] = new ushort[65536];
			var types = _types.TryGetValue(id, out var t) ? t : _types[id] = new Dictionary<int, int>();
			using var doc = JsonDocument.Parse(File.ReadAllText(file));
			foreach (var e in doc.RootElement.GetProperty("Location").EnumerateArray())
			{
				int a = e.GetProperty("Address").GetInt32(), type = e.GetProperty("Type").GetInt32();
				types[a] = type;
				if ((type & 0x1C0) == 0)    // bit types are coils / status, not registers
				{
					Put(regs, id, a, e.TryGetProperty("Data", out var v) ? v.GetDouble() : 0);
				}
			}
		}

		/** @brief 相対パスはカレント、無ければ file のあるフォルダから上へ探す */
		private static string Resolve(string file, string path)
		{
			path = path.Replace('\\', Path.DirectorySeparatorChar);
			for (var dir = Path.GetDirectoryName(Path.GetFullPath(file)); dir != null && !File.Exists(path); dir = Path.GetDirectoryName(dir))
			{
				if (File.Exists(Path.Combine(dir, path)))
				{
					return Path.Combine(dir, path);
				}
			}
			return path;
		}

		// ---- line ----
		private void Run()
		{
			var buf = new List<byte>();
			var tmp = new byte[1024];
			var silence = System.Diagnostics.Stopwatch.StartNew();
			while (_running)
			{
				int n = 0;
				try
				{
					// only bytes already waiting are read: on Linux a Read that ends in its timeout
					// can drop bytes that arrive as it ends
					int waiting = _port.BytesToRead;
					if (waiting > 0)
					{
						n = _port.Read(tmp, 0, Math.Min(waiting, tmp.Length));
					}
				}
				catch (Exception)
				{
					Thread.Sleep(20);
				}
				if (n == 0)
				{
					// 20 ms of silence ends a frame whose length is not known (unknown function code)
					if (silence.ElapsedMilliseconds >= 20)
					{
						if (buf.Count > 0)
						{
							Serve(buf.ToArray());
						}
						buf.Clear();
					}
					Thread.Sleep(1);
					continue;
				}
				silence.Restart();
				buf.AddRange(new ArraySegment<byte>(tmp, 0, n));
				int len;
				while ((len = FrameLength(buf)) > 0 && buf.Count >= len)
				{
					if (!Serve(buf.GetRange(0, len).ToArray()))
					{
						buf.Clear();
					}
					else
					{
						buf.RemoveRange(0, len);
					}
				}
			}
		}

		/** @brief CommModbus の送信フレーム長（0 は未確定） */
		private static int FrameLength(List<byte> b)
		{
			if (b.Count < 2)
			{
				return 0;
			}
			switch (b[1])
			{
				case 1: case 2: case 3: case 4: case 5: case 6: case 0x4E: return 8;
				case 0x4C: return 9;
				case 0x4F: return 4;
				case 0x10: return b.Count < 7 ? 0 : 9 + b[6];
				case 0x4D: return b.Count < 6 ? 0 : 9 + 2 * (b[4] | b[5] << 8);
				default: return 0;
			}
		}

		private static ushort Crc(byte[] d, int length)
		{
			ushort crc = 0xFFFF;
			for (int i = 0; i < length; i++)
			{
				crc ^= d[i];
				for (int k = 0; k < 8; k++)
				{
					crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
				}
			}
			return crc;
		}

		/** @brief CRC が合わなければ false（何も返さない） */
		private bool Serve(byte[] f)
		{
			if (f.Length < 4 || Crc(f, f.Length - 2) != (f[^2] | f[^1] << 8))
			{
				return false;
			}
			Log?.Invoke("<- " + BitConverter.ToString(f));
			byte[] reply;
			lock (_lock)
			{
				if (f[0] == 0)
				{
					foreach (var s in _slaves.Values)
					{
						Handle(s, f);
					}
					return true;
				}
				if (f[0] == SilentSlave)
				{
					return true;
				}
				reply = Handle(At(f[0]), f);
			}
			if (reply != null)
			{
				var o = new byte[reply.Length + 2];
				reply.CopyTo(o, 0);
				ushort crc = Crc(reply, reply.Length);
				if (CorruptNextCrc)
				{
					CorruptNextCrc = false;
					crc ^= 0xFFFF;
				}
				o[^2] = (byte)crc;
				o[^1] = (byte)(crc >> 8);
				_port.Write(o, 0, o.Length);
				Log?.Invoke("-> " + BitConverter.ToString(o));
			}
			return true;
		}

		/** @brief 1 フレームを処理して応答（CRC 抜き）を返す。null は応答なし */
		private byte[] Handle(Slave s, byte[] f)
		{
			int a = f.Length < 8 ? 0 : f[2] | f[3] << 8, n = f.Length < 8 ? 0 : f[4] | f[5] << 8;
			switch (f[1])
			{
				case 1:     // coils 0-15
					return n == 0 || a + n > 16 ? Error(f, 2) : Bits(f, (uint)s.Coils >> a, n);
				case 2:     // status bits 1000-1031
					return n == 0 || a < 1000 || a - 1000 + n > 32 ? Error(f, 2) : Bits(f, s.Status >> (a - 1000), n);
				case 3:
				case 4:
					if (n == 0 || n > 125)
					{
						return Error(f, 3);
					}
					Monitor(s);
					return Words(f, s.Reg, a, n);
				case 5:
					if (a >= 16 || (n != 0 && n != 0xFF00))
					{
						return Error(f, a >= 16 ? 2 : 3);
					}
					Coil(s, a, n != 0);
					return f[..6];
				case 6:
					s.Reg[a] = (ushort)n;
					Written(s, a, 1);
					return f[..6];
				case 0x10:
					if (n == 0 || f[6] != 2 * n)
					{
						return Error(f, 3);
					}
					Store(s.Reg, a, n, f, 7);
					Written(s, a, n);
					return f[..6];
				case 0x4C:  // special data read: sl 4C addr num id
					return n == 0 || n > 125 ? Error(f, 3) : Words(f, Area(s, f[6]), a, n);
				case 0x4D:  // special data write: sl 4D addr num id data...
					Store(Area(s, f[6]), a, n, f, 7);
					return f[..6];
				case 0x4E:  // CP command value
					s.CpTarget = BitConverter.ToSingle(f, 2);
					return new byte[] { f[0], 0x4E, 0 };
				case 0x4F:  // CP step (broadcast, no reply)
					if (s.CpTarget != null)
					{
						Move(s, s.CpTarget.Value);
					}
					return null;
				default:
					return Error(f, 1);
			}
		}

		private static byte[] Error(byte[] f, int code) => new byte[] { f[0], (byte)(f[1] | 0x80), (byte)code };

		private static byte[] Bits(byte[] f, uint bits, int n)
		{
			var o = new byte[3 + (n + 7) / 8];
			o[0] = f[0];
			o[1] = f[1];
			o[2] = (byte)(o.Length - 3);
			bits &= n == 32 ? uint.MaxValue : (1u << n) - 1;
			for (int i = 3; i < o.Length; i++, bits >>= 8)
			{
				o[i] = (byte)bits;
			}
			return o;
		}

		private static byte[] Words(byte[] f, ushort[] r, int a, int n)
		{
			var o = new byte[3 + 2 * n];
			o[0] = f[0];
			o[1] = f[1];
			o[2] = (byte)(2 * n);
			for (int i = 0; i < n; i++)
			{
				ushort v = r[(a + i) & 0xFFFF];
				o[3 + 2 * i] = (byte)v;
				o[4 + 2 * i] = (byte)(v >> 8);
			}
			return o;
		}

		private static void Store(ushort[] r, int a, int n, byte[] f, int pos)
		{
			for (int i = 0; i < n; i++)
			{
				r[(a + i) & 0xFFFF] = (ushort)(f[pos + 2 * i] | f[pos + 2 * i + 1] << 8);
			}
		}

		// ---- the motor ----
		private static void Move(Slave s, double target)
		{
			s.Position = target;
			s.Status = (s.Status | 2u) & ~4u;     // in-position on, busy off
		}

		/** @brief 指令コイル: 3 原点復帰, 10 停止, 13 周波数特性サンプル, 14 異常リセット（他は保持のみ） */
		private void Coil(Slave s, int a, bool on)
		{
			SetBit(ref s.Coils, a, on);
			if (!on)
			{
				return;
			}
			switch (a)
			{
				case 3: Move(s, 0); break;
				case 10: s.Speed = 0; break;
				case 13: FreqSamples(s); break;
				case 14: s.Status &= ~0xF0u; break;
			}
		}

		/** @brief 2202 目標位置 → 位置, 2206 速度指令 → 速度 */
		private void Written(Slave s, int a, int n)
		{
			if (a <= 2202 && 2202 < a + n)
			{
				Move(s, Get(s.Reg, Main, 2202));
			}
			if (a <= 2206 && 2206 < a + n)
			{
				s.Speed = Get(s.Reg, Main, 2206);
			}
		}

		/** @brief モニタ 3200+2i ← 2060+i の選択値（1 位置, 3/4 速度, 0x15 状態, 他 0。0 は触らない） */
		private void Monitor(Slave s)
		{
			for (int i = 0; i < 8; i++)
			{
				int select = (int)Get(s.Reg, Main, 2060 + i);
				if (select == 0)
				{
					continue;
				}
				double v = select switch
				{
					1 => s.Position * 2 * Math.PI * Get(s.Reg, Main, 2210) / 360 + Get(s.Reg, Main, 3216),
					3 or 4 => s.Speed * 2 * Math.PI * Get(s.Reg, Main, 2015) * Get(s.Reg, Main, 2210) / 60,
					0x15 => s.Status,
					_ => 0
				};
				Put(s.Reg, Main, 3200 + 2 * i, v);
			}
		}

		/** @brief 周波数特性の共振：出力 = ωn²/(s²+2ζωn s+ωn²) × 入力（固有周波数 ResonanceHz, 減衰比 ResonanceZeta） */
		public double ResonanceHz = 150, ResonanceZeta = 0.1;

		/** @brief 特殊データ 10: 0 にデータ数 512, 1 に 0（成立）, 12 から 256 組の（入力, 出力）= 書かれたチャープとその共振応答 */
		private void FreqSamples(Slave s)
		{
			var r = Area(s, 10);
			double f0 = Get(r, 10, 4), dt = Get(r, 10, 5) * 0.00005, phase = Get(r, 10, 6) * Math.PI / 180, k = Get(r, 10, 8), amp = Get(r, 10, 10);
			double wn = 2 * Math.PI * ResonanceHz, y = 0, v = 0, h = dt / 20;
			double X(double t) => amp * Math.Sin(2 * Math.PI * (f0 * t + k * t * t / 2) + phase);
			Put(r, 10, 1, 0);
			Put(r, 10, 0, 512);
			for (int i = 0; i < 256; i++)
			{
				Put(r, 10, 12 + 4 * i, X(i * dt));
				Put(r, 10, 14 + 4 * i, y);
				for (int j = 0; j < 20; j++)    // 次のサンプルまで半陰的オイラーで積分
				{
					v += (wn * wn * (X(i * dt + j * h) - y) - 2 * ResonanceZeta * wn * v) * h;
					y += v * h;
				}
			}
		}
	}
}
