using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;

// CLog's hooks and log4net are process-wide, and the stand-ins are shared: run the tests one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SystemCore.Tests
{
    /// <summary>
    /// Configures log4net once, as a calling program does, into a memory appender the tests read.
    /// </summary>
    internal static class LogCapture
    {
        private static readonly MemoryAppender appender = Configure();

        private static MemoryAppender Configure()
        {
            var memory = new MemoryAppender();
            var repository = (Hierarchy)LogManager.GetRepository(typeof(CLog).Assembly);
            BasicConfigurator.Configure(repository, memory);
            repository.Root.Level = Level.All;
            return memory;
        }

        /// <summary>Returns the rendered messages written since the last call, and forgets them.</summary>
        public static string[] Take()
        {
            return appender.PopAllEvents().Select(e => e.Level.Name + " " + e.RenderedMessage).ToArray();
        }

        /// <summary>True when an entry of ERROR level was written since the last call.</summary>
        public static bool TookError()
        {
            return Take().Any(m => m.StartsWith("ERROR"));
        }
    }
}
