// Stand-in for FirmaXadesNet (not served): XAdES signatures made with SignedXml. The signed
// properties carry the signing time, the signing certificate and the signature policy.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using FirmaXadesNet.Signature;
using FirmaXadesNet.Signature.Parameters;

namespace FirmaXadesNet.Signature
{
    /// <summary>A document and one XAdES signature in it.</summary>
    public class SignatureDocument
    {
        /// <summary>
        /// This stub keeps the document, signature element and certificate internal, while
        /// FirmaXadesNet's SignatureDocument exposes its XML document publicly.
        /// </summary>
        internal XmlDocument Document { get; set; }
        internal XmlElement Signature { get; set; }
        internal X509Certificate2 Certificate { get; set; }

        public void Save(string fileName)
        {
            using (var writer = XmlWriter.Create(fileName, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                Document.Save(writer);
        }
    }
}

namespace FirmaXadesNet
{
    public class XadesService
    {
        internal const string XadesNamespace = "http://uri.etsi.org/01903/v1.3.2#";

        /// <summary>
        /// ENVELOPED: signs the element whose id the parameters name, placing the signature inside
        /// the destination element. ENVELOPING: the signature envelops the whole document.
        /// </summary>
        public SignatureDocument Sign(Stream input, SignatureParameters parameters)
        {
            var document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            document.Load(input);
            return Sign(document, parameters);
        }

        /// <summary>Adds another signature, with these parameters, to the signed document.</summary>
        public SignatureDocument CoSign(SignatureDocument signatureDocument, SignatureParameters parameters)
        {
            return Sign(signatureDocument.Document, parameters);
        }

        /// <summary>Every signature of the document.</summary>
        public SignatureDocument[] Load(Stream input)
        {
            var document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            document.Load(input);
            return document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Cast<XmlElement>()
                .Select(signature => new SignatureDocument { Document = document, Signature = signature, Certificate = ReadCertificate(signature) })
                .ToArray();
        }

        private static X509Certificate2 ReadCertificate(XmlElement signature)
        {
            var certificate = signature.GetElementsByTagName("X509Certificate", SignedXml.XmlDsigNamespaceUrl).Cast<XmlElement>().FirstOrDefault();
            return certificate == null ? null : new X509Certificate2(Convert.FromBase64String(certificate.InnerText));
        }

        private SignatureDocument Sign(XmlDocument document, SignatureParameters parameters)
        {
            string id = Guid.NewGuid().ToString("N");
            X509Certificate2 certificate = parameters.Signer.Certificate;
            var signedXml = new XadesSignedXml(document) { SigningKey = parameters.Signer.SigningKey };
            signedXml.Signature.Id = "Signature-" + id;
            signedXml.SignedInfo.SignatureMethod = parameters.SignatureMethod.URI;
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;

            Reference content;
            XmlElement destination = null;
            if (parameters.SignaturePackaging == SignaturePackaging.ENVELOPED)
            {
                content = new Reference("#" + parameters.ElementIdToSign);
                content.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                content.AddTransform(new XmlDsigC14NTransform());
                string destinationPath = parameters.SignatureDestination != null ? parameters.SignatureDestination.XPathExpression : "//*[@id='" + parameters.ElementIdToSign + "']";
                destination = (XmlElement)document.SelectSingleNode(destinationPath);
                if (destination == null)
                    throw new InvalidOperationException("Signature destination not found: " + destinationPath);
            }
            else
            {
                var data = new DataObject { Id = "Object-" + id, Data = document.ChildNodes.Cast<XmlNode>().Where(n => n.NodeType == XmlNodeType.Element).ToNodeList() };
                signedXml.AddObject(data);
                content = new Reference("#" + data.Id);
                content.AddTransform(new XmlDsigExcC14NTransform());
            }
            content.Id = "Reference-" + id;
            content.DigestMethod = parameters.DigestMethod.URI;
            signedXml.AddReference(content);

            XmlElement qualifying = QualifyingProperties(document, signedXml.Signature.Id, "SignedProperties-" + id, content.Id, certificate, parameters);
            signedXml.SignedProperties = (XmlElement)qualifying.FirstChild;
            signedXml.AddObject(new DataObject { Data = new[] { qualifying }.ToNodeList() });
            var properties = new Reference("#SignedProperties-" + id) { Type = "http://uri.etsi.org/01903#SignedProperties", DigestMethod = parameters.DigestMethod.URI };
            properties.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(properties);

            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificate));
            signedXml.KeyInfo = keyInfo;
            signedXml.ComputeSignature();

            XmlElement signature = signedXml.GetXml();
            XmlDocument result = document;
            if (destination != null)
            {
                signature = (XmlElement)document.ImportNode(signature, true);
                destination.AppendChild(signature);
            }
            else
            {
                result = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
                result.AppendChild(result.CreateXmlDeclaration("1.0", "UTF-8", null));
                signature = (XmlElement)result.ImportNode(signature, true);
                result.AppendChild(signature);
            }
            return new SignatureDocument { Document = result, Signature = signature, Certificate = certificate };
        }

