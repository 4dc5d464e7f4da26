/*
 * Wraps a System.IO.Ports.SerialPort so callers get logged reads and writes that report failure as
 * 0, -1, null or false instead of throwing. Open configures and opens the port, subscribes
 * forwarding handlers for whichever events the caller supplied, and on success stores a closure
 * that repeats that exact Open call. Each read and write checks IsOpen, swaps in a per-call
 * timeout, and tries the operation at most twice; an I/O or access exception goes through
 * CheckExceptionAndReopen, which may sleep and run that closure to replace the port before the
 * second try. Open and reopening both start with Disconnect, so at most one SerialPort is held at
 * a time, and a failed Open leaves none. All methods share the one serialPort field.
 */
using System;
using System.IO.Ports;

namespace SystemCore
{
	// =========================================================================

	/// <summary>
	// CSerialPort Class
	/// </summary>
	public class CSerialPort : IDisposable
	{
		/// <summary>
		/// 串口/端口引用
		/// </summary>
		private SerialPort serialPort = null;

		/// <summary>
		/// 默认的数据到达事件处理
		/// </summary>
		private SerialDataReceivedEventHandler onDataReceived = null;

		/// <summary>
		/// 默认的错误代码到达事件处理
		/// </summary>
		private SerialErrorReceivedEventHandler onErrorReceived = null;

		/// <summary>
		/// 默认的pin状态改变事件处理
		/// </summary>
		private SerialPinChangedEventHandler onPinChanged = null;

		/// <summary>
		/// 以最近一次成功打开的设置重新打开
		/// </summary>
		private Func<bool> reopen = null;

		/// <summary>
		/// 构造
		/// </summary>
		public CSerialPort()
		{
			// Only ReopenInterval gets a default here; MaxReopenCount stays 0, so unless a caller
			// sets it, Reopen makes no attempt and an I/O error ends the read or write call at
			// once.
			ReopenInterval = 1000;
		}

		// -------------------------------------------------------------------------

		/// <summary>
		/// 枚举串口端口
		/// </summary>
		/// <returns></returns>
		public static string[] EnumeratePorts()
		{
			// Returns null rather than an empty array both when no ports exist and when
			// enumeration throws, so callers need only test for null.
			try
			{
				string[] serialPortNames = SerialPort.GetPortNames();
				if (serialPortNames == null || serialPortNames.Length < 1)
					return null;
				CLog.Trace("Get serial port: {0}.", serialPortNames.Length);
				return serialPortNames;
			}
			catch (Exception e)
			{
				CLog.Error("Enumerate serial port failed.", e);
				return null;
			}
		}

		/// <summary>
		/// 打开时的最大尝试次数
		/// </summary>
		public uint MaxReopenCount { get; set; }

		/// <summary>
		/// 是否打开
		/// </summary>
		public bool IsOpen
		{
			// Any exception from the underlying port is read as closed, so this getter never
			// throws; every read, write and discard method uses it as its first gate.
			get
			{
				if (serialPort == null)
					return false;
				try
				{ return serialPort.IsOpen; }
				catch { return false; }
			}
		}

		/// <summary>
		/// 端口名称
		/// </summary>
		public string PortName
		{
			get
			{
				// An empty name stands for no port here.
				if (serialPort == null)
					return string.Empty;
				// A port object that throws on access also yields the empty name rather than an
				// exception.
				try
				{ return serialPort.PortName; }
				catch { return string.Empty; }
			}
		}

		/// <summary>
		/// 端口引用
		/// </summary>
		protected SerialPort Port { get { return serialPort; } }
		
		// -------------------------------------------------------------------------

