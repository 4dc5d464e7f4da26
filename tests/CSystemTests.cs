/*
 * Checks CNetwork, CProcess, CProgram and CThread on the live machine. Network answers are
 * compared with what NetworkInterface reports directly, the shell calls run real programs under
 * /bin, and the thread tests drive a real worker loop. Names are built from GUIDs, so runs do not
 * collide with other processes or instances.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SystemCore.Tests
{
    /// <summary>Network, processes, one instance per name and worker threads.</summary>
    public class CSystemTests
    {
        [Fact]
        public void RealNetworkAgreesWithTheAdapters()
        {
            // The first adapter that is up, not loopback and has an IPv4 address.
            var expected = NetworkInterface.GetAllNetworkInterfaces()
                .Where(a => a.OperationalStatus == OperationalStatus.Up && a.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Where(a => !(a.Description ?? "").ToLower().Contains("virtual"))
                .Select(a => new { Adapter = a, Address = a.GetIPProperties().UnicastAddresses.Select(u => u.Address).FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork) })
                .FirstOrDefault(a => a.Address != null);

            CNetwork.RealNetwork network = CNetwork.GetRealNetwork();
            // Without such an adapter, every getter must answer with null or an empty string
            // instead of throwing.
            if (expected == null)
            {
                Assert.Null(network);
                Assert.Equal(string.Empty, CNetwork.GetHost());
                Assert.Equal(string.Empty, CNetwork.GetMacAddress());
                return;
            }
            Assert.Equal(expected.Adapter.Id, network.NetworkInterface.Id);
            Assert.Equal(expected.Address, network.IPAddress);
            Assert.Equal(expected.Address, CNetwork.GetIPAddress());
            Assert.Equal(expected.Adapter.Id, CNetwork.GetNetworkInterface().Id);
            Assert.Equal(expected.Address.ToString(), CNetwork.GetHost());
            Assert.Equal(expected.Adapter.GetPhysicalAddress().ToString(), CNetwork.GetMacAddress());
        }

        [Fact]
        public void AddressTextToBytes()
        {
            Assert.Equal(new byte[] { 192, 168, 1, 20 }, CNetwork.GetIPAddressBytes(" 192.168.1.20 "));
            // IPv6 text yields the 16-byte form.
            Assert.Equal(16, CNetwork.GetIPAddressBytes("::1").Length);
            Assert.Null(CNetwork.GetIPAddressBytes("300.1.1.1"));
            Assert.Null(CNetwork.GetIPAddressBytes(null));

            byte[] mac = { 0x00, 0x11, 0x22, 0xAA, 0xBB, 0xCC };
            Assert.Equal(mac, CNetwork.GetMacAddressBytes("00-11-22-AA-BB-CC"));
            Assert.Equal(mac, CNetwork.GetMacAddressBytes("00:11:22:aa:bb:cc"));
            Assert.Equal(mac, CNetwork.GetMacAddressBytes("001122AABBCC"));
            // Per the asserts, a group that is not two hex digits becomes 0 instead of failing the
            // whole text. Text without separators is read in pairs, so the trailing C of "ABC" is
            // dropped, and a single "A" yields null.
            Assert.Equal(new byte[] { 0, 0x11, 0 }, CNetwork.GetMacAddressBytes("zz-11-123"));
            Assert.Equal(new byte[] { 0xAB }, CNetwork.GetMacAddressBytes("ABC"));
            Assert.Null(CNetwork.GetMacAddressBytes("A"));
            Assert.Null(CNetwork.GetMacAddressBytes("  "));
        }

        [Fact]
        public void ProgramOutputIsCaptured()
        {
            // The program's output is returned as written, including echo's trailing newline.
            Assert.Equal("hello world\n", CProcess.ExecuteShell("/bin/echo", "hello world"));
            string result;
            // The out overload returns a success flag; sh itself evaluates $((6*7)) to 42.
            Assert.True(CProcess.ExecuteShell("/bin/sh", "-c \"echo $((6*7))\"", out result));
            Assert.Equal("42\n", result);

            // A redirected input is closed, so a program that reads it to its end finishes.
            var reader = System.Threading.Tasks.Task.Run(() => CProcess.ExecuteShell("/bin/sh", "-c \"cat; echo done\"", true));
            Assert.True(reader.Wait(10000));
            Assert.Equal("done\n", reader.Result);

            LogCapture.Take();
            // A path inside a fresh test folder that was never created must fail, with an empty
            // result and an error in the log.
            Assert.False(CProcess.ExecuteShell(TestFolder.Create() + "missing", "", out result));
            Assert.Equal(string.Empty, result);
            Assert.True(LogCapture.TookError());
        }

        [Fact]
        public void KillShellEndsTheProcessOfThatName()
        {
            // A copy of sleep under a name of the test's own, short enough to be the process name.
            string name = "sc" + Guid.NewGuid().ToString("N").Substring(0, 10);
            string program = TestFolder.Create() + name;
            // Running a private copy of sleep means the name matches no other process on the
            // machine.
            File.Copy("/bin/sleep", program);

            // Named in other case, or as its file with the executable's extension.
            foreach (string given in new[] { program.ToUpper(), program + ".exe" })
                using (Process process = Process.Start(new ProcessStartInfo(program, "30") { UseShellExecute = false }))
                {
                    // The pause gives the process time to start before the kill.
                    Thread.Sleep(300);
                    Assert.False(process.HasExited);
                    Assert.True(CProcess.KillShell(given));
                    Assert.True(process.WaitForExit(5000));
                }
            // No process of that name is left: still true.
            Assert.True(CProcess.KillShell(name));
        }

        [Fact]
        public void OneInstancePerName()
        {
            // Mono shares named mutexes inside one process only, so both instances live here.
            string name = "SystemCore.Tests." + Guid.NewGuid().ToString("N");
            var first = new CProgram(name);
            // HasOneInstance is true when an instance of the name already exists: false for the
            // first, true for the second.
            Assert.False(first.HasOneInstance);
            Assert.Equal(name, first.InstanceName);
            using (var second = new CProgram(name))
                Assert.True(second.HasOneInstance);

            // Dispose releases the name and clears InstanceName, so the third instance finds none.
            first.Dispose();
            Assert.Equal(string.Empty, first.InstanceName);
            using (var third = new CProgram(name))
                Assert.False(third.HasOneInstance);
            // An empty name never reports an existing instance.
            Assert.False(new CProgram("").HasOneInstance);
        }

        [Fact]
        public void WorkerThreadStartsStopsAndJoins()
        {
            var worker = new CThread();
            // Before any Start, the thread id is -1 and the state is Unstarted.
            Assert.Equal(-1, worker.ManagedThreadId);
            Assert.Equal(System.Threading.ThreadState.Unstarted, worker.ThreadState);

            int loops = 0;
            // The loop polls IsRunning, so Stop clears the flag and the loop ends by itself; Join
            // then waits for it.
            Assert.True(worker.Start(() => { while (worker.IsRunning) { Interlocked.Increment(ref loops); Thread.Sleep(5); } }, "loop"));
            Assert.Equal("loop", worker.Name);
            Assert.True(worker.IsAlive);
            Assert.NotEqual(-1, worker.ManagedThreadId);
            Thread.Sleep(50);
            worker.Stop();
            Assert.False(worker.IsRunning);
            worker.Join();
            Assert.False(worker.IsAlive);
            Assert.True(loops > 0);

            object received = null;
            var done = new ManualResetEventSlim();
            // The same CThread can be started again after Join; the parameterized overload hands
            // 42 to the delegate.
            Assert.True(worker.Start(p => { received = p; done.Set(); }, 42, "param"));
            Assert.True(done.Wait(5000));
            Assert.Equal(42, received);
            worker.Dispose();
            // Dispose resets the state to Unstarted.
            Assert.Equal(System.Threading.ThreadState.Unstarted, worker.ThreadState);

            // Null delegates of either kind are refused with false.
            Assert.False(worker.Start((ThreadStart)null));
            Assert.False(worker.Start((ParameterizedThreadStart)null, 1));
        }

        [Fact]
        public void AbortEndsAThreadThatIgnoresIsRunning()
        {
            var worker = new CThread();
            var started = new ManualResetEventSlim();
            Assert.True(worker.Start(() => { started.Set(); while (true) Thread.Sleep(5); }, "stubborn"));
            Assert.True(started.Wait(5000));
            // Abort must end a thread that never checks IsRunning, and IsAlive is already false
            // when it returns.
            worker.Abort();
            Assert.False(worker.IsAlive);
            Assert.False(worker.IsRunning);
        }
    }
}
