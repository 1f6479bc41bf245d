// Stand-in for FirmaXadesNet (not served): upgrade of a XAdES signature to XAdES-X-L. The unsigned
// properties receive the signature timestamp, the certificate and revocation references, the
// timestamp over signature and references, and the certificate and revocation values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using FirmaXadesNet.Clients;
using FirmaXadesNet.Crypto;
using FirmaXadesNet.Signature;
using FirmaXadesNet.Upgraders.Parameters;
using Org.BouncyCastle.X509;

namespace FirmaXadesNet.Upgraders.Parameters
{
    public class UpgradeParameters
    {
        /// <summary>
        /// Revocation data comes only from the CRLs added here; FirmaXadesNet's upgrade parameters
        /// also take OCSP servers, which this stub lacks.
        /// </summary>
        private readonly List<X509Crl> _crls = new List<X509Crl>();

        public UpgradeParameters()
        {
            DigestMethod = DigestMethod.SHA256;
        }

        /// <summary>Source of the timestamps; without one, the timestamps are left out.</summary>
        public ITimeStampClient TimeStampClient { get; set; }
        public DigestMethod DigestMethod { get; set; }
        internal IList<X509Crl> CRLs { get { return _crls; } }

        public void AddCRL(X509Crl crl)
        {
            _crls.Add(crl);
        }
    }
}

namespace FirmaXadesNet.Upgraders
{
    public enum SignatureFormat
    {
        XAdES_BES,
        XAdES_T,
        XAdES_XL
    }

    public class XadesUpgraderService
    {
        public void Upgrade(SignatureDocument signatureDocument, SignatureFormat format, UpgradeParameters parameters)
        {
            XmlElement signature = signatureDocument.Signature;
            var xml = new XadesXml(signature.OwnerDocument);
            XmlElement qualifying = signature.GetElementsByTagName("QualifyingProperties", XadesService.XadesNamespace).Cast<XmlElement>().First();
            XmlElement unsigned = Child(xml, Child(xml, qualifying, "UnsignedProperties"), "UnsignedSignatureProperties");
            XmlElement signatureValue = signature.GetElementsByTagName("SignatureValue", SignedXml.XmlDsigNamespaceUrl).Cast<XmlElement>().First();
            string id = signature.GetAttribute("Id");

            if (parameters.TimeStampClient != null)
                AddTimeStamp(xml, unsigned, "SignatureTimeStamp", id, parameters, signatureValue);
            if (format == SignatureFormat.XAdES_T)
                return;

            List<X509Certificate2> chain = Utils.CertUtil.GetCertChain(signatureDocument.Certificate).ChainElements.Cast<X509ChainElement>()
                .Select(e => e.Certificate).Where(c => c.Thumbprint != signatureDocument.Certificate.Thumbprint).ToList();

            XmlElement certRefs = xml.Add(xml.Add(unsigned, "CompleteCertificateRefs"), "CertRefs");
            foreach (X509Certificate2 certificate in chain)
            {
                XmlElement cert = xml.Add(certRefs, "Cert");
                xml.AddDigest(xml.Add(cert, "CertDigest"), parameters.DigestMethod, parameters.DigestMethod.ComputeHash(certificate.RawData));
                xml.AddIssuerSerial(xml.Add(cert, "IssuerSerial"), certificate);
            }

            XmlElement crlRefs = xml.Add(xml.Add(unsigned, "CompleteRevocationRefs"), "CRLRefs");
            foreach (X509Crl crl in parameters.CRLs)
            {
                XmlElement crlRef = xml.Add(crlRefs, "CRLRef");
                xml.AddDigest(xml.Add(crlRef, "DigestAlgAndValue"), parameters.DigestMethod, parameters.DigestMethod.ComputeHash(crl.GetEncoded()));
                XmlElement identifier = xml.Add(crlRef, "CRLIdentifier");
                xml.Add(identifier, "Issuer", crl.IssuerDN.ToString());
                xml.Add(identifier, "IssueTime", crl.ThisUpdate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
            }

            if (parameters.TimeStampClient != null)
                AddTimeStamp(xml, unsigned, "SigAndRefsTimeStamp", id, parameters,
                    new[] { signatureValue }.Concat(unsigned.ChildNodes.Cast<XmlElement>()).ToArray());

            XmlElement values = xml.Add(unsigned, "CertificateValues");
            foreach (X509Certificate2 certificate in chain)
                xml.Add(values, "EncapsulatedX509Certificate", Convert.ToBase64String(certificate.RawData));
            XmlElement crlValues = xml.Add(xml.Add(unsigned, "RevocationValues"), "CRLValues");
            foreach (X509Crl crl in parameters.CRLs)
                xml.Add(crlValues, "EncapsulatedCRLValue", Convert.ToBase64String(crl.GetEncoded()));
        }

        private static XmlElement Child(XadesXml xml, XmlElement parent, string name)
        {
            return parent.GetElementsByTagName(name, XadesService.XadesNamespace).Cast<XmlElement>().FirstOrDefault() ?? xml.Add(parent, name);
        }

        /// <summary>A timestamp over the exclusive canonical form of the elements, in order.</summary>
        private static void AddTimeStamp(XadesXml xml, XmlElement parent, string name, string signatureId, UpgradeParameters parameters, params XmlElement[] elements)
        {
            var data = new MemoryStream();
            foreach (XmlElement element in elements)
            {
                var transform = new XmlDsigExcC14NTransform();
                var holder = new XmlDocument { PreserveWhitespace = true };
                holder.AppendChild(holder.ImportNode(element, true));
                transform.LoadInput(holder);
                ((Stream)transform.GetOutput(typeof(Stream))).CopyTo(data);
            }
            byte[] token = parameters.TimeStampClient.GetTimeStamp(parameters.DigestMethod.ComputeHash(data.ToArray()), parameters.DigestMethod, true);

            XmlElement timeStamp = xml.Add(parent, name);
            timeStamp.SetAttribute("Id", name + "-" + signatureId);
            xml.AddDs(timeStamp, "CanonicalizationMethod").SetAttribute("Algorithm", SignedXml.XmlDsigExcC14NTransformUrl);
            xml.Add(timeStamp, "EncapsulatedTimeStamp", Convert.ToBase64String(token));
        }
    }
}
