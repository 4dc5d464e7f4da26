/*
 * Checks CIniFile's reading and writing of INI values and CDll's loading and calling of native
 * functions. INI files are written into a fresh folder and their text is checked directly. The
 * native tests load the system math library found by MathLibrary and call pow and frexp in three
 * ways: by address, through a typed delegate, and through InvokeMedhod with a parameter list.
 * Refusals are checked through LogCapture.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace SystemCore.Tests
{
    /// <summary>INI files and native libraries, through the Kernel32 stand-in under Mono.</summary>
    public class CIniDllTests
    {
        private readonly string folder = TestFolder.Create();

        [Fact]
        public void IniValuesAreWrittenAndReadBack()
        {
            string ini = folder + "app.ini";
            Assert.True(CIniFile.WriteString(ini, "Main", "Name", "SystemCore"));
            Assert.True(CIniFile.WriteInt(ini, "Main", "Count", 42));
            Assert.True(CIniFile.WriteString(ini, "Other", "Name", "second"));
            // Section and key names ignore case, so this write replaces Main's Count instead of
            // adding a new key.
            Assert.True(CIniFile.WriteInt(ini, "main", "COUNT", -7));

            Assert.Equal("SystemCore", CIniFile.ReadString(ini, "Main", "Name"));
            Assert.Equal(-7, CIniFile.ReadInt(ini, "MAIN", "count"));
            Assert.Equal("second", CIniFile.ReadString(ini, "Other", "name"));
            // The section keeps its first spelling, the replaced key takes the new spelling
            // "COUNT", and keys stay in the order they were written.
            Assert.Equal(new[] { "[Main]", "Name=SystemCore", "COUNT=-7", "[Other]", "Name=second" }, File.ReadAllLines(ini));

            // A null value deletes the key.
            Assert.True(CIniFile.WriteString(ini, "Main", "Name", null));
            Assert.Equal("gone", CIniFile.ReadString(ini, "Main", "Name", "gone"));
            // Deleting one key leaves the other keys of the section in place.
            Assert.Equal(-7, CIniFile.ReadInt(ini, "Main", "Count"));
        }

        [Fact]
        public void IniDefaultsAndRefusals()
        {
            string ini = folder + "app.ini";
            File.WriteAllText(ini, "[S]\r\n  Key = spaced value  \r\nLong=" + new string('x', 2000) + "\r\n");
            // Spaces around the key and around the value are trimmed, and the key is found
            // regardless of case.
            Assert.Equal("spaced value", CIniFile.ReadString(ini, "S", "key"));
            // A value of 2000 characters is read back cut to 1023.
            Assert.Equal(1023, CIniFile.ReadString(ini, "S", "Long").Length);
            Assert.Equal(5, CIniFile.ReadInt(ini, "S", "Missing", 5));
            // A value that is not a number reads as 0, not the default of 5.
            Assert.Equal(0, CIniFile.ReadInt(ini, "S", "Key", 5));
            Assert.Equal("d", CIniFile.ReadString(ini, "None", "Key", "d"));
            Assert.Equal(3, CIniFile.ReadInt(folder + "missing.ini", "S", "Key", 3));
            // A null default is returned as an empty string.
            Assert.Equal(string.Empty, CIniFile.ReadString(folder + "missing.ini", "S", "Key", null));

            LogCapture.Take();
            Assert.False(CIniFile.WriteString(ini, "", "Key", "v"));
            Assert.False(CIniFile.WriteInt(ini, "S", null, 1));
            Assert.Equal(9, CIniFile.ReadInt("", "S", "Key", 9));
            // Empty or null file, section and key names are refused; reads then return their
            // default.
            Assert.Equal("d", CIniFile.ReadString(ini, null, "Key", "d"));
            // A write into a folder that does not exist fails rather than creating it.
            Assert.False(CIniFile.WriteString(folder + "no/such/dir.ini", "S", "Key", "v"));
            Assert.True(LogCapture.TookError());
        }

        /// <summary>
        /// Cdecl is the calling convention of the C math library's exported functions.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate double Pow(double x, double y);

        /// <summary>The machine's math library, on x86 and Arm alike.</summary>
        private static string MathLibrary()
        {
            // Multiarch folders such as x86_64-linux-gnu are searched before their parent; First
            // throws if libm.so.6 is found nowhere.
            return new[] { "/lib", "/usr/lib", "/lib64", "/usr/lib64" }
                .Where(Directory.Exists)
                .SelectMany(root => Directory.GetDirectories(root, "*-linux-gnu*").Concat(new[] { root }))
                .Select(directory => Path.Combine(directory, "libm.so.6"))
                .First(File.Exists);
        }

        [Fact]
        public void NativeFunctionsAreCalled()
        {
            using (var dll = new CDll())
            {
                Assert.True(dll.LoadDll(MathLibrary()));
                Assert.NotEqual(IntPtr.Zero, dll.GetMethodAddress("pow"));

                var pow = (Pow)dll.GetDelegate("pow", typeof(Pow));
                Assert.Equal(1024.0, pow(2, 10));

                var parameters = new[]
                {
                    new CDllParameter { Type = typeof(double), Value = 3.0 },
                    new CDllParameter { Type = typeof(double), Value = 4.0 },
                };
                // pow(3, 4) = 81 through the parameter list, with the return type given
                // separately.
                Assert.Equal(81.0, dll.InvokeMedhod("pow", parameters, typeof(double)));

                // An entry without a Type is skipped and the arguments after it keep their order.
                var withSkipped = new[] { new CDllParameter { Value = 99 } }.Concat(parameters).ToArray();
                Assert.Equal(81.0, dll.InvokeMedhod("pow", withSkipped, typeof(double)));

                // Repeated calls leave no dynamic assembly behind in the AppDomain.
                int dynamicAssemblies = AppDomain.CurrentDomain.GetAssemblies().Count(a => a.IsDynamic);
                for (int i = 0; i < 3; i++)
                    Assert.Equal(81.0, dll.InvokeMedhod("pow", parameters, typeof(double)));
                // The number of dynamic assemblies is the same after three more calls.
                Assert.Equal(dynamicAssemblies, AppDomain.CurrentDomain.GetAssemblies().Count(a => a.IsDynamic));

                // ByRef hands the function the address of the argument.
                var frexp = new[]
                {
                    new CDllParameter { Type = typeof(double), Value = 8.0 },
                    new CDllParameter { Type = typeof(IntPtr), ByRef = true, Value = IntPtr.Zero },
                };
                // frexp(8) splits 8 into 0.5 * 2^4. The mantissa 0.5 is returned and the exponent
                // 4 is written through the address passed for the ByRef entry.
                Assert.Equal(0.5, dll.InvokeMedhod("frexp", frexp, typeof(double)));

                LogCapture.Take();
                Assert.Equal(IntPtr.Zero, dll.GetMethodAddress("no_such_function"));
                Assert.Null(dll.GetDelegate("no_such_function", typeof(Pow)));
                Assert.Null(dll.GetDelegate("pow", null));
                // A call to a missing function gives null, and so does a delegate request for a
                // missing function or with a null type.
                Assert.Null(dll.InvokeMedhod("no_such_function", null, typeof(void)));
                Assert.True(LogCapture.TookError());

                dll.FreeDll();
                // After FreeDll the library is gone, so address lookups give zero.
                Assert.Equal(IntPtr.Zero, dll.GetMethodAddress("pow"));
            }
        }

        [Fact]
        public void MissingLibraryIsRefused()
        {
            var dll = new CDll();
            LogCapture.Take();
            Assert.False(dll.LoadDll(folder + "missing.so"));
            Assert.False(dll.LoadDll(""));
            Assert.True(LogCapture.TookError());
            // Dispose is called after failed loads, with no library loaded.
            dll.Dispose();
        }
    }
}