		/// <summary>
		/// 打开
		/// </summary>
		/// <param name="portName">端口名</param>
		/// <param name="baudRate">串行波特率</param>
		/// <param name="readBufferSize">获取读取缓冲区的大小，缓冲区大小（以字节为单位）</param>
		/// <param name="readTimeout">获取读取操作未完成时发生超时之前的毫秒数</param>
		/// <param name="writeBufferSize">获取写入缓冲区的大小(以字节为单位)</param>
		/// <param name="writeTimeout">获取写入操作未完成时发生超时之前的毫秒数</param>
		/// <param name="parity">获取或设置奇偶位检查协议</param>
		/// <param name="dataBits">获取或设置每个字节的标准数据位长度</param>
		/// <param name="stopBits">获取或设置每个字节的标准停止位数。</param>
		/// <param name="handshake">获取或设置串行端口的数据流控制协议。</param>
		/// <param name="receivedBytesThreshold">获取或设置在 DataReceived 事件发生之前内部输入缓冲区中的字节数。</param>
		/// <param name="dataReceived">数据到达事件处理</param>
		/// <param name="errorReceived">错误代码到达事件处理</param>
		/// <param name="pinChanged">pin状态改变事件处理</param>
		/// <returns></returns>
		public bool Open(string portName, int baudRate = 9600,
			int readBufferSize = 4096, int readTimeout = SerialPort.InfiniteTimeout,
			int writeBufferSize = 2048, int writeTimeout = SerialPort.InfiniteTimeout,
			Parity parity = Parity.None, int dataBits = 8, StopBits stopBits = StopBits.One, Handshake handshake = Handshake.None, int receivedBytesThreshold = 1,
			SerialDataReceivedEventHandler dataReceived = null,
			SerialErrorReceivedEventHandler errorReceived = null,
			SerialPinChangedEventHandler pinChanged = null)
		{
			// Releases any port from an earlier Open, so calling Open again replaces the port
			// rather than leaking it. A reopen also comes through here, which disposes the failed
			// port before its successor is built.
			Disconnect();

			// Checked after Disconnect, so a bad name still leaves the object with no port and
			// IsOpen false.
			if (string.IsNullOrEmpty(portName))
			{
				CLog.Error("Invalid serial port name for Open().");
				return false;
			}

			// Any setter below, or Open itself, can throw on an invalid value or a busy port; the
			// catch logs every setting and the method then disposes the half-built port.
			try
			{
				// 定义串口
				serialPort = new SerialPort();
				serialPort.PortName = portName;
				serialPort.BaudRate = baudRate;
				// 读取缓冲区的大小，缓冲区大小（以字节为单位）。
				if (readBufferSize > 0)
					serialPort.ReadBufferSize = readBufferSize;
				// 获取读取操作未完成时发生超时之前的毫秒数
				if (readTimeout > 0)
					serialPort.ReadTimeout = readTimeout;
				// 获取写入缓冲区的大小(以字节为单位)
				if (writeBufferSize > 0)
					serialPort.WriteBufferSize = writeBufferSize;
				// 获取写入操作未完成时发生超时之前的毫秒数
				if (writeTimeout > 0)
					serialPort.WriteTimeout = writeTimeout;
				// 获取或设置奇偶位检查协议
				serialPort.Parity = parity;
				// 获取或设置每个字节的标准数据位长度
				serialPort.DataBits = dataBits;
				// 获取或设置每个字节的标准停止位数
				serialPort.StopBits = stopBits;
				// 获取或设置串行端口的数据流控制协议
				serialPort.Handshake = handshake;
				// 获取或设置在 DataReceived 事件发生之前内部输入缓冲区中的字节数，默认值 1 时不设置
				if (receivedBytesThreshold != 1)
					serialPort.ReceivedBytesThreshold = receivedBytesThreshold;

				// 默认的数据到达事件处理
				onDataReceived = dataReceived;
				// 默认的错误代码到达事件处理
				onErrorReceived = errorReceived;
				// 默认的pin状态改变事件处理
				onPinChanged = pinChanged;

				// 数据到达事件处理
				if (onDataReceived != null)
					serialPort.DataReceived += OnDataReceived;
				// 默认的错误代码到达事件处理
				if (onErrorReceived != null)
					serialPort.ErrorReceived += OnErrorReceived;
				// 默认的pin状态改变事件处理
				if (onPinChanged != null)
					serialPort.PinChanged += OnPinChanged;
				
				// 打开串口
				serialPort.Open();

				// SerialPort.Open throws when it cannot open, so this else branch covers only a
				// port that opened without error yet reports closed; both failure routes fall
				// through to Disconnect.
				if (serialPort.IsOpen)
				{
					CLog.Info("Open serial port {0}: BaudRate={1}, " +
						"ReadBufferSize={2}, ReadTimeout={3}, " +
						"WriteBufferSize={4}, WriteTimeout={5}, " +
						"Parity={6}, DataBits={7}, StopBits={8}, Handshake={9}, " +
						"ReceivedBytesThreshold={10}, DataReceived={11}, ErrorReceived={12}, PinChanged={13}.",
						portName, baudRate,
						readBufferSize, readTimeout,
						writeBufferSize, writeTimeout,
						parity, dataBits, stopBits, handshake,
						receivedBytesThreshold, dataReceived, errorReceived, pinChanged);
					// Reopen opens the port again with these same settings and handlers.
					reopen = () => Open(portName, baudRate, readBufferSize, readTimeout, writeBufferSize, writeTimeout,
						parity, dataBits, stopBits, handshake, receivedBytesThreshold, dataReceived, errorReceived, pinChanged);
					// Only this path returns true. The reopen closure is replaced on each success
					// and left unchanged on failure, so it always repeats the last Open that
					// worked.
					return true;
				}
				else
					CLog.Error("Open serial port {0} failed: BaudRate={1}, " +
						"ReadBufferSize={2}, ReadTimeout={3}, " +
						"WriteBufferSize={4}, WriteTimeout={5}, " +
						"Parity={6}, DataBits={7}, StopBits={8}, Handshake={9}, " +
						"ReceivedBytesThreshold={10}, DataReceived={11}, ErrorReceived={12}, PinChanged={13}.",
						portName, baudRate,
						readBufferSize, readTimeout,
						writeBufferSize, writeTimeout,
						parity, dataBits, stopBits, handshake,
						receivedBytesThreshold, dataReceived, errorReceived, pinChanged);
			}
			catch (Exception e)
			{
				CLog.Error("Open serial port {0} failed: BaudRate={1}, " +
					"ReadBufferSize={2}, ReadTimeout={3}, " +
					"WriteBufferSize={4}, WriteTimeout={5}, " +
					"Parity={6}, DataBits={7}, StopBits={8}, Handshake={9}, " +
					"ReceivedBytesThreshold={10}, DataReceived={11}, ErrorReceived={12}, PinChanged={13}.",
					e, portName, baudRate,
					readBufferSize, readTimeout,
					writeBufferSize, writeTimeout,
					parity, dataBits, stopBits, handshake,
					receivedBytesThreshold, dataReceived, errorReceived, pinChanged);
			}

			// Reached on every failure, exception or not, so serialPort is null afterward and
			// IsOpen reports false; the reopen closure keeps the previous good settings.
			Disconnect();
			
			return false;
		}
		
