/*
 * Exercises PropertyList and the XML serializer and editor that persist it. A list is filled from
 * "key=value" text, from JSON and by typed Add calls, then read back through typed views such as
 * AsInt and AsBool, while its Changed event reports additions. Metadata created per key has to
 * survive AddRange and BinaryFormatter. Each XML test writes a list to a fresh temporary file and
 * loads it into a new, empty list, so every assertion checks what survived the round trip rather
 * than the object that was saved. The editor test works on the file itself and rereads it after
 * each save, rename or delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using Dalvatro.SYSADEX.Common;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
    public class PropertyListTests
    {
        [Fact]
        public void ParsesTextAndJsonGivesTypedValuesAndRaisesChanges()
        {
            var list = new PropertyList(new[] { "Host=localhost", "Port=8090" });
            // SetString takes several pairs separated by ";" and adds them to the entries given to
            // the constructor; the ToString check further down shows the User pair is kept in the
            // text form.
            list.SetString("User=ana;Debug=true");
            list.Add("Rate", 1.5);
            var changes = new List<string>();
            // The handler is attached only after the first entries, so it records just the later
            // Add; each record is the change reason and the key joined by a colon, giving
            // "ItemAdded:Count".
            list.Changed += (s, e) => changes.Add(e.ChangeReason + ":" + e.Key);
            list.Add("Count", 3);

            Assert.Equal("localhost", list.AsString["Host"]);
            Assert.Equal(8090, list.AsInt["Port"]);
            Assert.True(list.AsBool["Debug"]);
            // IsReal tells values by their stored type: "Rate" was added as a double and counts as
            // real, "Count" was added as an int and does not.
            Assert.True(list.IsReal("Rate"));
            Assert.False(list.IsReal("Count"));
            Assert.Contains("ItemAdded:Count", changes);
            Assert.Contains("User=ana", list.ToString());

            // FromJson returns a list whose indexer gives the JSON string as is and whose AsInt
            // view gives the JSON number as an int.
            var json = PropertyList.FromJson("{\"name\":\"Ana\",\"age\":30}");
            Assert.Equal("Ana", json["name"]);
            Assert.Equal(30, json.AsInt["age"]);
        }

        [Fact]
        public void AddRangeAndBinarySerializationKeepTheMetadata()
        {
            var target = new PropertyList();
            target.Add("A", 1);
            // MetaData.Create makes the metadata entry for a key; both descriptions are checked
            // after AddRange, so it must keep the target's own metadata and copy the source's.
            target.MetaData.Create("A").Description = "first";
            var source = new PropertyList();
            source.Add("B", 2);
            source.MetaData.Create("B").Description = "second";

            target.AddRange(source);

            Assert.Equal("first", target.MetaData["A"].Description);
            Assert.Equal("second", target.MetaData["B"].Description);

            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, target);
            // The stream is rewound after writing; without this Deserialize would start reading at
            // the end of the data.
            stream.Position = 0;
            Assert.Equal("first", ((PropertyList)new BinaryFormatter().Deserialize(stream)).MetaData["A"].Description);
        }
    }

    public class XmlPropertyTests
    {
        /// <summary>
        /// A GUID name in the temporary folder gives every call its own file, so tests that xUnit
        /// runs in parallel never write to the same file.
        /// </summary>
        private static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
        }

        [Fact]
        public void SavesAndLoadsTypedValuesWithMetadata()
        {
            var list = new PropertyList();
            list.Add("Name", "Certificado");
            list.Add("Port", 8090);
            list.Add("Enabled", true);
            // Decimal, DateTime and Guid values must come back with the same CLR type, because
            // Assert.Equal on object uses Equals: 12.5m loaded as the double 12.5 would not be
            // equal.
            list.Add("Price", 12.5m);
            list.Add("Started", new DateTime(2026, 12, 14, 8, 30, 0));
            list.Add("Id", new Guid("6f1c1e0a-52f3-4f0e-9a4e-0f2a3b4c5d6e"));
            list.Add("Ports", new List<int> { 8090, 8091 });
            list.Add("Groups", new Dictionary<string, List<string>> { { "admin", new List<string> { "ana" } } });
            // Metadata can carry children for the entries of a dictionary value; AddChild attaches
            // a description to the "admin" entry of Groups.
            list.MetaData.Create("Groups").AddChild("admin", new PropertyMetaData { Description = "administradores" });
            list.Add("Grid", new List<List<int>> { new List<int> { 1, 2 }, new List<int> { 3 } });
            // The null value inside this dictionary must survive even though null values are not
            // saved, as the assertion on key "b" after loading shows.
            list.Add("Aliases", new Dictionary<string, string> { { "a", "x" }, { "b", null } });
            // Every entry of this text-style list is left out, so it is written empty.
            var blank = new PropertyList();
            blank.Add("k", null);
            list.Add("Blank", blank);
            // XmlStyle.AsString writes the nested list in its text form rather than as child
            // elements.
            list.MetaData.Create("Blank").Style = XmlStyle.AsString;
            var meta = list.MetaData.Create("Port");
            meta.ReadOnly = true;
            meta.DisplayValue = "porta";
            string file = TempFile();
            // With SaveNullValues false the null entry of the blank list is dropped, which is why
            // that list loads back empty.
            new XmlPropertySerializer(list) { SaveNullValues = false }.Save(file);

            var loaded = new PropertyList();
            // Load fills the list it was given, taking each value's type from the file, so the
            // assertions below compare typed values.
            new XmlPropertySerializer(loaded).Load(file);

            Assert.Equal("Certificado", loaded["Name"]);
            Assert.Equal(8090, loaded["Port"]);
            Assert.Equal(true, loaded["Enabled"]);
            Assert.Equal(12.5m, loaded["Price"]);
            Assert.Equal(new DateTime(2026, 12, 14, 8, 30, 0), loaded["Started"]);
            Assert.Equal(new Guid("6f1c1e0a-52f3-4f0e-9a4e-0f2a3b4c5d6e"), loaded["Id"]);
            Assert.True(loaded.MetaData["Port"].ReadOnly);
            Assert.Equal("porta", loaded.MetaData["Port"].DisplayValue);
            Assert.Equal(new List<int> { 8090, 8091 }, loaded["Ports"]);
            // Nested lists keep their shape: index 1 is the inner list that held a single item.
            Assert.Equal(new List<int> { 3 }, ((List<List<int>>)loaded["Grid"])[1]);
            Assert.Null(((Dictionary<string, string>)loaded["Aliases"])["b"]);
            Assert.Empty((PropertyList)loaded["Blank"]);

            // What was loaded is saved and loaded again.
            new XmlPropertySerializer(loaded).Save(file);
            var again = new PropertyList();
            new XmlPropertySerializer(again).Load(file);
            // Saving what Load produced and loading it again must give the same nested dictionary,
            // so loaded values are fit to be saved again.
            Assert.Equal("ana", ((Dictionary<string, List<string>>)again["Groups"])["admin"][0]);
        }

        [Fact]
        public void ListStyleKeepsEachKeyWithItsContext()
        {
            var contacts = new PropertyList();
            // The key holds a dot; with the AsList style it must come back whole, while a dotted
            // key read from a config section is built from element nesting.
            contacts.Add("Email.Principal", "ana@example.com");
            contacts.Add("Telefone", "1234");
            var list = new PropertyList();
            list.Add("Contatos", contacts);
            list.MetaData.Create("Contatos").Style = XmlStyle.AsList;
            string file = TempFile();
            new XmlPropertySerializer(list).Save(file);

            var loaded = new PropertyList();
            new XmlPropertySerializer(loaded).Load(file);

            var back = (PropertyList)loaded["Contatos"];
            Assert.Equal("ana@example.com", back["Email.Principal"]);
            Assert.Equal("1234", back["Telefone"]);
        }

        [Fact]
        public void LoadsAConfigSectionWithItsGroupPrefix()
        {
            var doc = new XmlDocument();
            // The type attribute names the CLR type to parse to, so Port loads as the int 5432 and
            // not as text, and the Connection element becomes the "Connection." prefix of its
            // children's keys.
            doc.LoadXml("<Settings><Connection><Server type=\"System.String\">db1</Server><Port type=\"System.Int32\">5432</Port></Connection></Settings>");
            var list = new PropertyList();

            new XmlPropertySerializer(list).Load(doc.DocumentElement);

            Assert.Equal("db1", list["Connection.Server"]);
            Assert.Equal(5432, list["Connection.Port"]);
        }

        [Fact]
        public void EditorAddsSavesRenamesAndDeletesInTheFile()
        {
            string file = TempFile();
            var seed = new PropertyList();
            seed.Add("Url", "http://localhost:8090");
            new XmlPropertySerializer(seed).Save(file);

            var editor = new XmlPropertyEditor();
            editor.LoadFromFile(file);
            // AddNewProperty returns a property declared as int; it only reaches the file once
            // SaveProperty is called for it.
            var timeout = editor.AddNewProperty("Timeout", typeof(int));
            timeout.Value = 30;
            editor.SaveProperty(timeout);
            // After the rename, SaveProperty is called for the new name; the reread below shows
            // the old key is gone from the file and its value moved to the new one.
            editor.RenameProperty(editor.SelectProperty("Url"), "Address");
            editor.SaveProperty(editor.SelectProperty("Address"));

            var reread = new XmlPropertyEditor();
            reread.LoadFromFile(file);
            Assert.Equal(30, reread.SelectProperty("Timeout").Value);
            Assert.Equal("http://localhost:8090", reread.SelectProperty("Address").Value);
            Assert.Equal(-1, reread.IndexOf("Url"));
            Assert.Null(reread.SelectProperty("Url"));
            // TypeText is the display name of the declared type: "Inteiro" for int.
            Assert.Equal("Inteiro", reread.SelectProperty("Timeout").DataType.TypeText);

            // DeleteProperty changes the file with no separate save, as a fresh serializer loading
            // the same file shows.
            reread.DeleteProperty("Timeout");
            var last = new PropertyList();
            new XmlPropertySerializer(last).Load(file);
            Assert.False(last.Contains("Timeout"));
        }
    }
}
