// Stand-in for FirmaXadesNet (not served): the signing parameters that FileSigning sets.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace FirmaXadesNet.Crypto
{
    /// <summary>The signer's certificate and its private key.</summary>
    public class Signer : IDisposable
    {
        public Signer(X509Certificate2 certificate)
        {
            Certificate = certificate;
            SigningKey = certificate.GetRSAPrivateKey() ?? (RSA)certificate.PrivateKey;
        }

        public X509Certificate2 Certificate { get; private set; }
        public AsymmetricAlgorithm SigningKey { get; private set; }

        public void Dispose()
        {
        }
    }

    public class SignatureMethod
    {
        /// <summary>
        /// Only RSA-SHA256 is defined here; FirmaXadesNet also has SHA-1 and SHA-512 variants.
        /// </summary>
        public static readonly SignatureMethod RSAwithSHA256 = new SignatureMethod("http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");

        private SignatureMethod(string uri) { URI = uri; }

        public string URI { get; private set; }
    }

    public class DigestMethod
    {
        /// <summary>
        /// Only SHA-256 is defined here, and ComputeHash always uses it; FirmaXadesNet also has
        /// SHA-1 and SHA-512.
        /// </summary>
        public static readonly DigestMethod SHA256 = new DigestMethod("http://www.w3.org/2001/04/xmlenc#sha256", "2.16.840.1.101.3.4.2.1");

        private DigestMethod(string uri, string oid)
        {
            URI = uri;
            Oid = oid;
        }

        public string URI { get; private set; }
        public string Oid { get; private set; }

        public byte[] ComputeHash(byte[] data)
        {
            using (var hash = System.Security.Cryptography.SHA256.Create())
                return hash.ComputeHash(data);
        }
    }
}

namespace FirmaXadesNet.Signature.Parameters
{
    using FirmaXadesNet.Crypto;

    /// <summary>
    /// Only two packagings exist here; FirmaXadesNet also has detached kinds.
    /// </summary>
    public enum SignaturePackaging
    {
        ENVELOPED,
        ENVELOPING
    }

    public class SignaturePolicyInfo
    {
        public string PolicyIdentifier { get; set; }
        public DigestMethod PolicyDigestAlgorithm { get; set; }
        /// <summary>The policy document's digest, in base64.</summary>
        public string PolicyHash { get; set; }
        public string PolicyUri { get; set; }
    }

    public class SignatureXPathExpression
    {
        public string XPathExpression { get; set; }
    }

    public class DataFormat
    {
        public string MimeType { get; set; }
    }

    public static class MimeTypeInfo
    {
        /// <summary>
        /// Knows only .xml, .pdf and .txt and gives application/octet-stream for any other
        /// extension; FirmaXadesNet maps far more extensions.
        /// </summary>
        public static string GetMimeType(string fileName)
        {
            switch (System.IO.Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".xml": return "text/xml";
                case ".pdf": return "application/pdf";
                case ".txt": return "text/plain";
                default: return "application/octet-stream";
            }
        }
    }

    public class SignatureParameters
    {
        public SignatureParameters()
        {
            SignatureMethod = SignatureMethod.RSAwithSHA256;
            DigestMethod = DigestMethod.SHA256;
            SigningDate = DateTime.Now;
        }

        public SignatureMethod SignatureMethod { get; set; }
        public DigestMethod DigestMethod { get; set; }
        public DateTime SigningDate { get; set; }
        public SignaturePolicyInfo SignaturePolicyInfo { get; set; }
        public SignaturePackaging SignaturePackaging { get; set; }
        /// <summary>The id of the element to sign; the whole document when empty.</summary>
        public string ElementIdToSign { get; set; }
        /// <summary>The element that receives the signature.</summary>
        public SignatureXPathExpression SignatureDestination { get; set; }
        public DataFormat DataFormat { get; set; }
        public Signer Signer { get; set; }
    }
}
