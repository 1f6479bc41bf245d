/*
 * Lists PKCS#11 tokens through TokenUtils, with SoftHSM2 as the device and certificates made by
 * openssl. Run starts an external tool and fails on a nonzero exit code; MakeCertificates builds a
 * CA and a user certificate it signs. The test first checks that no token is found without the
 * driver link. It then initializes two SoftHSM tokens, writes the certificate to one of them,
 * links the driver, and expects both tokens, with certificate details only on the first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Certificado.Tokens;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
    /// <summary>
    /// SoftHSM2 stands in for the token device. tests/run.sh puts PKCS11_DRIVERS on
    /// LD_LIBRARY_PATH; a link named like the SafeSign driver there loads SoftHSM.
    /// </summary>
    public class TokenTests
    {
        internal static string Run(string asFile, string asArgs, string asDir = null)
        {
            // Relative file names in the tool arguments resolve against the working directory,
            // which is the temporary folder unless a directory is given.
            var info = new ProcessStartInfo(asFile, asArgs) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = asDir ?? Path.GetTempPath() };
            using (var process = Process.Start(info))
            {
                // Output and error text are joined so that a failing tool's messages appear in the
                // exception.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0) throw new InvalidOperationException(asFile + " " + asArgs + ": " + output);
                return output;
            }
        }

        /// <summary>
        /// A test CA, trusted by Mono's store, and a signing certificate that it issued. Each CA gets
        /// a name of its own, so that chains are not built on an older one.
        /// </summary>
        internal static string MakeCertificates(string asDir, string asName, string asCrlUrl = null)
        {
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 30 -subj \"/CN=Certificado Test CA " + Guid.NewGuid().ToString("N") + "\" -keyout ca.key -out ca.pem "
                + "-addext basicConstraints=critical,CA:TRUE -addext keyUsage=critical,keyCertSign,cRLSign", asDir);
            Run("openssl", "req -newkey rsa:2048 -nodes -subj \"/CN=" + asName + "\" -keyout user.key -out user.csr", asDir);
            // The user certificate gets signing key usages, and a CRL distribution point only when
            // a URL is passed.
            File.WriteAllText(Path.Combine(asDir, "user.ext"), "keyUsage=critical,digitalSignature,nonRepudiation\n"
                + (asCrlUrl == null ? "" : "crlDistributionPoints=URI:" + asCrlUrl + "\n"));
            Run("openssl", "x509 -req -in user.csr -CA ca.pem -CAkey ca.key -CAcreateserial -days 30 -extfile user.ext -out user.pem", asDir);
            // cert-sync with --user adds the CA to Mono's per-user store, so chains built by the
            // code under test can end at it.
            Run("cert-sync", "--quiet --user ca.pem", asDir);
            return Path.Combine(asDir, "user.pem");
        }

        [Fact]
        public void ListsTokensWithTheirSigningCertificate()
        {
            string drivers = Environment.GetEnvironmentVariable("PKCS11_DRIVERS");
            Assert.False(string.IsNullOrEmpty(drivers), "PKCS11_DRIVERS must be on LD_LIBRARY_PATH (tests/run.sh)");
            string driver = Path.Combine(drivers, "aetpkss1.dll");
            Directory.CreateDirectory(drivers);
            // Any link left by an earlier run is removed first, so the first GetTokens call finds
            // no driver and must return an empty list.
            if (File.Exists(driver)) File.Delete(driver);
            Assert.Empty(TokenUtils.GetTokens());

            string dir = Path.Combine(Path.GetTempPath(), "tokens-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "store"));
            File.WriteAllText(Path.Combine(dir, "softhsm2.conf"), "directories.tokendir = " + Path.Combine(dir, "store") + "\nobjectstore.backend = file\n");
            // The variable is set in this process, so the softhsm2-util runs started below and the
            // library loaded later use the private store and see only tokens made here.
            Environment.SetEnvironmentVariable("SOFTHSM2_CONF", Path.Combine(dir, "softhsm2.conf"));
            // --free initializes the token in the next free slot, so the two calls give two
            // tokens.
            Run("softhsm2-util", "--init-token --free --label \"Token A\" --pin 1234 --so-pin 0000");
            Run("softhsm2-util", "--init-token --free --label \"Token B\" --pin 1234 --so-pin 0000");
            string pem = MakeCertificates(dir, "Ana Signer");
            Run("openssl", "x509 -in " + pem + " -outform DER -out user.der", dir);
            // The certificate is written only to Token A, under id 01, which is why only the first
            // sorted token has certificate data.
            Run("pkcs11-tool", "--module /usr/lib/softhsm/libsofthsm2.so --token-label \"Token A\" --login --pin 1234 --write-object user.der --type cert --id 01 --label user", dir);
            Run("ln", "-s /usr/lib/softhsm/libsofthsm2.so " + driver);

            // Sorting by label makes the order fixed; labels and other fields are padded, hence
            // the Trim calls.
            var tokens = TokenUtils.GetTokens().OrderBy(t => t.Label).ToList();

            Assert.Equal(new[] { "Token A", "Token B" }, tokens.Select(t => t.Label.Trim()));
            Assert.All(tokens, t => Assert.Equal("SoftHSM project", t.ManufacturerId.Trim()));
            Assert.All(tokens, t => Assert.Equal("SoftHSM v2", t.Model.Trim()));
            Assert.All(tokens, t => Assert.False(string.IsNullOrWhiteSpace(t.SerialNumber)));
            Assert.Equal("Ana Signer", tokens[0].CertName);
            Assert.Equal("CN=Ana Signer", tokens[0].CertSubject);
            // A certificate found on a token is reported with type "A3".
            Assert.Equal("A3", tokens[0].CertType);
            Assert.False(string.IsNullOrEmpty(tokens[0].CertSerial));
            Assert.False(string.IsNullOrEmpty(tokens[0].CertDateString));
            // Token B holds no certificate, so its certificate fields stay null.
            Assert.Null(tokens[1].CertName);
            Assert.Null(tokens[1].CertType);
        }
    }
}
