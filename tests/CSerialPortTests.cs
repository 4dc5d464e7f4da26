/*
 * Drives two CSerialPort instances over a connected pair of serial devices, writing on one end and
 * reading on the other. It sends bytes, chars, lines and marker-delimited text, then checks
 * timeouts, argument checks and closed-port behaviour. The constructor opens both ends and empties
 * B's input before each test, and Dispose closes them. Reads may return fewer items than asked, so
 * multi-item reads loop up to ten times, advancing the offset by what arrived.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using Xunit;

namespace SystemCore.Tests
{
    /// <summary>
    /// Both ends of the null-modem cable that test.sh starts (stubs/serial), named by SERIAL_PORT_A
    /// and SERIAL_PORT_B.
    /// </summary>
    public class CSerialPortTests : IDisposable
    {
        /// <summary>
        /// Both names come from the environment; the constructor fails the test at once if A's is
        /// missing.
        /// </summary>
        private static readonly string nameA = Environment.GetEnvironmentVariable("SERIAL_PORT_A");
        private static readonly string nameB = Environment.GetEnvironmentVariable("SERIAL_PORT_B");
        private readonly CSerialPort a = new CSerialPort();
        private readonly CSerialPort b = new CSerialPort();

        public CSerialPortTests()
        {
            Assert.False(string.IsNullOrEmpty(nameA), "Run the tests through test.sh, which starts the serial cable.");
            Assert.True(a.Open(nameA, 115200, 4096, 2000, 2048, 2000));
            Assert.True(b.Open(nameB, 115200, 4096, 2000, 2048, 2000, Parity.None, 8, StopBits.One, Handshake.None));
            // Drops anything an earlier test left in B's input, so each test starts reading from
            // nothing.
            b.DiscardInBuffer();
        }

        public void Dispose()
        {
            a.Dispose();
            b.Dispose();
        }

        [Fact]
        public void BytesAndCharsCrossTheCable()
        {
            Assert.True(a.IsOpen);
            Assert.Equal(nameA, a.PortName);

            // Only the middle three bytes 1, 2 and 3 are sent, not the 9s; with the single 4 after
            // them B should get 1, 2, 3, 4.
            Assert.True(a.Write(new byte[] { 9, 1, 2, 3, 9 }, 1, 3));
            Assert.True(a.Write((byte)4));
            var bytes = new byte[8];
            int read = 0;
            // Each read starts at the count already received and asks for the rest of the 8-byte
            // buffer, stopping after 4 bytes or ten tries.
            for (int tries = 0; tries < 10 && read < 4; tries++)
                read += b.Read(bytes, read, 8 - read, 1000);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, bytes.Take(4));

            Assert.True(a.Write(new byte[] { 5, 6 }));
            // ReadByte with only a timeout returns one byte as an int; with a count it returns an
            // array.
            Assert.Equal(5, b.ReadByte(1000));
            Assert.Equal(new byte[] { 6 }, b.ReadByte(1, 1000));

            Assert.True(b.Write("xy".ToCharArray()));
            Assert.True(b.Write('z'));
            var chars = new char[3];
            read = 0;
            for (int tries = 0; tries < 10 && read < 3; tries++)
                read += a.Read(chars, read, 3 - read, 1000);
            Assert.Equal("xyz", new string(chars));

            // Only q and r are sent, from index 1 for 2 chars.
            Assert.True(b.Write(new[] { 'p', 'q', 'r' }, 1, 2));
            Assert.Equal('q', a.ReadChar(1000));
            Assert.Equal(new[] { 'r' }, a.ReadChar(1, 1000));
        }

        [Fact]
        public void TextLinesAndMarkersCrossTheCable()
        {
            Assert.True(a.WriteLine("first line"));
            Assert.Equal("first line", b.ReadLine(1000));
            Assert.True(a.Write("key=value;rest"));
            // ReadTo returns the text before the marker and consumes the marker, leaving "rest".
            Assert.Equal("key=value", b.ReadTo(";", 1000));
            // The pause lets the rest arrive, since ReadExisting returns only what is already
            // buffered.
            System.Threading.Thread.Sleep(100);
            Assert.Equal("rest", b.ReadExisting());

            // A read with nothing sent times out to its empty value.
            Assert.Equal(0, b.Read(new byte[4], 0, 4, 200));
            // On timeout single byte and char reads give -1, arrays, lines and ReadTo give null,
            // and counted reads give 0.
            Assert.Equal(-1, b.ReadByte(200));
            Assert.Equal(-1, b.ReadChar(200));
            Assert.Null(b.ReadByte(2, 200));
            Assert.Null(b.ReadLine(200));
            Assert.Null(b.ReadTo(";", 200));

            // Text sent and then discarded at B leaves nothing to read.
            Assert.True(a.Write("dropped"));
            System.Threading.Thread.Sleep(100);
            b.DiscardInBuffer();
            b.DiscardOutBuffer();
            Assert.Equal(-1, b.ReadByte(200));
        }

        /// <summary>Shows the port underneath, as a derived class sees it.</summary>
        private class PortView : CSerialPort
        {
            /// <summary>
            /// Port is the underlying SerialPort that CSerialPort exposes to derived classes.
            /// </summary>
            public SerialPort Inner { get { return Port; } }
        }

        [Fact]
        public void PerCallTimeoutsLastOneCallOnly()
        {
            // B is closed first so the view can open the same device.
            b.Dispose();
            using (var view = new PortView())
            {
                Assert.True(view.Open(nameB));
                // After a read with a 200 ms timeout the port reports InfiniteTimeout again, as
                // after the short Open, so the timeout held for that call only; the write below
                // behaves the same.
                Assert.Equal(-1, view.ReadByte(200));
                Assert.Equal(SerialPort.InfiniteTimeout, view.Inner.ReadTimeout);
                Assert.True(view.Write("x", 200));
                Assert.Equal(SerialPort.InfiniteTimeout, view.Inner.WriteTimeout);
                // The x written through the view still reaches A.
                Assert.Equal('x', a.ReadChar(1000));
            }
        }

        [Fact]
        public void InvalidArgumentsAndClosedPortsAreRefused()
        {
            LogCapture.Take();
            // A null buffer, an offset at the end, an offset plus count past the length (2 + 3 >
            // 4) and a negative offset all read nothing.
            Assert.Equal(0, a.Read((byte[])null, 0, 1));
            Assert.Equal(0, a.Read(new byte[4], 4, 1));
            Assert.Equal(0, a.Read(new byte[4], 2, 3));
            Assert.Equal(0, a.Read(new char[4], -1, 1));
            // An empty array or a zero count is not written.
            Assert.False(a.Write(new byte[0]));
            Assert.False(a.Write(new char[2], 0, 0));
            // A count of 0 gives null.
            Assert.Null(a.ReadByte(0, 100));
            Assert.Null(a.ReadChar(0, 100));
            Assert.True(LogCapture.TookError());

            // After Disconnect the name is empty and every call refuses, giving false, -1 or null.
            a.Disconnect();
            Assert.False(a.IsOpen);
            Assert.Equal(string.Empty, a.PortName);
            Assert.False(a.Write("x"));
            Assert.False(a.WriteLine("x"));
            Assert.Equal(-1, a.ReadByte());
            Assert.Null(a.ReadExisting());
            // Dispose leaves B closed as well.
            b.Dispose();
            Assert.False(b.IsOpen);

            // An empty name or a device that does not exist fails to open, and A stays closed.
            Assert.False(a.Open(""));
            Assert.False(a.Open(nameA + ".missing"));
            Assert.False(a.IsOpen);
            Assert.True(LogCapture.TookError());
        }

        [Fact]
        public void EnumeratesTheSystemsSerialDevices()
        {
            string[] system = SerialPort.GetPortNames();
            // The result equals SerialPort.GetPortNames, except that no ports gives null rather
            // than an empty array.
            string[] ports = CSerialPort.EnumeratePorts();
            if (system.Length == 0)
                Assert.Null(ports);
            else
                Assert.Equal(system, ports);
        }
    }
}