        private static XmlElement QualifyingProperties(XmlDocument document, string signatureId, string propertiesId, string referenceId, X509Certificate2 certificate, SignatureParameters parameters)
        {
            var xml = new XadesXml(document);
            XmlElement qualifying = xml.Element("QualifyingProperties");
            qualifying.SetAttribute("xmlns:xades", XadesNamespace);
            qualifying.SetAttribute("xmlns:ds", SignedXml.XmlDsigNamespaceUrl);
            qualifying.SetAttribute("Target", "#" + signatureId);
            XmlElement signedProperties = xml.Add(qualifying, "SignedProperties");
            signedProperties.SetAttribute("Id", propertiesId);
            XmlElement signatureProperties = xml.Add(signedProperties, "SignedSignatureProperties");
            xml.Add(signatureProperties, "SigningTime", parameters.SigningDate.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture));

            XmlElement cert = xml.Add(xml.Add(signatureProperties, "SigningCertificate"), "Cert");
            xml.AddDigest(xml.Add(cert, "CertDigest"), parameters.DigestMethod, parameters.DigestMethod.ComputeHash(certificate.RawData));
            xml.AddIssuerSerial(xml.Add(cert, "IssuerSerial"), certificate);

            SignaturePolicyInfo policy = parameters.SignaturePolicyInfo;
            if (policy != null)
            {
                XmlElement policyId = xml.Add(xml.Add(signatureProperties, "SignaturePolicyIdentifier"), "SignaturePolicyId");
                xml.Add(xml.Add(policyId, "SigPolicyId"), "Identifier", policy.PolicyIdentifier);
                xml.AddDigest(xml.Add(policyId, "SigPolicyHash"), policy.PolicyDigestAlgorithm, Convert.FromBase64String(policy.PolicyHash));
                if (!string.IsNullOrEmpty(policy.PolicyUri))
                    xml.Add(xml.Add(xml.Add(policyId, "SigPolicyQualifiers"), "SigPolicyQualifier"), "SPURI", policy.PolicyUri);
            }

            if (parameters.DataFormat != null && !string.IsNullOrEmpty(parameters.DataFormat.MimeType))
            {
                XmlElement format = xml.Add(xml.Add(signedProperties, "SignedDataObjectProperties"), "DataObjectFormat");
                format.SetAttribute("ObjectReference", "#" + referenceId);
                xml.Add(format, "MimeType", parameters.DataFormat.MimeType);
            }
            return qualifying;
        }

        /// <summary>Finds the signed properties, which sit inside an object of the signature, by id.</summary>
        private class XadesSignedXml : SignedXml
        {
            public XadesSignedXml(XmlDocument document) : base(document) { }

            public XmlElement SignedProperties { get; set; }

            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                if (SignedProperties != null && SignedProperties.GetAttribute("Id") == idValue)
                    return SignedProperties;
                return base.GetIdElement(document, idValue);
            }
        }
    }

    /// <summary>Builds XAdES and XML-DSig elements with the xades: and ds: prefixes.</summary>
    internal class XadesXml
    {
        private readonly XmlDocument _document;

        public XadesXml(XmlDocument document) { _document = document; }

        public XmlElement Element(string name) { return _document.CreateElement("xades", name, XadesService.XadesNamespace); }

        public XmlElement Add(XmlElement parent, string name, string text = null)
        {
            XmlElement element = (XmlElement)parent.AppendChild(Element(name));
            if (text != null)
                element.InnerText = text;
            return element;
        }

        public XmlElement AddDs(XmlElement parent, string name, string text = null)
        {
            XmlElement element = (XmlElement)parent.AppendChild(_document.CreateElement("ds", name, SignedXml.XmlDsigNamespaceUrl));
            if (text != null)
                element.InnerText = text;
            return element;
        }

        public void AddDigest(XmlElement parent, Crypto.DigestMethod method, byte[] digest)
        {
            AddDs(parent, "DigestMethod").SetAttribute("Algorithm", method.URI);
            AddDs(parent, "DigestValue", Convert.ToBase64String(digest));
        }

        public void AddIssuerSerial(XmlElement parent, X509Certificate2 certificate)
        {
            AddDs(parent, "X509IssuerName", certificate.Issuer);
            AddDs(parent, "X509SerialNumber", new System.Numerics.BigInteger(certificate.GetSerialNumber().Concat(new byte[] { 0 }).ToArray()).ToString());
        }
    }

    internal static class NodeListExtensions
    {
        /// <summary>The nodes as an XmlNodeList, for DataObject.Data.</summary>
        public static XmlNodeList ToNodeList(this IEnumerable<XmlNode> nodes)
        {
            var holder = new XmlDocument().CreateElement("holder");
            foreach (XmlNode node in nodes.ToList())
                holder.AppendChild(holder.OwnerDocument.ImportNode(node, true));
            return holder.ChildNodes;
        }
    }
}
