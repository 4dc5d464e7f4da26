/*
 * Runs a short tour of SystemCore and prints what each call returns. It first sends log4net's
 * basic configuration to the repository found through CLog's assembly. The work is bracketed by
 * CVersion.StartVersion and CVersion.EndVersion for the Program type. In between it writes and
 * reads a text file beside the program, round-trips a Point through JSON and turns the current
 * time stamp back into a date.
 */
using System;
using System.Collections.Generic;
using log4net;
using log4net.Config;
using SystemCore;

namespace Example
{
    /// <summary>
    /// SystemCore's example: configures log4net, then writes and reads a file, round-trips JSON and
    /// makes a time stamp, printing what each call returns.
    /// </summary>
    public static class Program
    {
        public class Point
        {
            public int X { get; set; }
            public List<string> Tags { get; set; }
        }

        public static int Main()
        {
            // The repository is looked up through CLog's assembly rather than this program's, so
            // the configuration applies to the repository tied to SystemCore's logging type.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(CLog).Assembly));
            CVersion.StartVersion(typeof(Program));

            Console.WriteLine("Program: " + CFile.GetFullApplicationPath());
            string path = CFile.GetFullPath("example-output/hello.txt");
            // CreateDirectory is handed the file's full path rather than its folder, just before
            // the file is written into that folder.
            CFile.CreateDirectory(path);
            Console.WriteLine("WriteAllText " + path + ": " + CFile.WriteAllText(path, "Hello, SystemCore"));
            Console.WriteLine("ReadAllText: " + CFile.ReadAllText(path));

            // X is 3 and Tags holds a and b, so the line printed below shows whether the
            // deserialized copy reads back the same values.
            string json = CJson.Serialize(new Point { X = 3, Tags = new List<string> { "a", "b" } });
            Point point = CJson.Deserialize<Point>(json);
            Console.WriteLine("JSON: " + json + " -> X=" + point.X + ", Tags=" + string.Join(",", point.Tags));

            int stamp = CTime.GetNowTimeStamp();
            // The "u" format prints the date as sortable text, so the stamp and the date made from
            // it can be compared by eye.
            Console.WriteLine("Time stamp: " + stamp + " = " + CTime.GetDateTime(stamp).ToString("u"));

            CVersion.EndVersion(typeof(Program));
            return 0;
        }
    }
}
