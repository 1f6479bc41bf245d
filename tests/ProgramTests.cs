/*
 * Integration tests that run the program on an STA thread, connect to its SignalR hub as a web
 * page would, and check what the hub sends back. ProgramFixture is shared by every test in the
 * "Program" collection. It makes three certificates with openssl, adds them to Mono's user store,
 * starts the program and waits for the hub to answer. It then registers client handlers that queue
 * each hub callback in Calls. Tests invoke hub methods with their own connection id and take the
 * reply through Next. A test that restarts the program with Stop and Start must reconnect the
 * shared Connection afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using Certificado.Windows;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json.Linq;
using Xunit;
using Assert = Xunit.Assert;

// Mono's Windows Forms driver is not safe for two threads drawing at once (the program's window and
// the WinForms tests' dialogs), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the program as Program.Main does, on a thread of its own, and stands in for the web
    /// page with the SignalR client: each call back from the hub lands in Calls.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        /// <summary>
        /// Protects the exported PFX files, and certmgr needs it again to import them.
        /// </summary>
        public const string Password = "test";
        private Thread ioThread;

        /// <summary>
        /// Each entry pairs the client method the hub called with its single argument. A
        /// BlockingCollection lets Next wait for a call with a timeout.
        /// </summary>
        public readonly BlockingCollection<KeyValuePair<string, JToken>> Calls = new BlockingCollection<KeyValuePair<string, JToken>>();
        public HubConnection Connection { get; private set; }
        public IHubProxy Hub { get; private set; }
        public string Dir { get; private set; }
        /// <summary>Serial of a signing certificate with its key in the user's store.</summary>
        public string SignerSerial { get; private set; }
        /// <summary>
        /// Added with -nokeys, so the store holds no key for it and the hub's lists must leave it
        /// out.
        /// </summary>
        public string NoKeySerial { get; private set; }
        /// <summary>
        /// Has a key, but its keyUsage allows only keyEncipherment.
        /// </summary>
        public string NoSignatureUsageSerial { get; private set; }

        public ProgramFixture()
        {
            // A fresh directory per run keeps the openssl files of different runs apart.
            Dir = Path.Combine(Path.GetTempPath(), "program-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            // Its revocation list is served by the web system of the XML tests.
            SignerSerial = AddToStore(() => TokenTests.MakeCertificates(Dir, "Ana Signer", "http://localhost:8098/files/ca.crl"), Path.Combine(Dir, "user.key"));
            // MakeLeaf signs with ca.pem and ca.key from Dir.
            NoKeySerial = AddToStore(() => MakeLeaf("Sem Chave", "digitalSignature"), null);
            NoSignatureUsageSerial = AddToStore(() => MakeLeaf("Sem Assinatura", "keyEncipherment"), Path.Combine(Dir, "Sem Assinatura.key"));

            // Start waits up to 200 × 50 ms = 10 s for the hub, and returns even if it never
            // answers.
            Start();
            Connection = new HubConnection(Form1.HubAddress);
            Hub = Connection.CreateHubProxy("TokenHub");
            // The proxy and handlers are set up before Connection.Start, because the SignalR
            // client subscribes only to hubs proxied before it connects.
            foreach (string name in new[] { "addCertificates", "addFile", "fileUploaded", "handleSignError" })
            {
                string method = name;
                Hub.On<JToken>(method, value => Calls.Add(new KeyValuePair<string, JToken>(method, value)));
            }
            Connection.Start().Wait();
        }

        /// <summary>Starts the program and waits until its hub answers.</summary>
        public void Start()
        {
            // Main runs Application.Run on this thread until the window closes. The apartment must
            // be set here, since [STAThread] on Main has no effect on a thread started this way.
            ioThread = new Thread(() => Certificado.Program.Main());
            ioThread.SetApartmentState(ApartmentState.STA);
            ioThread.Start();
            for (int i = 0; i < 200 && !HubAnswers(); i++)
                Thread.Sleep(50);
        }

        /// <summary>Closes the main window and waits for the program to end.</summary>
        public void Stop()
        {
            Form1 form = Form1.Instance;
            // Close must run on the window's own thread. Closing stops the hub in OnFormClosed,
            // and Join then waits up to 10 s for Main to return.
            form.Invoke(new Action(form.Close));
            ioThread.Join(10000);
        }

        public static bool HubAnswers()
        {
            try
            {
                // A refused connection surfaces as a WebException and counts as not answering. Any
                // other exception propagates.
                using (var web = new WebClient())
                    return web.DownloadString(Form1.HubAddress + "/signalr/negotiate?clientProtocol=2.1").Contains("ConnectionId");
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>The next call from the hub, within the time given.</summary>
        public KeyValuePair<string, JToken> Next(int seconds = 60)
        {
            KeyValuePair<string, JToken> call;
            // Fails the test if nothing arrives in time.
            Assert.True(Calls.TryTake(out call, TimeSpan.FromSeconds(seconds)), "no call from the hub");
            return call;
        }

        private string MakeLeaf(string name, string usage)
        {
            string key = Path.Combine(Dir, name + ".key"), pem = Path.Combine(Dir, name + ".pem");
            // The extension file makes keyUsage critical and limited to the usage given. The CSR
            // is written to leaf.csr, which each call overwrites.
            File.WriteAllText(Path.Combine(Dir, name + ".ext"), "keyUsage=critical," + usage + "\n");
            TokenTests.Run("openssl", "req -newkey rsa:2048 -nodes -subj \"/CN=" + name + "\" -keyout \"" + key + "\" -out leaf.csr", Dir);
            TokenTests.Run("openssl", "x509 -req -in leaf.csr -CA ca.pem -CAkey ca.key -CAcreateserial -days 30 -extfile \"" + name + ".ext\" -out \"" + pem + "\"", Dir);
            return pem;
        }

        /// <summary>
        /// Puts a certificate that makePem makes, and its key when one is given, into Mono's CurrentUser\My.
        /// Mono's store does not give back some keys that it imports (a CRT value with a leading zero
        /// byte, about 1 in 60), so such a certificate is made again with a new key.
        /// </summary>
        private string AddToStore(Func<string> makePem, string key)
        {
            // With no key file, only the certificate is exported, and the loop returns after the
            // first attempt without checking for a key.
            string keyArgs = key == null ? "-nokeys" : "-inkey \"" + key + "\"";
            for (int attempt = 0; ; attempt++)
            {
                string pem = makePem(), pfx = Path.ChangeExtension(pem, ".pfx");
                TokenTests.Run("openssl", "pkcs12 -export -in \"" + pem + "\" " + keyArgs + " -out \"" + pfx + "\" -passout pass:" + Password
                    + " -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1", Dir);
                TokenTests.Run("certmgr", "-add -c -p " + Password + " My \"" + pfx + "\"", Dir);
                string serial = new X509Certificate2(File.ReadAllBytes(pem)).SerialNumber;
                if (key == null)
                    return serial;
                TokenTests.Run("certmgr", "-importKey -c -p " + Password + " My \"" + pfx + "\"", Dir);
                using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadOnly);
                    // If the store gives back no key, the loop makes a new certificate with a new
                    // key. The assert stops it on the sixth failure (attempts 0 to 5).
                    if (store.Certificates.Find(X509FindType.FindBySerialNumber, serial, false).Cast<X509Certificate2>().Any(c => c.HasPrivateKey))
                        return serial;
                }
                Assert.True(attempt < 5, "Mono's store gives back no key for " + pem);
            }
        }

        public void Dispose()
        {
            // Stop is skipped when the program is no longer running.
            Connection.Stop();
            if (Form1.Instance != null && ioThread.IsAlive)
                Stop();
        }
    }

    /// <summary>
    /// xUnit builds a single ProgramFixture for all tests in this collection and disposes it after
    /// the last one.
    /// </summary>
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }

    [Collection("Program")]
    public class ProgramTests
    {
        private readonly ProgramFixture ioProgram;

        public ProgramTests(ProgramFixture aoProgram)
        {
            ioProgram = aoProgram;
        }

        [Fact]
        public void StartShowsVersionAndCopyrightAndClosingStopsTheHub()
        {
            Form1 form = Form1.Instance;
            // Control texts are read on the window's thread through Invoke.
            string texts = (string)form.Invoke(new Func<string>(() => string.Join("\n", form.Controls.Cast<Control>().Select(c => c.Text))));
            Assert.Contains(AppInfo.Version, texts);
            Assert.Contains(AppInfo.CopyRightInfo, texts);
            Assert.Equal("1.0.0.0", AppInfo.Version);

            // Pages of the customer's web system come from another origin (Startup's UseCors).
            var preflight = (HttpWebRequest)WebRequest.Create(Form1.HubAddress + "/signalr/negotiate");
            preflight.Method = "OPTIONS";
            preflight.Headers["Origin"] = "https://sistema.example";
            preflight.Headers["Access-Control-Request-Method"] = "GET";
            using (var answer = (HttpWebResponse)preflight.GetResponse())
                Assert.Equal("https://sistema.example", answer.Headers["Access-Control-Allow-Origin"]);

            // After Stop the hub must not answer; after Start it must. The old client connection
            // belonged to the stopped server, so it is restarted for the tests that follow.
            ioProgram.Stop();
            Assert.False(ProgramFixture.HubAnswers());
            ioProgram.Start();
            Assert.True(ProgramFixture.HubAnswers());
            ioProgram.Connection.Stop();
            ioProgram.Connection.Start().Wait();
        }

        [Fact]
        public void ListsTheSigningCertificatesWithAKey()
        {
            // The hub replies only to the connection id it is given, which is why the fixture's
            // own id is passed.
            ioProgram.Hub.Invoke("GetAllCertificates", ioProgram.Connection.ConnectionId).Wait();
            var call = ioProgram.Next();

            Assert.Equal("addCertificates", call.Key);
            // Each certificate's code is its serial number. Both the keyless certificate and the
            // keyEncipherment-only certificate must be missing.
            var codes = call.Value.Select(c => (string)c["code"]).ToList();
            Assert.Contains(ioProgram.SignerSerial, codes);
            Assert.DoesNotContain(ioProgram.NoKeySerial, codes);
            Assert.DoesNotContain(ioProgram.NoSignatureUsageSerial, codes);
            // The description is the subject's common name.
            Assert.Equal("Ana Signer", (string)call.Value.First(c => (string)c["code"] == ioProgram.SignerSerial)["description"]);
        }

        [Fact]
        public void ListsOnlyTheChosenCertificates()
        {
            ioProgram.Hub.Invoke("GetCertificates", ioProgram.Connection.ConnectionId, new[] { ioProgram.SignerSerial, ioProgram.NoKeySerial }).Wait();
            var call = ioProgram.Next();

            Assert.Equal("addCertificates", call.Key);
            // Of the two serials asked for, only the signer's comes back, because the other
            // certificate has no key.
            Assert.Equal(new[] { ioProgram.SignerSerial }, call.Value.Select(c => (string)c["code"]));
        }

        /// <summary>
        /// Yields every descendant depth-first, each parent before its children.
        /// </summary>
        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control inner in All(child))
                    yield return inner;
            }
        }

        [Fact]
        public void PicksAFileInTheOpenFileDialog()
        {
            string file = Path.Combine(ioProgram.Dir, "documento.pdf");
            // The test expects 3000 bytes to be reported as "2KB", that is 3000 / 1024 with the
            // fraction dropped.
            File.WriteAllBytes(file, new byte[3000]);
            // Not waited on yet, because SelectFile returns only after the dialog closes.
            var invoke = ioProgram.Hub.Invoke("SelectFile", ioProgram.Connection.ConnectionId);
            Form dialog = null;
            // Polls up to 100 × 100 ms for the dialog among the open forms.
            for (int i = 0; i < 100 && dialog == null; i++, Thread.Sleep(100))
                dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm");
            // Gives the dialog time to finish showing before its controls are used.
            Thread.Sleep(500);
            // Types the path into the dialog's file name box and presses its Open button.
            dialog.Invoke(new Action(() =>
            {
                var controls = All(dialog).ToList();
                // The visible drop-down combo box is the file name box. The Open button's text is
                // compared with its mnemonic '&' removed.
                controls.OfType<ComboBox>().First(c => c.Visible && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
            }));
            // Lets SelectFile finish before its callback is read.
            invoke.Wait(TimeSpan.FromSeconds(30));
            var call = ioProgram.Next();

            Assert.Equal("addFile", call.Key);
            Assert.Equal(file, (string)call.Value["file"]);
            Assert.Equal("2KB", (string)call.Value["size"]);
        }
    }
}
