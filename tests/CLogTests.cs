/*
 * Checks CLog, the log4net wrapper. Each level method returns true once a message is written and
 * false for empty input, and the output is read back through LogCapture as "LEVEL message"
 * strings. Two static hooks, OnWriteOuterLog and OnWriteAppendedLog, can take over or copy each
 * write. Because they are static, the constructor clears the capture and Dispose resets both
 * hooks, so one test cannot leak into the next. Other tests cover exception text, deleting old log
 * files and the start and end version lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using log4net.Core;
using Xunit;

namespace SystemCore.Tests
{
    public class CLogTests : IDisposable
    {
        public CLogTests()
        {
            LogCapture.Take();
        }

        public void Dispose()
        {
            CLog.OnWriteOuterLog = null;
            CLog.OnWriteAppendedLog = null;
        }

        [Fact]
        public void WritesEachLevelThroughLog4net()
        {
            Assert.True(CLog.Info("started {0}", 7));
            Assert.True(CLog.Warning("low {0}", "disk"));
            // The exception goes through Thrown first because GetException adds nothing for one
            // that was never thrown; the logged text has "bad (x)" where the message had "bad
            // {x}".
            Assert.True(CLog.Error("failed", Thrown(new InvalidOperationException("bad {x}"))));
            Assert.True(CLog.Notice("note"));
            // True here means the capture configuration lets Debug through, which the
            // declined-hook test depends on.
            Assert.True(CLog.IsEnabledFor(Level.Debug));

            string[] logged = LogCapture.Take();
            Assert.Contains("INFO started 7", logged);
            Assert.Contains("WARN low disk", logged);
            Assert.Contains("NOTICE note", logged);
            Assert.Contains(logged, m => m.StartsWith("ERROR failed") && m.Contains("bad (x)"));
        }

        /// <summary>
        /// Returns e after a throw and catch, so it has really been thrown; GetException adds no
        /// exception text otherwise.
        /// </summary>
        private static Exception Thrown(Exception e)
        {
            try { throw e; } catch (Exception caught) { return caught; }
        }

        [Fact]
        public void EmptyMessageIsNotWritten()
        {
            Assert.False(CLog.Info(string.Empty));
            // A null message with a null exception is refused too, and nothing reaches the
            // capture.
            Assert.False(CLog.Error(null, (Exception)null));
            Assert.Empty(LogCapture.Take());
        }

        [Fact]
        public void ExceptionThatWasNeverThrownAddsNothing()
        {
            Assert.Equal("msg", CLog.GetException("msg", new Exception("never thrown")));
            Assert.Equal(string.Empty, CLog.GetException(null, null));
            // A thrown exception adds a CRLF line starting with three spaces and "Catch", then the
            // type name and the message with braces turned into parentheses.
            Assert.StartsWith("msg\r\n   Catch System.Exception: a (b)\r\n", CLog.GetException("msg", Thrown(new Exception("a {b}"))));
        }

        [Fact]
        public void OuterHookReplacesLog4net()
        {
            var seen = new List<string>();
            // An outer hook returning true replaces log4net entirely and the appended hook is not
            // called. The hook gets the level and the unformatted message "outer {0}".
            CLog.OnWriteOuterLog = (level, message, e, args) => { seen.Add(level + " " + message); return true; };
            CLog.OnWriteAppendedLog = (level, message, e, args) => { seen.Add("appended"); return true; };

            Assert.True(CLog.Error("outer {0}", null, 1));
            Assert.Equal(new[] { "ERROR outer {0}" }, seen);
            Assert.Empty(LogCapture.Take());

            // An outer hook that declines lets log4net write, and the appended hook still does not run.
            CLog.OnWriteOuterLog = (level, message, e, args) => false;
            // The declining hook adds nothing to seen, and log4net formats and writes the line.
            Assert.True(CLog.Debug("declined"));
            Assert.Equal(new[] { "DEBUG declined" }, LogCapture.Take());
            // seen still holds only the first call's entry, so neither hook recorded the declined
            // call.
            Assert.Single(seen);
        }

        [Fact]
        public void AppendedHookCopiesAndLog4netStillWrites()
        {
            var seen = new List<object[]>();
            // The appended hook receives the raw args array, and returning true does not stop
            // log4net from writing.
            CLog.OnWriteAppendedLog = (level, message, e, args) => { seen.Add(args); return true; };

            Assert.True(CLog.Trace("copy {0}", 5));
            Assert.Single(seen);
            Assert.Equal(5, seen[0][0]);
            // log4net wrote the formatted "copy 5", while the hook saw the argument 5 itself.
            Assert.Equal(new[] { "TRACE copy 5" }, LogCapture.Take());
        }

        [Fact]
        public void ClearLogFilesDeletesOnlyOldLogs()
        {
            // Three files with the same content differ only in extension and age, so the counts
            // below show which rule removed which file.
            string directory = TestFolder.Create();
            string oldLog = Path.Combine(directory, "old.log");
            string newLog = Path.Combine(directory, "new.log");
            string oldText = Path.Combine(directory, "old.txt");
            foreach (string file in new[] { oldLog, newLog, oldText })
                File.WriteAllText(file, "x");
            File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-10));
            File.SetLastWriteTime(oldText, DateTime.Now.AddDays(-10));

            // With 7 days, only .log files last written more than 7 days ago go: old.log (10 days)
            // is deleted, new.log is kept for its age and old.txt for its extension, so the count
            // is 1.
            Assert.Equal(1, CLog.ClearLogFiles(directory, 7));
            Assert.False(File.Exists(oldLog));
            Assert.True(File.Exists(newLog));
            Assert.True(File.Exists(oldText));

            // Zero days keeps nothing of the pattern.
            Assert.Equal(1, CFile.ClearFiles(directory, "*.log", 0));
            // The second run finds nothing left and returns 0. A missing directory returns -1,
            // distinct from 0 deleted.
            Assert.Equal(0, CFile.ClearFiles(directory, "*.log", 0));
            Assert.Equal(-1, CLog.ClearLogFiles(Path.Combine(directory, "missing"), 1));
        }

        [Fact]
        public void VersionLinesNameTheModuleAndMachine()
        {
            // With true as the second argument the Start line opens with a CRLF, which the End
            // line lacks.
            Assert.True(CVersion.StartVersion(typeof(CLogTests), true));
            Assert.True(CVersion.EndVersion(typeof(CLogTests)));
            string[] logged = LogCapture.Take();
            string version = typeof(CLogTests).Assembly.GetName().Version.ToString();
            // Both lines end with the same tail naming the MAC address, machine and user.
            string tail = "in MAC=" + CNetwork.GetMacAddress() + ", Machine=" + Environment.MachineName + ", User=" + Environment.UserName + ".";
            Assert.Equal("INFO \r\nStart SystemCore.Tests.dll V" + version + " " + tail, logged[0]);
            Assert.Equal("INFO End SystemCore.Tests.dll V" + version + " " + tail, logged[1]);

            // A null type gives false and logs an error.
            Assert.False(CVersion.StartVersion(null));
            Assert.True(LogCapture.TookError());
        }
    }
}