		/// <summary>
		/// 侦查前的间距
		/// </summary>
		public uint ReopenInterval { get; set; }

		/// <summary>
		/// 重新打开
		/// </summary>
		/// <returns></returns>
		private bool Reopen()
		{
			// 已打开
			if (IsOpen)
				return true;

			// 反复侦查打开
			uint reopenCount;
			// With MaxReopenCount = 3 and ReopenInterval = 1000, a dead port costs at least 3
			// seconds before giving up. Each attempt calls Open with the name, settings and
			// handlers of the last successful Open.
			for (reopenCount = 0; reopenCount < MaxReopenCount; reopenCount++)
			{
				// 侦查前的间距
				System.Threading.Thread.Sleep((int)ReopenInterval);
				// 侦查打开
				if (reopen())
					return true;
			}

			// Reached when every attempt failed, or at once when MaxReopenCount is 0. A successful
			// attempt went through Open, which disposed the old SerialPort and put a new one in
			// serialPort, so a caller that retries afterward works on the new port.
			return false;
		}

		/// <summary>
		/// 检查异常和重新打开
		/// </summary>
		/// <param name="e">异常对象</param>
		/// <returns>是否终止，true终止，false继续</returns>
		private bool CheckExceptionAndReopen(Exception e)
		{
			// 超时异常
			if (e is TimeoutException)
				return true;
			// 端口断开
			else if (e is UnauthorizedAccessException || e is System.IO.IOException)
				return !Reopen();

			// Any other exception type ends the caller's loop without a reopen. A true result
			// means stop; false comes only from a reopen that succeeded, and tells the caller to
			// try once more.
			return true;
		}

		/// <summary>
		/// 释放
		/// </summary>
		public virtual void Dispose()
		{
			// Only the port is released; the handler fields and reopen closure stay set, so a
			// later Open can still reuse the object.
			Disconnect();
		}

		// -------------------------------------------------------------------------

		/// <summary>
		/// 断开
		/// </summary>
		public void Disconnect()
		{
			// With no port this returns at once, so Open and Dispose may call it in any state.
			if (serialPort == null)
				return;

			// Read before the port is disposed so both log lines below can still name it.
			string portName = PortName;
			// Forwarders are detached before Close, whether or not Open attached them; removing a
			// delegate that was never added does nothing.
			try
			{
				// 默认的pin状态改变事件处理
				serialPort.PinChanged -= OnPinChanged;
				// 默认的错误代码到达事件处理
				serialPort.ErrorReceived -= OnErrorReceived;
				// 数据到达事件处理
				serialPort.DataReceived -= OnDataReceived;

				// 关闭
				if (serialPort.IsOpen)
				{
					serialPort.Close();
					CLog.Info("Close serial port {0}.", portName);
				}

				// 释放
				serialPort.Dispose();
				CLog.Info("Dispose serial port {0}.", portName);
			}
			catch (Exception e)
			{ CLog.Error("Dispose serial port {0} failed.", e, portName); }

			// Cleared even when Close or Dispose threw, so the object never keeps a half-released
			// port and IsOpen turns false.
			serialPort = null;
		}

		// -------------------------------------------------------------------------

		/// <summary>
		/// 设置新的读取超时
		/// </summary>
		/// <param name="timeout">超时时间</param>
		/// <returns>原来的读取超时</returns>
		private int SetNewReadTimeout(int timeout)
		{
			// This returns the timeout in force before the call, so it can be put back later. A
			// positive timeout replaces it; zero or a negative value keeps the port's own timeout.
			// It returns int.MinValue when the property cannot be read, since -1 is the infinite
			// timeout.
			try
			{
				int oldReadTimeout = serialPort.ReadTimeout;
				if (timeout > 0)
					serialPort.ReadTimeout = timeout;
				return oldReadTimeout;
			}
			catch (Exception e)
			{
				CLog.Error("Set new read timeout failed: {0}.", e, timeout);
				return int.MinValue;
			}
		}

		/// <summary>
		/// 恢复原来的读取超时
		/// </summary>
		/// <param name="oldTimeout">原来的读取超时</param>
		/// <param name="timeout">超时时间</param>
		private void SetOldReadTimeout(int oldTimeout, int timeout)
		{
			// Skips the restore when the old value is unknown, or when timeout < 1 because
			// SetNewReadTimeout changed nothing then. Example: timeout 500 over a port timeout of
			// -1 sets 500 for the call and puts -1 back here.
			if (oldTimeout == int.MinValue || timeout < 1)
				return;
			try
			{ serialPort.ReadTimeout = oldTimeout; }
			catch (Exception e)
			{ CLog.Error("Set old read timeout failed: {0}.", e, oldTimeout); }
		}

		// -------------------------------------------------------------------------

		#region 读取

