/*
 * Exercises the utility classes in one pass each: text files and path search, a delayed delete
 * that fails and only logs, stream compression, registry dictionaries, invoking methods and
 * properties by name through ObjectProxy, XML serialization, image checks, loading assemblies by
 * path, and mail settings read from a PropertyList. A second test compares versions at given
 * levels and calls the private framework check through reflection, relying on the assembly
 * attribute that asks for framework 1.0.0.1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using Dalvatro.SYSADEX.Common;
using Dalvatro.SYSADEX.Util;
using Microsoft.Win32;
using Xunit;
using Assert = Xunit.Assert;

[assembly: SYSADEXVersion("1.0.0.1")]

namespace Tests
{
    public class FilesAndReflectionTests
    {
        /// <summary>
        /// Target for ObjectProxy: a property, a public field, a method with a ref parameter and a
        /// method that changes state.
        /// </summary>
        public class Signer
        {
            public string Name { get; set; }
            public int Count;
            public string Greet(string asName) { return "Olá " + asName; }
            public void Next(ref int aiValue) { aiValue++; }
            public int Tick() { return ++Count; }
        }

        [Fact]
        public void FilesStreamsRegistryReflectionAndSerializationWork()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            FileUtils.SaveTextFile(Path.Combine(dir, "a.txt"), new List<string> { "linha 1", "linha 2" }, false);
            Assert.Equal(new[] { "linha 1", "linha 2" }, FileUtils.LoadTextFile(Path.Combine(dir, "a.txt")));
            // The search path is a PathSeparator-joined list; the first entry does not exist, so
            // the file is found in the second.
            Assert.Equal(Path.Combine(dir, "a.txt"), FileUtils.FindFile("a.txt", "/nowhere" + Path.PathSeparator + dir));
            Assert.Null(FileUtils.FindFile("b.txt", dir));

            // A file that cannot be deleted: the delayed delete logs the failure, and the process goes on.
            var log = new log4net.Appender.MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(log);
            // /proc/self/status cannot be deleted, so the delayed delete logs an error whose
            // message is the path.
            FileUtils.DelayedDeleteFile("/proc/self/status", 10, true);
            // Polls for up to 100 times 20 ms, two seconds, until the delayed delete has logged
            // something.
            for (int i = 0; i < 100 && log.GetEvents().Length == 0; i++) System.Threading.Thread.Sleep(20);
            Assert.Contains(log.GetEvents(), e => e.Level == log4net.Core.Level.Error && (string)e.MessageObject == "/proc/self/status");

            byte[] packed = StreamUtils.Compress(new MemoryStream(Encoding.UTF8.GetBytes("documento assinado")));
            // Decompressing the compressed bytes must give back the original text.
            Assert.Equal("documento assinado", new StreamReader(StreamUtils.Decompress(packed)).ReadToEnd());

            // A random subkey keeps test runs apart; SetDictionary writes each entry as a value
            // and ClearKey removes them all.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\SYSADEXTests\" + Guid.NewGuid().ToString("N")))
            {
                RegistryUtils.SetDictionary(key, new Dictionary<string, string> { { "Url", "http://localhost:8090" } });
                Assert.Equal("http://localhost:8090", RegistryUtils.GetDictionary<string>(key)["Url"]);
                RegistryUtils.ClearKey(key);
                Assert.Empty(key.GetValueNames());
            }

            var proxy = new ObjectProxy(new Signer(), false);
            Assert.Equal("Olá Ana", proxy.Invoke("Greet", "Ana"));
            proxy.SetProperty("Name", "Bia");
            Assert.Equal("Bia", proxy.GetProperty("Name"));
            proxy.BeginInvoke("Next", 1);
            // Next is prepared with one argument, aiValue is set to 41 and marked true, and Invoke
            // with no arguments runs the prepared call.
            proxy.Add("aiValue", 41, true);
            proxy.Invoke();
            // The indexer returns 42, the value Next wrote through its ref parameter.
            Assert.Equal(42, proxy["aiValue"]);
            proxy.BeginInvoke("Tick", 0);
            // Tick with no arguments returns 1, its first increment of Count, as the result of
            // Invoke.
            Assert.Equal(1, proxy.Invoke());
            // A proxy with no target object throws on Invoke.
            Assert.Throws<Exception>(() => new ObjectProxy().Invoke());

            var serializer = new Dalvatro.SYSADEX.Common.Serialization.XmlSerializer();
            var node = serializer.Serialize(new List<string> { "a", "b" });
            Assert.Equal(new List<string> { "a", "b" }, serializer.Deserialize<List<string>>(node));
            // Deserialization also takes XML text with a declaration and a non-ASCII character.
            Assert.Equal(new List<string> { "Café" }, serializer.Deserialize<List<string>>("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ArrayOfString><string>Café</string></ArrayOfString>"));

            using (var bitmap = new Bitmap(2, 2))
            using (var png = new MemoryStream())
            {
                bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                png.Position = 0;
                // A real 2x2 PNG counts as an image; three arbitrary bytes below do not.
                Assert.True(ImageUtils.IsValidImage(png));
            }
            Assert.False(ImageUtils.IsValidImage(new MemoryStream(new byte[] { 1, 2, 3 })));

            Assert.Equal(typeof(Signer).Assembly.FullName, new RemoteReflector().GetAssembly(typeof(Signer).Assembly.Location).FullName);
            // A path to a missing assembly gives InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new RemoteReflector().GetAssembly(Path.Combine(dir, "none.dll")));

            var mail = new PropertyList();
            mail.Add("Email.SMTPServer", "localhost");
            mail.Add("Email.SMTPPort", (short)25);
            Assert.Equal("localhost", new MailConfig(mail).SMTPServer);
            // The port stored as a short is read back as 25.
            Assert.Equal(25, new MailConfig(mail).SMTPPort);
        }

        [Fact]
        public void VersionChecksCompareTheLevelAskedAndFindReferencedFrameworkAssemblies()
        {
            Assert.True(VersionUtils.CheckCompatibility(new Version(1, 2, 3, 4), new Version(1, 2, 9, 0), VersionUtils.CheckLevels.Minor));
            // At MinRevision the revision counts, so versions differing only by revision 4 against
            // 3 fail.
            Assert.False(VersionUtils.CheckCompatibility(new Version(1, 2, 3, 4), new Version(1, 2, 3, 3), VersionUtils.CheckLevels.MinRevision));
            Assert.Equal(new Version(1, 0, 0, 0), VersionUtils.GetFileVersion(typeof(PropertyList).Assembly));

            // This assembly asks for framework 1.0.0.1 and references Dalvatro.SYSADEX 1.0.0.0.
            MethodInfo check = typeof(SYSADEXVersionChecker).GetMethod("CheckAppCompatibility", BindingFlags.NonPublic | BindingFlags.Static);
            // The check is private static, so it is called by reflection; an exception it throws
            // arrives wrapped in TargetInvocationException, with the SYSADEXException inside.
            var error = Assert.Throws<TargetInvocationException>(() => check.Invoke(null, new object[] { typeof(FilesAndReflectionTests).Assembly, typeof(PropertyList).Assembly }));
            Assert.IsType<SYSADEXException>(error.InnerException);
        }
    }
}
