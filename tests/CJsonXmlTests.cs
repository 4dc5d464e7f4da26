/*
 * Exercises the CJson and CXml helpers: each test builds a small object, turns it into text or a
 * file in a per-instance folder, reads it back and compares the fields. Failure cases run after
 * LogCapture.Take, so the final TookError check sees only errors logged by those calls, and they
 * expect null, an empty string or false rather than an exception. JTokensToValuesAndArrays covers
 * the helpers that turn parsed JTokens into typed values and into one- or two-dimensional arrays.
 * Elements the converter cannot handle get a caller-supplied fallback.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SystemCore.Tests
{
    public class CJsonXmlTests
    {
        /// <summary>
        /// Only public settable properties; the exact JSON expected below lists them in the order
        /// they are declared here.
        /// </summary>
        public class Order
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public List<double> Prices { get; set; }
        }

        /// <summary>
        /// Mixes a private field, a private property and public members so the two serializer
        /// configurations can be told apart. By default only Visible and the read-only Code appear.
        /// With the private-members settings only code and Label appear, and Label is written as
        /// "label".
        /// </summary>
        public class Secret
        {
            private int code;
            private string Label { get; set; }
            public int Visible { get; set; }

            /// <summary>
            /// A public parameterless constructor sits beside the two-argument one; only the latter
            /// sets Visible to 9, which shows up in the default-settings output.
            /// </summary>
            public Secret() { }
            public Secret(int code, string label) { this.code = code; Label = label; Visible = 9; }
            public int Code { get { return code; } }
            public string GetLabel() { return Label; }
        }

        /// <summary>
        /// Paths are built by plain concatenation with this string, so the folder returned by
        /// TestFolder.Create must end with a separator for the files to land inside it.
        /// </summary>
        private readonly string folder = TestFolder.Create();

        [Fact]
        public void JsonRoundTripsThroughTextAndFile()
        {
            var order = new Order { Id = 7, Name = "pen", Prices = new List<double> { 1.5, 2 } };
            string json = CJson.Serialize(order);
            // The double 2 is written as 2.0, and the overload without a Formatting argument
            // leaves no whitespace.
            Assert.Equal("{\"Id\":7,\"Name\":\"pen\",\"Prices\":[1.5,2.0]}", json);
            Order back = CJson.Deserialize<Order>(json);
            Assert.Equal((7, "pen"), (back.Id, back.Name));
            Assert.Equal(new List<double> { 1.5, 2 }, back.Prices);

            // Save writes indented text, which the newline check relies on; the Serialize output
            // above had none.
            Assert.True(CJson.Save(folder + "order.json", order));
            Assert.Contains("\n", System.IO.File.ReadAllText(folder + "order.json"));
            Assert.Equal("pen", CJson.Load<Order>(folder + "order.json").Name);
        }

        [Fact]
        public void JsonPrivateMembersSettings()
        {
            var settings = CJson.GetPrivateMembersSettings();
            // Visible and Code are absent from this output although they are public, so these
            // settings change which members travel and not only add private ones.
            string json = CJson.Serialize(new Secret(42, "x"), Formatting.None, settings);
            Assert.Equal("{\"code\":42,\"label\":\"x\"}", json);
            // Reading back needs the same settings; Code and GetLabel expose the private members
            // for the comparison.
            Secret back = CJson.Deserialize<Secret>(json, settings);
            Assert.Equal((42, "x"), (back.Code, back.GetLabel()));

            // Without the settings only public members travel.
            Assert.Equal("{\"Visible\":9,\"Code\":42}", CJson.Serialize(new Secret(42, "x")));
        }

        [Fact]
        public void JsonFailuresGiveTheDefault()
        {
            // Take empties the capture so the closing TookError reflects only the failing calls
            // below.
            LogCapture.Take();
            Assert.Null(CJson.Deserialize<Order>("{not json"));
            Assert.Null(CJson.Deserialize<Order>(""));
            // "null" is valid JSON but holds no object, so this null does not have to come from
            // the error path.
            Assert.Null(CJson.Deserialize<Order>("null"));
            Assert.Equal(string.Empty, CJson.Serialize<Order>(null));
            Assert.False(CJson.Save<Order>(folder + "a.json", null));
            Assert.Null(CJson.Load<Order>(folder + "missing.json"));
            System.IO.File.WriteAllText(folder + "empty.json", "");
            // A file that exists but is empty also gives null.
            Assert.Null(CJson.Load<Order>(folder + "empty.json"));
            Assert.True(LogCapture.TookError());
        }

        [Fact]
        public void JTokensToValuesAndArrays()
        {
            // "s" is a string, "a" mixes numbers with a string, and "m" is ragged: rows of 3 and 1
            // elements followed by a bare number, which drives the padding cases below.
            JObject root = JObject.Parse("{\"n\":5,\"s\":\"x\",\"a\":[1,\"b\",3],\"m\":[[1,2,3],[4],5]}");
            Assert.Equal(5, CJson.JValueToValue<int>(root["n"]));
            // A token the int conversion cannot handle gives default(int), 0, and so does an
            // argument that is not a JToken at all.
            Assert.Equal(0, CJson.JValueToValue<int>(root["s"]));
            Assert.Equal(0, CJson.JValueToValue<int>("not a token"));
            Assert.Equal(10, CJson.JValueToValue(root["n"], v => (int)(JToken)v * 2));
            // A null converter or a null token returns the supplied default, -1, without
            // converting.
            Assert.Equal(-1, CJson.JValueToValue<int>(root["n"], null, -1));
            Assert.Equal(-1, CJson.JValueToValue<int>(null, v => 1, -1));

            // toInt throws on the string "b"; JArrayToArray1 stores the fallback -1 in that slot,
            // giving {1, -1, 3}.
            System.Converter<object, int> toInt = v => (int)(JToken)v;
            Assert.Equal(new[] { 1, -1, 3 }, CJson.JArrayToArray1(root["a"], toInt, -1));
            // A token that is not an array, or a null converter, gives null rather than an empty
            // array.
            Assert.Null(CJson.JArrayToArray1(root["n"], toInt));
            Assert.Null(CJson.JArrayToArray1<int>(root["a"], null));

            // The rectangle is 3 rows by the longest row's 3 columns. Cells a row lacks, and the
            // whole row for the bare 5, are filled with -1: {1,2,3}, {4,-1,-1}, {-1,-1,-1}.
            int[,] rectangle = CJson.JArrayToArray2(root["m"], toInt, -1);
            Assert.Equal(new[,] { { 1, 2, 3 }, { 4, -1, -1 }, { -1, -1, -1 } }, rectangle);
            // An array whose elements are not arrays gives null.
            Assert.Null(CJson.JArrayToArray2(root["a"], toInt));

            // The jagged form keeps each row's own length, and the bare 5 becomes a null row
            // instead of a filled one.
            int[][] jagged = CJson.JArray2Array2(root["m"], toInt, -1);
            Assert.Equal(new[] { 1, 2, 3 }, jagged[0]);
            Assert.Equal(new[] { 4 }, jagged[1]);
            Assert.Null(jagged[2]);
        }

        /// <summary>
        /// XmlRoot("Order") names the root element Order, which the hand-written XML in the
        /// namespace test and the root check after loading the file both use.
        /// </summary>
        [XmlRoot("Order")]
        public class XmlOrder
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        [Fact]
        public void XmlRoundTripsThroughTextAndFile()
        {
            var order = new XmlOrder { Id = 3, Name = "ink" };
            string xml = CXml.Serialize(order);
            Assert.Contains("<Name>ink</Name>", xml);
            XmlOrder back = CXml.Deserialize<XmlOrder>(xml);
            Assert.Equal((3, "ink"), (back.Id, back.Name));
            // The non-generic overload takes the type and a bool and returns object, so the result
            // is cast.
            Assert.Equal("ink", ((XmlOrder)CXml.Deserialize(typeof(XmlOrder), xml, false)).Name);

            // Given UTF8, the declaration names utf-8, and the generic Deserialize still reads
            // that text back.
            string utf8 = CXml.Serialize(order, System.Text.Encoding.UTF8);
            Assert.Contains("encoding=\"utf-8\"", utf8);
            back = CXml.Deserialize<XmlOrder>(utf8);
            Assert.Equal((3, "ink"), (back.Id, back.Name));

            // The file is written in the encoding that its declaration names, so XML readers read it.
            Assert.True(CXml.Save(folder + "order.xml", order, System.Text.Encoding.Unicode));
            var document = new System.Xml.XmlDocument();
            document.Load(folder + "order.xml");
            // DocumentElement["Name"] is the first child element called Name, read by a plain
            // XmlDocument and not by CXml.
            Assert.Equal(("Order", "ink"), (document.DocumentElement.Name, document.DocumentElement["Name"].InnerText));
            back = CXml.Load<XmlOrder>(folder + "order.xml");
            Assert.Equal((3, "ink"), (back.Id, back.Name));
        }

        [Fact]
        public void XmlNamespaceIgnoredOrNot()
        {
            // The document sits in the default namespace urn:other, while XmlOrder declares none.
            string other = "<Order xmlns=\"urn:other\"><Id>4</Id><Name>cap</Name></Order>";
            // The generic overload without a flag accepts the foreign namespace, as the
            // non-generic one does when passed true.
            Assert.Equal("cap", CXml.Deserialize<XmlOrder>(other).Name);
            Assert.Equal(4, ((XmlOrder)CXml.Deserialize(typeof(XmlOrder), other, true)).Id);

            LogCapture.Take();
            // Passing false makes both overloads reject the namespaced document and return null,
            // logging an error.
            Assert.Null(CXml.Deserialize<XmlOrder>(other, false));
            Assert.Null(CXml.Deserialize(typeof(XmlOrder), other, false));
            // An unclosed element and a null type also give null; serializing null gives an empty
            // string and saving null gives false.
            Assert.Null(CXml.Deserialize<XmlOrder>("<Order>"));
            Assert.Null(CXml.Deserialize(null, other));
            Assert.Equal(string.Empty, CXml.Serialize<XmlOrder>(null));
            Assert.False(CXml.Save<XmlOrder>(folder + "a.xml", null));
            Assert.Null(CXml.Load<XmlOrder>(folder + "missing.xml"));
            Assert.True(LogCapture.TookError());
        }
    }
}