		/// <summary>
		/// 1、读取字节数据
		/// </summary>
		/// <param name="buffer">字节数据缓冲区</param>
		/// <param name="offset">从哪个缓冲区位置offset开始写入</param>
		/// <param name="count">写入多少个字节</param>
		/// <param name="timeout">超时(ms)，-1采用默认超时</param>
		/// <returns>实际读取的字节数</returns>
		public int Read(byte[] buffer, int offset, int count, int timeout = SerialPort.InfiniteTimeout)
		{
			// Taken once so every log line of this call names the same port.
			string portName = PortName;

			// Rejects null, an empty buffer, and ranges past the end. Example: a 10-byte buffer
			// with offset 8 allows count 1 or 2; count 3 fails because 3 > 10 - 8.
			if (buffer == null || offset < 0 || offset >= buffer.Length || count < 1 || count > buffer.Length - offset)
			{
				CLog.Error("Invalid buffer={0}, offset={1}, count={2} when serial port {3} for reading bytes.", buffer, offset, count, portName);
				return 0;
			}
			// Checked after validation, so a bad range is reported even on a closed port. Nothing
			// here reopens a port that is already closed; reopening starts only from an exception
			// below.
			if (!IsOpen)
			{
				CLog.Error("Open serial port {0} first when buffer={1}, offset={2}, count={3} for reading bytes.", portName, buffer, offset, count);
				return 0;
			}

			// Keeps the timeout to restore; a timeout of -1 or 0 leaves the port's current read
			// timeout in force.
			int oldReadTimeout = SetNewReadTimeout(timeout);
			int reopenCount;
			// At most two attempts. A read that returns 0 without throwing also moves on to the
			// second attempt, and two such reads give 0.
			for (reopenCount = 0; reopenCount < 2; reopenCount++)
				try
				{
					int bytes = serialPort.Read(buffer, offset, count);
					if (bytes > 0)
					{
						SetOldReadTimeout(oldReadTimeout, timeout);
						CLog.Trace("Read bytes by serial port {0}: {1} bypes.", portName, bytes);
						return bytes;
					}
				}
				catch (Exception e)
				{
					// Trace with MaxReopenCount 2 and ReopenInterval 1000: the first read throws
					// IOException, Reopen sleeps 1000 ms, fails, sleeps again, succeeds, so
					// CheckExceptionAndReopen returns false and the loop retries. If the retry
					// throws, reopenCount is 1, so the loop breaks without another reopen.
					if (reopenCount > 0 || CheckExceptionAndReopen(e))
					{
						// A timeout ends the call without an error log; every other exception that
						// stops the loop is logged.
						if (!(e is TimeoutException))
							CLog.Error("Read bytes failed by serial port {0}.", e, portName);
						break;
					}
				}
			// After a reopen this writes the saved timeout onto the new port, replacing the
			// readTimeout that Open gave it.
			SetOldReadTimeout(oldReadTimeout, timeout);
			return 0;
		}

		/// <summary>
		/// 1、读取字符数据
		/// </summary>
		/// <param name="buffer">字符数据缓冲区</param>
		/// <param name="offset">从哪个缓冲区位置offset开始写入</param>
		/// <param name="count">写入多少个字符</param>
		/// <param name="timeout">超时(ms)，-1采用默认超时</param>
		/// <returns>实际读取的字符数</returns>
		public int Read(char[] buffer, int offset, int count, int timeout = SerialPort.InfiniteTimeout)
		{
			// Same validation, two-attempt loop and timeout handling as the byte overload,
			// counting chars; the port's Encoding decides how received bytes become chars.
			string portName = PortName;

			if (buffer == null || offset < 0 || offset >= buffer.Length || count < 1 || count > buffer.Length - offset)
			{
				CLog.Error("Invalid buffer={0}, offset={1}, count={2} when serial port {3} for reading chars.", buffer, offset, count, portName);
				return 0;
			}
			if (!IsOpen)
			{
				CLog.Error("Open serial port {0} first when buffer={1}, offset={2}, count={3} for reading chars.", portName, buffer, offset, count);
				return 0;
			}

			int oldReadTimeout = SetNewReadTimeout(timeout);
			int reopenCount;
			for (reopenCount = 0; reopenCount < 2; reopenCount++)
				try
				{
					int chars = serialPort.Read(buffer, offset, count);
					if (chars > 0)
					{
						SetOldReadTimeout(oldReadTimeout, timeout);
						CLog.Trace("Read chars by serial port {0}: {1} chars.", portName, chars);
						return chars;
					}
				}
				catch (Exception e)
				{
					if (reopenCount > 0 || CheckExceptionAndReopen(e))
					{
						if (!(e is TimeoutException))
							CLog.Error("Read chars failed by serial port {0}.", e, portName);
						break;
					}
				}
			SetOldReadTimeout(oldReadTimeout, timeout);
			return 0;
		}

		/// <summary>
		/// 2、读取字节数据
		/// </summary>
		/// <param name="count">缓冲区大小</param>
		/// <param name="timeout">超时(ms)，-1采用默认超时</param>
		/// <returns>读取到的字节数据</returns>
		public byte[] ReadByte(int count, int timeout = SerialPort.InfiniteTimeout)
		{
			// A call with one int argument binds to ReadByte(int timeout) below, since C# prefers
			// the overload that needs no default filled in; this array form is reached only with
			// both arguments or a named count.
			string portName = PortName;

			if (count < 1)
			{
				CLog.Error("Invalid count={0} when serial port {1} for reading byte.", count, portName);
				return null;
			}

			byte[] buffer = new byte[count];
			int bytes = Read(buffer, 0, count, timeout);
			// Null covers a timeout, a failure, a closed port and zero bytes alike; an empty array
			// is never returned.
			if (bytes < 1)
				return null;
			// Trims to what arrived. Example: count 16 with 5 bytes read gives a 5-byte array.
			Array.Resize(ref buffer, bytes);

			return buffer;
		}

