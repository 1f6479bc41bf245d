// Stand-in for iTextSharp 5's iTextSharp.text.pdf.security (the package is not served): detached
// CMS/CAdES signing of a PDF, handed on to iTextSharp.LGPLv2.Core's MakeSignature.
extern alias itext;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using RP = itext::iTextSharp.text.pdf;
using RS = itext::iTextSharp.text.pdf.security;

namespace iTextSharp.text.pdf.security
{
    public enum CryptoStandard
    {
        CMS,
        CADES
    }

    public interface IExternalSignature
    {
        string GetHashAlgorithm();
        string GetEncryptionAlgorithm();
        byte[] Sign(byte[] message);
    }

    public interface ICrlClient
    {
    }

    public interface IOcspClient
    {
    }

    /// <summary>Signs with the private key of an X509Certificate2.</summary>
    public class X509Certificate2Signature : IExternalSignature
    {
        private readonly RS.X509Certificate2Signature _inner;

        public X509Certificate2Signature(X509Certificate2 certificate, string hashAlgorithm)
        {
            _inner = new RS.X509Certificate2Signature(certificate, hashAlgorithm);
        }

        public string GetHashAlgorithm() { return _inner.GetHashAlgorithm(); }
        public string GetEncryptionAlgorithm() { return _inner.GetEncryptionAlgorithm(); }
        public byte[] Sign(byte[] message) { return _inner.Sign(message); }
    }

    /// <summary>An RFC 3161 timestamp authority over HTTP, with optional basic authentication.</summary>
    public class TSAClientBouncyCastle
    {
        internal readonly RP.TsaClientBouncyCastle Inner;

        public TSAClientBouncyCastle(string url) { Inner = new RP.TsaClientBouncyCastle(url); }

        public TSAClientBouncyCastle(string url, string username, string password) { Inner = new RP.TsaClientBouncyCastle(url, username, password); }
    }

    public static class MakeSignature
    {
        /// <summary>
        /// Signs the appearance's document: a detached signature over its byte range, with the
        /// chain's certificates and, when a TSA client is given, a timestamp token.
        /// </summary>
        public static void SignDetached(PdfSignatureAppearance sap, IExternalSignature externalSignature,
            ICollection<Org.BouncyCastle.X509.X509Certificate> chain, ICollection<ICrlClient> crlList, IOcspClient ocspClient,
            TSAClientBouncyCastle tsaClient, int estimatedSize, CryptoStandard sigtype)
        {
            RS.MakeSignature.SignDetached(sap.Inner, new ExternalSignature(externalSignature), chain, null, null,
                tsaClient == null ? null : tsaClient.Inner, estimatedSize,
                sigtype == CryptoStandard.CADES ? RS.CryptoStandard.Cades : RS.CryptoStandard.Cms);
        }

        private class ExternalSignature : RS.IExternalSignature
        {
            private readonly IExternalSignature _signature;

            public ExternalSignature(IExternalSignature signature) { _signature = signature; }

            public string GetHashAlgorithm() { return _signature.GetHashAlgorithm(); }
            public string GetEncryptionAlgorithm() { return _signature.GetEncryptionAlgorithm(); }
            public byte[] Sign(byte[] message) { return _signature.Sign(message); }
        }
    }
}
