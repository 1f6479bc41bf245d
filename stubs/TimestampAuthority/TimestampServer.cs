// Stand-in for a timestamp authority (none can be reached here): answers RFC 3161 requests posted
// over HTTP with tokens signed by a key and certificate of its own. When it is given a user name
// and password, a request that sends other credentials is refused with 401.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

namespace TimestampAuthority
{
    public class TimestampServer : IDisposable
    {
        private const string PolicyOid = "1.2.3.4.1";
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _user;
        private readonly string _password;
        private readonly AsymmetricCipherKeyPair _key;
        private long _serial;

        /// <summary>Serves at http://localhost:port/tsa; user and password may be null.</summary>
        public TimestampServer(int port, string user, string password)
        {
            _user = user;
            _password = password;
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            _key = generator.GenerateKeyPair();
            Certificate = MakeCertificate(_key);
            Url = "http://localhost:" + port + "/tsa";
            _listener.Prefixes.Add("http://localhost:" + port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; private set; }
        public X509Certificate Certificate { get; private set; }
        /// <summary>How many requests it has answered with a token.</summary>
        public int Issued { get { return (int)Interlocked.Read(ref _serial); } }

        private static X509Certificate MakeCertificate(AsymmetricCipherKeyPair key)
        {
            var generator = new X509V3CertificateGenerator();
            var name = new X509Name("CN=Certificado Test TSA");
            generator.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            generator.SetPublicKey(key.Public);
            generator.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.id_kp_timeStamping));
            return generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", key.Private));
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception e)
                {
                    context.Response.StatusCode = 400;
                    Write(context.Response, "text/plain", Encoding.UTF8.GetBytes(e.Message));
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            if (!Authorized(context.Request.Headers["Authorization"]))
            {
                context.Response.StatusCode = 401;
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"tsa\"");
                Write(context.Response, "text/plain", Encoding.UTF8.GetBytes("Unauthorized"));
                return;
            }
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            var request = new TimeStampRequest(body);
            var tokens = new TimeStampTokenGenerator(_key.Private, Certificate, request.MessageImprintAlgOid, PolicyOid);
            tokens.SetCertificates(CollectionUtilities.CreateStore(new[] { Certificate }));
            var responses = new TimeStampResponseGenerator(tokens, TspAlgorithms.Allowed);
            TimeStampResponse response = responses.Generate(request, BigInteger.ValueOf(Interlocked.Increment(ref _serial)), DateTime.UtcNow);
            Write(context.Response, "application/timestamp-reply", response.GetEncoded());
        }

        /// <summary>Credentials are checked when the server has them and the client sends them.</summary>
        private bool Authorized(string header)
        {
            if (_user == null || string.IsNullOrEmpty(header))
                return true;
            if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;
            string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            return credentials == _user + ":" + _password;
        }

        private static void Write(HttpListenerResponse response, string contentType, byte[] data)
        {
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    public static class Program
    {
        /// <summary>TimestampAuthority.exe [port] [user password]: serves until stopped.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8091;
            using (var server = new TimestampServer(port, args.Length > 2 ? args[1] : null, args.Length > 2 ? args[2] : null))
            {
                Console.WriteLine("Timestamp authority at " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
