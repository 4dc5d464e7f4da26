using System;
using System.IO;

namespace SystemCore.Tests
{
    /// <summary>Makes a fresh folder of the test's own under the temporary directory.</summary>
    internal static class TestFolder
    {
        public static string Create()
        {
            string path = Path.Combine(Path.GetTempPath(), "SystemCore.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path + Path.DirectorySeparatorChar;
        }
    }
}