		/// <summary>
		/// 3、读取字节数据
		/// </summary>
		/// <param name="timeout">超时(ms)，-1采用默认超时</param>
		/// <returns>读取到的字节数据</returns>
		public int ReadByte(int timeout = SerialPort.InfiniteTimeout)
		{
			string portName = PortName;
			if (!IsOpen)
			{
				CLog.Error("Open serial port {0} first for reading byte.", portName);
				// A closed port returns -1, as a read failure does, so it is never taken for a
				// zero byte.
				return -1;
			}

			int oldReadTimeout = SetNewReadTimeout(timeout);
			int reopenCount;
			for (reopenCount = 0; reopenCount < 2; reopenCount++)
				try
				{
					// The value is returned as read with no zero-length case, so unless it throws,
					// the first attempt decides the call; -1 from this method means no byte.
					int value = serialPort.ReadByte();
					SetOldReadTimeout(oldReadTimeout, timeout);
					CLog.Trace("Read byte by serial port {0}: {1}.", portName, value);
					return value;
				}
				catch (Exception e)
				{
					if (reopenCount > 0 || CheckExceptionAndReopen(e))
					{
						if (!(e is TimeoutException))
							CLog.Error("Read byte failed by serial port {0}.", e, portName);
						break;
					}
				}
			SetOldReadTimeout(oldReadTimeout, timeout);
			return -1;
		}

		/// <summary>
		/// 2、读取字符数据
		/// </summary>
		/// <param name="count">缓冲区大小</param>
		/// <param name="timeout">超时(ms)，-1采用默认超时</param>
		/// <returns>读取到的字符数据</returns>
		public char[] ReadChar(int count, int timeout = SerialPort.InfiniteTimeout)
		{
			// The same binding rule applies: ReadChar(n) with one argument reaches the single-char
			// overload with n as its timeout.
			string portName = PortName;

			if (count < 1)
			{
				CLog.Error("Invalid count={0} when serial port {1} for reading char.", count, portName);
				return null;
			}

			// Trimmed like ReadByte's array: count 8 with 3 chars read gives a 3-char array, and
			// nothing read gives null.
			char[] buffer = new char[count];
			int chars = Read(buffer, 0, count, timeout);
			if (chars < 1)
				return null;
			Array.Resize(ref buffer, chars);

			return buffer;
		}

		/// <summary>
		/// 3、读取字符数据
		/// </summary>
		/// <param name="timeout">超时(ms)，-1采用默认超时</param>
		/// <returns>读取到的字符数据</returns>
		public int ReadChar(int timeout = SerialPort.InfiniteTimeout)
		{
			string portName = PortName;
			if (!IsOpen)
			{
				CLog.Error("Open serial port {0} first for reading char.", portName);
				// As with ReadByte, a closed port yields -1, as a failed read does.
				return -1;
			}

			int oldReadTimeout = SetNewReadTimeout(timeout);
			int reopenCount;
			for (reopenCount = 0; reopenCount < 2; reopenCount++)
				try
				{
					// The char comes back as an int, so callers cast it; -1 from this method means
					// no char was read.
					int value = serialPort.ReadChar();
					SetOldReadTimeout(oldReadTimeout, timeout);
					CLog.Trace("Read char by serial port {0}: {1}.", portName, value);
					return value;
				}
				catch (Exception e)
				{
					if (reopenCount > 0 || CheckExceptionAndReopen(e))
					{
						if (!(e is TimeoutException))
							CLog.Error("Read char failed by serial port {0}.", e, portName);
						break;
					}
				}
			SetOldReadTimeout(oldReadTimeout, timeout);
			return -1;
		}

		/// <summary>
		/// 对输入缓冲区的内容进行同步读取。
		/// </summary>
		/// <param name="timeout">超时(ms)，-1采用默认超时</param>
		/// <returns>读取到的内容</returns>
		public string ReadExisting(int timeout = SerialPort.InfiniteTimeout)
		{
			// Null means the port was closed or the read failed; a read that succeeded with
			// nothing buffered comes back as the empty string.
			string portName = PortName;
			if (!IsOpen)
			{
				CLog.Error("Open serial port {0} first for reading existing.", portName);
				return null;
			}

			int oldReadTimeout = SetNewReadTimeout(timeout);
			int reopenCount;
			for (reopenCount = 0; reopenCount < 2; reopenCount++)
				try
				{
					string text = serialPort.ReadExisting();
					SetOldReadTimeout(oldReadTimeout, timeout);
					CLog.Trace("Read existing by serial port {0}: {1}.", portName, text);
					return text ?? string.Empty;
				}
				catch (Exception e)
				{
					if (reopenCount > 0 || CheckExceptionAndReopen(e))
					{
						if (!(e is TimeoutException))
							CLog.Error("Read existing failed by serial port {0}.", e, portName);
						break;
					}
				}
			SetOldReadTimeout(oldReadTimeout, timeout);
			return null;
		}

