/*
 * Checks CFile's path handling and file and folder operations against a fresh folder per test.
 * Relative paths resolve against the program's base directory and use forward slashes. Most
 * operations report success as a bool, reads of missing files give null, and lengths and ids give
 * -1. Failure paths are checked with LogCapture, first cleared with Take(), then asked whether an
 * error was logged.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace SystemCore.Tests
{
    public class CFileTests
    {
        private readonly string folder = TestFolder.Create();

        [Fact]
        public void RelativePathResolvesBesideTheRunningProgram()
        {
            // The expected directory ends with exactly one '/', which is how
            // GetFullApplicationDirectory reports it.
            string programDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
            Assert.Equal(programDirectory, CFile.GetFullApplicationDirectory());
            Assert.Equal(programDirectory + "logs/a.log", CFile.GetFullPath("logs/a.log"));
            // The ".." segment is resolved, so the result has no "logs" part.
            Assert.Equal(programDirectory + "a.log", CFile.GetFullPath("logs/../a.log"));
            Assert.Equal("/var/a.log", CFile.GetFullPath("/var/a.log"));
            // An empty path gives an empty string rather than the program's directory.
            Assert.Equal(string.Empty, CFile.GetFullPath(""));
        }

        [Fact]
        public void PathChecksAndNames()
        {
            Assert.True(CFile.IsRootPath("/usr"));
            Assert.True(CFile.IsRootPath(@"C:\Windows"));
            Assert.True(CFile.IsRootPath(@"\\server\share"));
            Assert.False(CFile.IsRootPath("relative/a"));
            Assert.False(CFile.IsRootPath(null));

            Assert.True(CFile.CheckPath("/tmp/a.txt"));
            // A NUL character makes the path invalid, and a '/' makes the file name invalid on the
            // next line.
            Assert.False(CFile.CheckPath("/tmp/a\0b"));
            Assert.False(CFile.CheckFileName("a/b.txt"));
            Assert.True(CFile.CheckPathAndFileName("/tmp/a.txt"));
            // A path ending in '/' has no file name, so the combined check fails.
            Assert.False(CFile.CheckPathAndFileName("/tmp/"));
            // The visible set holds only printable ASCII, from space to '~'.
            Assert.DoesNotContain(CFile.GetVisibleInvalidPathAndFileNameChars(), c => c < ' ' || c > '~');
            Assert.Contains('/', CFile.GetInvalidPathAndFileNameChars());

            Assert.Equal("a.tar.gz", CFile.GetFileName("/x/a.tar.gz"));
            // Only the last extension is removed, so "a.tar.gz" becomes "a.tar".
            Assert.Equal("a.tar", CFile.GetFileNameWithoutExtension("/x/a.tar.gz"));
            Assert.Equal(".gz", CFile.GetExtension("/x/a.tar.gz"));
            Assert.Equal(string.Empty, CFile.GetExtension(null));
            // A last part with no extension is treated as a folder and gets a trailing '/'; a name
            // with an extension gives its parent folder.
            Assert.Equal(folder + "sub/", CFile.GetDirectoryName(folder + "sub"));
            Assert.Equal(folder, CFile.GetDirectoryName(folder + "a.txt"));
        }

        [Fact]
        public void FilesAndFoldersAreWrittenReadCopiedMovedAndDeleted()
        {
            string sub = folder + "sub/";
            Assert.NotNull(CFile.CreateDirectory(sub));
            Assert.True(CFile.ExistsDirectory(sub));
            // The new folder is the only one, since each test starts from an empty folder.
            Assert.Single(CFile.GetDirectories(folder));

            string text = sub + "a.txt";
            Assert.True(CFile.WriteAllText(text, "one"));
            Assert.True(CFile.AppendAllText(text, "two", Encoding.UTF8));
            Assert.Equal("onetwo", CFile.ReadAllText(text));
            // "onetwo" is six bytes in UTF-8, so neither the write nor the append added a
            // byte-order mark.
            Assert.Equal(6, CFile.GetFileLength(text));

            string lines = sub + "b.txt";
            Assert.True(CFile.WriteAllLines(lines, new[] { "1", "2" }));
            Assert.True(CFile.AppendLines(lines, new[] { "3" }));
            Assert.Equal(new[] { "1", "2", "3" }, CFile.ReadAllLines(lines));
            // WriteLines accepts a lazily evaluated sequence and replaces the earlier three lines
            // with one.
            Assert.True(CFile.WriteLines(lines, new[] { "x" }.Select(s => s)));
            Assert.Equal(new[] { "x" }, CFile.ReadLines(lines).ToArray());

            string bytes = sub + "c.bin";
            Assert.True(CFile.WriteAllBytes(bytes, new byte[] { 1, 2, 3 }));
            Assert.Equal(new byte[] { 1, 2, 3 }, CFile.ReadAllBytes(bytes));
            Assert.Equal(3, CFile.GetFiles(sub).Length);
            // With a "*.bin" pattern, only c.bin out of a.txt, b.txt and c.bin is listed.
            Assert.Single(CFile.GetFiles(sub, "*.bin"));

            Assert.True(CFile.CopyFile(text, sub + "d.txt"));
            // Copying onto an existing file fails instead of overwriting it.
            Assert.False(CFile.CopyFile(text, sub + "d.txt"));
            Assert.True(CFile.MoveFile(sub + "d.txt", sub + "e.txt"));
            Assert.False(CFile.ExistsFile(sub + "d.txt"));
            Assert.Equal("onetwo", CFile.ReadAllText(sub + "e.txt"));
            Assert.True(CFile.DeleteFile(sub + "e.txt"));
            Assert.False(CFile.ExistsFile(sub + "e.txt"));

            // The target is given without a trailing '/' and the whole folder moves, files
            // included.
            Assert.True(CFile.MoveDirectory(sub, folder + "moved"));
            Assert.False(CFile.ExistsDirectory(sub));
            Assert.True(CFile.ExistsFile(folder + "moved/a.txt"));
            Assert.True(CFile.DeleteDirectory(folder + "moved"));
            Assert.False(CFile.ExistsDirectory(folder + "moved"));
        }

        [Fact]
        public void CopyDirectoryCopiesFilesAndSubfoldersThroughXcopy()
        {
            string source = folder + "work/", target = folder + "copy";
            Directory.CreateDirectory(source + "sub");
            Directory.CreateDirectory(source + "empty");
            File.WriteAllText(source + "a.txt", "one");
            File.WriteAllText(source + "b.txt", "two");
            File.WriteAllText(source + "sub/c.txt", "three");

            Assert.True(CFile.CopyDirectory(source, target));
            // Only a.txt and b.txt sit at the top of the copy; c.txt is under sub, as the next
            // line reads.
            Assert.Equal(new[] { "a.txt", "b.txt" }, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "one", "two", "three" }, new[] { "a.txt", "b.txt", "sub/c.txt" }.Select(n => File.ReadAllText(target + "/" + n)));
            // An empty folder is copied too.
            Assert.True(Directory.Exists(target + "/empty"));

            File.WriteAllText(source + "a.txt", "changed");
            Assert.True(CFile.CopyDirectory(source, target));
            // A second copy over an existing target overwrites changed files.
            Assert.Equal("changed", File.ReadAllText(target + "/a.txt"));

            LogCapture.Take();
            Assert.False(CFile.CopyDirectory("", target));
            Assert.False(CFile.CopyDirectory(source, ""));
            Assert.True(LogCapture.TookError());
        }

        [Fact]
        public void MissingFilesAndNullContentsGiveTheDefault()
        {
            LogCapture.Take();
            Assert.Null(CFile.ReadAllText(folder + "none.txt"));
            Assert.Null(CFile.ReadAllLines(folder + "none.txt"));
            Assert.Null(CFile.ReadLines(folder + "none.txt"));
            Assert.Null(CFile.ReadAllBytes(folder + "none.txt"));
            Assert.Equal(-1, CFile.GetFileLength(folder + "none.txt"));
            // A folder with no files gives null, not an empty array.
            Assert.Null(CFile.GetFiles(folder));
            // Null contents are refused rather than written as an empty file.
            Assert.False(CFile.WriteAllText(folder + "a.txt", null));
            Assert.False(CFile.WriteAllBytes(folder + "a.txt", null));
            Assert.False(CFile.AppendLines(folder + "a.txt", null));
            Assert.False(CFile.MoveFile(folder + "none.txt", folder + "b.txt"));
            Assert.True(LogCapture.TookError());
        }

        [Fact]
        public void MaxFileNameIdOfAFolder()
        {
            foreach (string name in new[] { "log3.txt", "log12.txt", "LOG7.TXT", "logx.txt", "other99.dat" })
                File.WriteAllText(folder + name, "x");

            // The file path selects its folder; log1.txt itself need not exist. log3 and log12
            // match, logx has no digits and other99.dat does not match, so the result is 12.
            Assert.Equal(12, CFile.GetMaxFileNameIdInSameDirectory(folder + "log1.txt", @"^log(\d+)\.txt$"));
            // With the "*.TXT" filter only LOG7.TXT is listed on this file system, and the
            // lower-case pattern still reads 7 from it, so the name match ignores case.
            Assert.Equal(7, CFile.GetMaxFileNameIdInSameDirectory(folder, @"^log(\d+)\.txt$", "*.TXT"));
            // \d+ has no group, so the whole match counts and other99.dat gives 99.
            Assert.Equal(99, CFile.GetMaxFileNameIdInSameDirectory(folder, @"\d+"));
            Assert.Equal(-1, CFile.GetMaxFileNameIdInSameDirectory(folder, @"^none(\d+)$"));
            // A folder that does not exist gives -1, the same as no match.
            Assert.Equal(-1, CFile.GetMaxFileNameIdInSameDirectory(folder + "empty/", @"(\d+)"));
            LogCapture.Take();
            // The unbalanced group in the pattern makes the regex fail to build, which logs an
            // error and gives -1.
            Assert.Equal(-1, CFile.GetMaxFileNameIdInSameDirectory(folder, @"log(\d+"));
            Assert.True(LogCapture.TookError());
        }
    }
}
