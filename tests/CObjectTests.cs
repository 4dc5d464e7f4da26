/*
 * Tests the reflection extension methods: reading and writing fields and properties by name, and
 * invoking methods chosen by the types of the passed arguments. Others convert with a fallback,
 * deep-clone objects, and load assemblies, types and instances from a file path. Most calls take a
 * default that comes back when the lookup, conversion or call fails, and failures are logged. Each
 * failure block starts with LogCapture.Take, so TookError sees only those calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace SystemCore.Tests
{
    public class CObjectTests
    {
        /// <summary>
        /// Box carries [Serializable] and clones fully, while Plain does not and its clone falls
        /// back.
        /// </summary>
        [Serializable]
        public class Box
        {
            /// <summary>
            /// Size is a field, not a property, so reading it as a property fails below.
            /// </summary>
            public int Size;
            public string Label { get; set; }
            public string ReadOnly { get { return "r"; } }
            public List<int> Items { get; set; } = new List<int>();
            /// <summary>
            /// Reflection reaches the indexer under the name Item, with its index passed as an
            /// object array.
            /// </summary>
            public string this[int i] { get { return Label + i; } set { Label = value + i; } }

            /// <summary>
            /// The two Add overloads differ only in parameter types, so the lookup has to choose by
            /// the runtime types of the arguments.
            /// </summary>
            public int Add(int a, int b) { return a + b; }
            public string Add(string a, string b) { return a + "+" + b; }
            public int Count() { return Items.Count; }
            public void Fail() { throw new InvalidOperationException("no"); }
        }

        /// <summary>
        /// Not marked [Serializable]; CloneObject returns the fallback instance given to it rather
        /// than a copy.
        /// </summary>
        public class Plain { public object Handle = new object(); }

        [Fact]
        public void FieldsAndPropertiesAreReadAndWritten()
        {
            var box = new Box { Size = 3, Label = "a" };
            // The second argument is the default; without one the call still returns the stored 3.
            Assert.Equal(3, box.GetFieldValue("Size", -1));
            Assert.Equal(3, box.GetFieldValue("Size"));
            Assert.True(box.SetFieldValue("Size", 8));
            Assert.Equal(8, box.Size);
            Assert.NotNull(box.GetFieldInfo("Size"));

            Assert.Equal("a", box.GetPropertyValue("Label", "none"));
            Assert.True(box.SetPropertyValue("Label", "b"));
            Assert.Equal("b", box.GetPropertyValue("Label"));
            // Index 2 gives Label plus 2, "b" + 2 = "b2".
            Assert.Equal("b2", box.GetPropertyValue("Item", "none", new object[] { 2 }));
            // The setter stores value plus index, "c" + 4, into Label.
            Assert.True(box.SetPropertyValue("Item", "c", new object[] { 4 }));
            Assert.Equal("c4", box.Label);
            Assert.NotNull(box.GetPropertyInfo("Label"));

            LogCapture.Take();
            // A missing field returns the default.
            Assert.Equal(-1, box.GetFieldValue("Missing", -1));
            // A string cannot go into the int field, so the write is refused.
            Assert.False(box.SetFieldValue("Size", "text"));
            // Size is not a property, so the default comes back.
            Assert.Equal("none", box.GetPropertyValue("Size", "none"));
            // Label holds a string, so asking with an int default gives back -1.
            Assert.Equal(-1, box.GetPropertyValue("Label", -1));
            // ReadOnly has no setter, and a null target is refused too.
            Assert.False(box.SetPropertyValue("ReadOnly", "x"));
            Assert.False(((Box)null).SetPropertyValue("Label", "x"));
            // The indexer read without an index gives null.
            Assert.Null(box.GetPropertyValue("Item"));
            Assert.True(LogCapture.TookError());
        }

        [Fact]
        public void MethodsAreInvokedByTheArgumentsTypes()
        {
            var box = new Box();
            box.Items.Add(1);
            // After the default -1 come the arguments 2 and 3, which select Add(int, int).
            Assert.Equal(5, box.InvokeMethod("Add", -1, 2, 3));
            Assert.Equal("x+y", box.InvokeMethod("Add", new object[] { "x", "y" }));
            // The explicit type arguments give an int result with no default argument.
            Assert.Equal(1, box.InvokeMethod<Box, int>("Count"));
            Assert.NotNull(box.GetMethodInfo("Add", 1, 2));

            LogCapture.Take();
            // (2, "3") matches neither overload, so the default -1 comes back.
            Assert.Equal(-1, box.InvokeMethod("Add", -1, 2, "3"));
            // A null argument has no runtime type to match an overload by, so the call gives null.
            Assert.Null(box.InvokeMethod("Add", new object[] { "x", null }));
            // A method that throws yields the default, or null when none is given, and the error
            // is logged.
            Assert.Equal(-1, box.InvokeMethod("Fail", -1));
            Assert.Null(box.InvokeMethod("Fail"));
            Assert.True(LogCapture.TookError());
        }

        [Fact]
        public void ConvertToGivesTheDefaultOnFailure()
        {
            // The converter's result is returned; a throwing converter, a null source or a null
            // converter gives the default.
            Assert.Equal(12, "12".ConvertTo(v => int.Parse((string)v)));
            Assert.Equal(-1, "x".ConvertTo(v => int.Parse((string)v), -1));
            Assert.Equal(-1, ((object)null).ConvertTo(v => 1, -1));
            Assert.Equal(-1, "12".ConvertTo<int>(null, -1));
            // Being extension methods, these can be called on a null reference.
            Assert.True(((string)null).IsNullOrEmpty());
            Assert.True(" \t".IsNullOrWhiteSpace());
        }

        [Fact]
        public void CloneIsADeepCopy()
        {
            // Adding to the copy's Items leaves the original list unchanged, so the list was
            // copied and not shared.
            var box = new Box { Size = 1, Label = "a", Items = new List<int> { 1, 2 } };
            Box copy = box.CloneObject();
            copy.Items.Add(3);
            copy.Label = "b";
            Assert.Equal(new[] { 1, 2 }, box.Items);
            Assert.Equal("a", box.Label);
            Assert.Equal(new[] { 1, 2, 3 }, copy.Items);

            var fallback = new Plain();
            Assert.Same(fallback, new Plain().CloneObject(fallback));
            // A null source gives null.
            Assert.Null(((Box)null).CloneObject());
        }

        [Fact]
        public void AssemblyTypesAndInstancesFromAFile()
        {
            // The full path of the loaded SystemCore assembly; loading it again gives the same
            // FullName.
            string file = typeof(CLog).Assembly.Location;
            Assert.Equal(typeof(CLog).Assembly.FullName, CObject.GetAssembly(file).FullName);
            // A bare name resolves beside the running program.
            Assert.NotNull(CObject.GetAssembly("SystemCore.dll"));
            Assert.Contains(CObject.GetTypes(file), t => t.FullName == "SystemCore.CSettings");
            Type type = CObject.GetType(file, "SystemCore.CSettings");
            Assert.Equal("SystemCore.CSettings", type.FullName);

            Assert.IsType<CSettings>(CObject.CreateInstance(type));
            Assert.NotNull(CObject.CreateInstance<CSettings>(type));
            Assert.NotNull(CObject.CreateInstance<CSettings>(file, "SystemCore.CSettings"));
            Assert.NotNull(CObject.CreateInstance(file, "SystemCore.CSettings"));
            // The argument array selects the string(char[]) constructor, giving "abc".
            Assert.Equal("abc", CObject.CreateInstance(typeof(string), new object[] { new[] { 'a', 'b', 'c' } }));

            LogCapture.Take();
            // A missing file gives null, and an empty path gives no types.
            Assert.Null(CObject.GetAssembly("missing.dll"));
            Assert.Null(CObject.GetTypes(""));
            Assert.Null(CObject.GetType(file, "SystemCore.Missing"));
            Assert.Null(CObject.CreateInstance(file, "SystemCore.Missing"));
            // The instance created is a CSettings, not a string, so the generic overload returns
            // its default "d".
            Assert.Equal("d", CObject.CreateInstance<string>(typeof(CSettings), "d"));
            // No CSettings constructor takes two ints, so the result is null.
            Assert.Null(CObject.CreateInstance(typeof(CSettings), new object[] { 1, 2 }));
            Assert.True(LogCapture.TookError());
        }
    }
}