		/// <summary>
		/// 将输入缓冲区的一行内容进行同步读取。
		/// </summary>
		/// <param name="timeout">超时(ms)，-1采用默认超时</param>
		/// <returns>读取到的内容</returns>
		public string ReadLine(int timeout = SerialPort.InfiniteTimeout)
		{
			// The line ends at the port's NewLine value, which is not part of the result; a
			// timeout before it arrives gives null.
			string portName = PortName;
			if (!IsOpen)
			{
				CLog.Error("Open serial port {0} first for reading line.", portName);
				return null;
			}

			int oldReadTimeout = SetNewReadTimeout(timeout);
			int reopenCount;
			for (reopenCount = 0; reopenCount < 2; reopenCount++)
				try
				{
					string text = serialPort.ReadLine();
					SetOldReadTimeout(oldReadTimeout, timeout);
					CLog.Trace("Read line by serial port {0}: {1}.", portName, text);
					return text ?? string.Empty;
				}
				catch (Exception e)
				{
					if (reopenCount > 0 || CheckExceptionAndReopen(e))
					{
						if (!(e is TimeoutException))
							CLog.Error("Read line failed by serial port {0}.", e, portName);
						break;
					}
				}
			SetOldReadTimeout(oldReadTimeout, timeout);
			return null;
		}

		/// <summary>
		/// 将输入缓冲区的一行内容进行同步读取。
		/// </summary>
		/// <param name="value">要查找的字符</param>
		/// <param name="timeout">超时(ms)，-1采用默认超时</param>
		/// <returns>读取到的内容</returns>
		public string ReadTo(string value, int timeout = SerialPort.InfiniteTimeout)
		{
			// value goes straight to SerialPort.ReadTo; a null or empty value makes it throw an
			// ArgumentException, which stops the loop with an error log and a null result.
			string portName = PortName;
			if (!IsOpen)
			{
				CLog.Error("Open serial port {0} first for reading to value.", portName);
				return null;
			}

			int oldReadTimeout = SetNewReadTimeout(timeout);
			int reopenCount;
			for (reopenCount = 0; reopenCount < 2; reopenCount++)
				try
				{
					string text = serialPort.ReadTo(value);
					SetOldReadTimeout(oldReadTimeout, timeout);
					CLog.Trace("Read to value by serial port {0}: {1}.", portName, text);
					return text ?? string.Empty;
				}
				catch (Exception e)
				{
					if (reopenCount > 0 || CheckExceptionAndReopen(e))
					{
						if (!(e is TimeoutException))
							CLog.Error("Read to value failed by serial port {0}.", e, portName);
						break;
					}
				}
			SetOldReadTimeout(oldReadTimeout, timeout);
			return null;
		}

		#endregion

		#region 写入

		/// <summary>
		/// 设置新的写入超时
		/// </summary>
		/// <param name="timeout">超时时间</param>
		/// <returns>原来的写入超时</returns>
		private int SetNewWriteTimeout(int timeout)
		{
			// Mirrors SetNewReadTimeout for the write timeout: returns the old value, or
			// int.MinValue when it cannot be read, and changes it only for a positive timeout.
			try
			{
				int oldWriteTimeout = serialPort.WriteTimeout;
				if (timeout > 0)
					serialPort.WriteTimeout = timeout;
				return oldWriteTimeout;
			}
			catch (Exception e)
			{
				CLog.Error("Set new write timeout failed: {0}.", e, timeout);
				return int.MinValue;
			}
		}

		/// <summary>
		/// 恢复原来的写入超时
		/// </summary>
		/// <param name="oldTimeout">原来的写入超时</param>
		/// <param name="timeout">超时时间</param>
		private void SetOldWriteTimeout(int oldTimeout, int timeout)
		{
			// Same rule as SetOldReadTimeout: no restore when nothing was changed or the old value
			// is unknown.
			if (oldTimeout == int.MinValue || timeout < 1)
				return;
			try
			{ serialPort.WriteTimeout = oldTimeout; }
			catch (Exception e)
			{ CLog.Error("Set old write timeout failed: {0}.", e, oldTimeout); }
		}

		/// <summary>
		/// 1、写入字节数据
		/// </summary>
		/// <param name="buffer">字节数据缓冲区</param>
		/// <param name="offset">从哪个缓冲区位置offset开始读取</param>
		/// <param name="count">读取多少个字节</param>
		/// <param name="timeout">超时(ms)，-1采用默认超时</param>
		/// <returns>是否成功</returns>
		public bool Write(byte[] buffer, int offset, int count, int timeout = SerialPort.InfiniteTimeout)
		{
			// Same two-attempt pattern as Read, but success is simply the absence of an exception:
			// the whole range goes to the port in one call, and the trace logs count rather than a
			// measured number.
			string portName = PortName;

			// Same range rule as Read: a 4-byte buffer with offset 0 accepts count 1 to 4 only.
			if (buffer == null || offset < 0 || offset >= buffer.Length || count < 1 || count > buffer.Length - offset)
			{
				CLog.Error("Invalid buffer={0}, offset={1}, count={2} when serial port {3} for writing bytes.", buffer, offset, count, portName);
				return false;
			}
			if (!IsOpen)
			{
				CLog.Error("Open serial port {0} first when buffer={1}, offset={2}, count={3} for writing bytes.", portName, buffer, offset, count);
				return false;
			}

			int oldWriteTimeout = SetNewWriteTimeout(timeout);
			int reopenCount;
			for (reopenCount = 0; reopenCount < 2; reopenCount++)
				try
				{
					serialPort.Write(buffer, offset, count);
					SetOldWriteTimeout(oldWriteTimeout, timeout);
					CLog.Trace("Write bytes by serial port {0}: {1} bytes.", portName, count);
					return true;
				}
				catch (Exception e)
				{
					if (reopenCount > 0 || CheckExceptionAndReopen(e))
					{
						if (!(e is TimeoutException))
							CLog.Error("Write bytes failed by serial port {0}.", e, portName);
						break;
					}
				}
			SetOldWriteTimeout(oldWriteTimeout, timeout);
			return false;
		}

