/*
 * Lists the tokens that a PKCS#11 driver can see and summarizes the first valid digital-signature
 * certificate on each one. CreateExplorer loads a vendor driver library, trying a fixed sequence
 * of libraries. GetTokens then uses that explorer to read each token's certificates, convert them
 * to .NET certificates and filter them. The result is one TokenItem per token.
 */
using Net.Pkcs11Interop.PDF;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Certificado.Tokens
{
    /// <summary>
    /// One token's identity. When a signing certificate was found, it also holds that certificate's
    /// name, subject, serial, expiry and type; otherwise those certificate fields stay null.
    /// </summary>
    public class TokenItem
    {
        public string ManufacturerId { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string Label { get; set; }
        public string CertType { get; set; }
        public string CertSerial { get; set; }
        public string CertName { get; set; }
        public string CertSubject { get; set; }
        public string CertDateString { get; set; }
    }
    public class TokenUtils
    {
        private static string ALADIN_READER = "etpkcs11.dll";

        private static string SAFESIGN_READER = "aetpkss1.dll";

        private static string OBERTHUR_READER = "OcsCryptoki.dll";

        private static string GEMALTO_READER = "IDPrimePKCS11.dll";

        /// <summary>
        /// Shared static state that records the library CreateExplorer tried most recently.
        /// </summary>
        private static string _pkcs11Library = "";


        /// <summary>
        /// Tries SafeSign, then Aladdin, then Gemalto, moving on only when the constructor throws.
        /// If the last attempt throws as well, the exception reaches GetTokens' catch.
        /// </summary>
        private static Pkcs11Explorer CreateExplorer()
        {
            try
            {
                _pkcs11Library = SAFESIGN_READER;
                return new Pkcs11Explorer(_pkcs11Library);
            }
            catch
            {
                try
                {
                    _pkcs11Library = ALADIN_READER;
                    return new Pkcs11Explorer(_pkcs11Library);
                }
                catch
                {
                    _pkcs11Library = GEMALTO_READER;
                    return new Pkcs11Explorer(_pkcs11Library);
                }
                
            }
        }


        /// <summary>
        /// Returns an empty list when no driver loads, no token is present, or the driver lookup
        /// or reading a token fails. Token items are built before the method returns.
        /// </summary>
        public static IEnumerable<TokenItem> GetTokens()
        {
            Pkcs11Explorer pkcs11;
            List<Certificate> certificates = new List<Certificate>();
            try
            {
                pkcs11 = CreateExplorer();
                var allTokens = pkcs11.GetTokens().ToList();
                if (allTokens.Count == 0) return new List<TokenItem>();

                // The trailing ToList runs this lambda inside the try, so a failure while reading
                // any single token empties the whole result.
                return allTokens.Select(t =>
                {
                    List<PrivateKey> privateKeys = null;

                    // The out parameter replaces the shared certificates list with this token's
                    // certificates.
                    pkcs11.GetTokenObjects(t, false, string.Empty, out privateKeys, out certificates);

                    X509Certificate2Collection cryptographicCertificates = new X509Certificate2Collection();
                    cryptographicCertificates.AddRange(certificates.Select(c => CertUtils.ToDotNetObject(c.Data)).ToArray());

                    // With validOnly set to true, only certificates that pass validation and carry
                    // the DigitalSignature usage remain. If several match, the first in token
                    // order wins.
                    var cert = cryptographicCertificates.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, true)
                        .ToList()
                        .FirstOrDefault();

                    var tokenItem = new TokenItem
                    {
                        Label = t.Label,
                        ManufacturerId = t.ManufacturerId,
                        Model = t.Model,
                        SerialNumber = t.SerialNumber,
                    };

                    if (cert != null)
                    {
                        tokenItem.CertName = cert.GetNameInfo(X509NameType.SimpleName, false);
                        tokenItem.CertSubject = cert.Subject;
                        tokenItem.CertDateString = cert.GetExpirationDateString();
                        tokenItem.CertSerial = cert.SerialNumber;
                        // Every token that has a matching certificate gets the fixed type "A3".
                        tokenItem.CertType = "A3";
                    }

                    return tokenItem;
                }).ToList();
            }
            catch
            {
                return new List<TokenItem>();
            }
        }
    }
}