		/// <summary>
		/// 2、写入字节数据
		/// </summary>
		/// <param name="buffer">字节数据缓冲区</param>
		/// <param name="timeout">超时(ms)，-1采用默认超时</param>
		/// <returns>是否成功</returns>
		public bool Write(byte[] buffer, int timeout = SerialPort.InfiniteTimeout)
		{
			// A null or empty array passes count 0, so the main overload rejects it and returns
			// false.
			return Write(buffer, 0, buffer == null ? 0 : buffer.Length, timeout);
		}

		/// <summary>
		/// 3、写入字节数据
		/// </summary>
		/// <param name="data">字节数据</param>
		/// <param name="timeout">超时(ms)，-1采用默认超时</param>
		/// <returns>是否成功</returns>
		public bool Write(byte data, int timeout = SerialPort.InfiniteTimeout)
		{
			// Wraps the byte in a one-element array, which always passes the range check.
			return Write(new byte[] { data }, 0, 1, timeout);
		}

		/// <summary>
		/// 1、写入字符数据
		/// </summary>
		/// <param name="buffer">字符数据缓冲区</param>
		/// <param name="offset">从哪个缓冲区位置offset开始读取</param>
		/// <param name="count">读取多少个字符</param>
		/// <param name="timeout">超时(ms)，-1采用默认超时</param>
		/// <returns>是否成功</returns>
		public bool Write(char[] buffer, int offset, int count, int timeout = SerialPort.InfiniteTimeout)
		{
			// Char counterpart of the byte Write, with the same checks and retry; the port's
			// Encoding turns the chars into bytes.
			string portName = PortName;

			if (buffer == null || offset < 0 || offset >= buffer.Length || count < 1 || count > buffer.Length - offset)
			{
				CLog.Error("Invalid buffer={0}, offset={1}, count={2} when serial port {3} for writing chars.", buffer, offset, count, portName);
				return false;
			}
			if (!IsOpen)
			{
				CLog.Error("Open serial port {0} first when buffer={1}, offset={2}, count={3} for writing chars.", portName, buffer, offset, count);
				return false;
			}

			int oldWriteTimeout = SetNewWriteTimeout(timeout);
			int reopenCount;
			for (reopenCount = 0; reopenCount < 2; reopenCount++)
				try
				{
					serialPort.Write(buffer, offset, count);
					SetOldWriteTimeout(oldWriteTimeout, timeout);
					CLog.Trace("Write chars by serial port {0}: {1} chars.", portName, count);
					return true;
				}
				catch (Exception e)
				{
					if (reopenCount > 0 || CheckExceptionAndReopen(e))
					{
						if (!(e is TimeoutException))
							CLog.Error("Write chars failed by serial port {0}.", e, portName);
						break;
					}
				}
			SetOldWriteTimeout(oldWriteTimeout, timeout);
			return false;
		}

		/// <summary>
		/// 2、写入字符数据
		/// </summary>
		/// <param name="buffer">字符数据缓冲区</param>
		/// <param name="timeout">超时(ms)，-1采用默认超时</param>
		/// <returns>是否成功</returns>
		public bool Write(char[] buffer, int timeout = SerialPort.InfiniteTimeout)
		{
			return Write(buffer, 0, buffer == null ? 0 : buffer.Length, timeout);
		}

		/// <summary>
		/// 3、写入字符数据
		/// </summary>
		/// <param name="data">字符数据</param>
		/// <param name="timeout">超时(ms)，-1采用默认超时</param>
		/// <returns>是否成功</returns>
		public bool Write(char data, int timeout = SerialPort.InfiniteTimeout)
		{
			// Wraps the char in a one-element array, which always passes the range check.
			return Write(new char[] { data }, 0, 1, timeout);
		}

		/// <summary>
		/// 1、写入字符文本
		/// </summary>
		/// <param name="text">写的文本</param>
		/// <param name="timeout">超时(ms)，-1采用默认超时</param>
		/// <returns>是否成功</returns>
		public bool Write(string text, int timeout = SerialPort.InfiniteTimeout)
		{
			// No argument check here: a null text makes SerialPort.Write throw
			// ArgumentNullException, which stops the loop with an error log and false; an empty
			// string is passed on as is.
			string portName = PortName;
			if (!IsOpen)
			{
				CLog.Error("Open serial port {0} first for writing text.", portName);
				return false;
			}

			int oldWriteTimeout = SetNewWriteTimeout(timeout);
			int reopenCount;
			for (reopenCount = 0; reopenCount < 2; reopenCount++)
				try
				{
					serialPort.Write(text);
					SetOldWriteTimeout(oldWriteTimeout, timeout);
					CLog.Trace("Write text by serial port {0}.", portName);
					return true;
				}
				catch (Exception e)
				{
					if (reopenCount > 0 || CheckExceptionAndReopen(e))
					{
						if (!(e is TimeoutException))
							CLog.Error("Write text failed by serial port {0}.", e, portName);
						break;
					}
				}
			SetOldWriteTimeout(oldWriteTimeout, timeout);
			return false;
		}

		/// <summary>
		/// 2、写入字符文本
		/// </summary>
		/// <param name="text">写的文本</param>
		/// <param name="timeout">超时(ms)，-1采用默认超时</param>
		/// <returns>是否成功</returns>
		public bool WriteLine(string text, int timeout = SerialPort.InfiniteTimeout)
		{
			string portName = PortName;
			if (!IsOpen)
			{
				CLog.Error("Open serial port {0} first for writing line text.", portName);
				return false;
			}

			int oldWriteTimeout = SetNewWriteTimeout(timeout);
			int reopenCount;
			for (reopenCount = 0; reopenCount < 2; reopenCount++)
				try
				{
					// The port's NewLine value is sent after text.
					serialPort.WriteLine(text);
					SetOldWriteTimeout(oldWriteTimeout, timeout);
					CLog.Trace("Write line text by serial port {0}.", portName);
					return true;
				}
				catch (Exception e)
				{
					if (reopenCount > 0 || CheckExceptionAndReopen(e))
					{
						if (!(e is TimeoutException))
							CLog.Error("Write line text failed by serial port {0}.", e, portName);
						break;
					}
				}
			SetOldWriteTimeout(oldWriteTimeout, timeout);
			return false;
		}

		#endregion

		#region 缓冲区

		/// <summary>
		/// 丢弃来自串行驱动程序的接收缓冲区的数据
		/// </summary>
		public void DiscardInBuffer()
		{
			// Unlike reads and writes, an exception here is only logged: there is no reopen and no
			// result to report failure.
			string portName = PortName;
			if (!IsOpen)
			{
				CLog.Error("Open serial port {0} first in DiscardInBuffer().", portName);
				return;
			}

			try
			{
				serialPort.DiscardInBuffer();
				CLog.Trace("Discard in buffer by serial port {0}.", portName);
			}
			catch (Exception e)
			{ CLog.Error("Discard in buffer failed by serial port {0}.", e, portName); }
		}

		/// <summary>
		/// 丢弃来自串行驱动程序的传输缓冲区的数据
		/// </summary>
		public void DiscardOutBuffer()
		{
			// Same handling as DiscardInBuffer, for the transmit side.
			string portName = PortName;
			if (!IsOpen)
			{
				CLog.Error("Open serial port {0} first in DiscardOutBuffer().", portName);
				return;
			}

			try
			{
				serialPort.DiscardOutBuffer();
				CLog.Trace("Discard out buffer by serial port {0}.", portName);
			}
			catch (Exception e)
			{ CLog.Error("Discard out buffer failed by serial port {0}.", e, portName); }
		}

		#endregion

		#region 事件处理

		/// <summary>
		/// 数据到达事件处理
		/// </summary>
		/// <param name="sender">触发对象</param>
		/// <param name="e">事件参数</param>
		public void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			// Open subscribes this only when a data handler was given; SerialPort raises the event
			// on a secondary thread, so the caller's handler runs there too, and sender is the
			// SerialPort, not this wrapper.
			string portName = PortName;
			CLog.Trace("Trigger OnDataReceived({0}) by serial port {1}.", e.EventType, portName);

			// The check also covers direct calls, since this method is public.
			if (onDataReceived != null)
			{
				// An exception thrown by the caller's handler leaves this method at once, skipping
				// the second trace.
				onDataReceived(sender, e);
				CLog.Trace("Trigger {0}({1}) by serial port {2}.", onDataReceived, e.EventType, portName);
			}
		}

		/// <summary>
		/// 错误代码到达事件处理
		/// </summary>
		/// <param name="sender">触发对象</param>
		/// <param name="e">事件参数</param>
		public void OnErrorReceived(object sender, SerialErrorReceivedEventArgs e)
		{
			// Forwards error events the same way as OnDataReceived, subscribed only when Open got
			// an error handler.
			string portName = PortName;
			CLog.Trace("Trigger OnErrorReceived({0}) by serial port {1}.", e.EventType, portName);

			if (onErrorReceived != null)
			{
				onErrorReceived(sender, e);
				CLog.Trace("Trigger {0}({1}) by serial port {2}.", onErrorReceived, e.EventType, portName);
			}
		}

		/// <summary>
		/// pin状态改变事件处理
		/// </summary>
		/// <param name="sender">触发对象</param>
		/// <param name="e">事件参数</param>
		public void OnPinChanged(object sender, SerialPinChangedEventArgs e)
		{
			// Forwards pin changes the same way as OnDataReceived, subscribed only when Open got a
			// pin handler.
			string portName = PortName;
			CLog.Trace("Trigger OnPinChanged({0}) by serial port {1}.", e.EventType, portName);

			if (onPinChanged != null)
			{
				onPinChanged(sender, e);
				CLog.Trace("Trigger {0}({1}) by serial port {2}.", onPinChanged, e.EventType, portName);
			}
		}

		#endregion
	}
}
