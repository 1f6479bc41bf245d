using FirmaXadesNet;
using FirmaXadesNet.Clients;
using FirmaXadesNet.Crypto;
using FirmaXadesNet.Signature;
using FirmaXadesNet.Signature.Parameters;
using FirmaXadesNet.Upgraders;
using FirmaXadesNet.Upgraders.Parameters;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Dalvatro.SYSADEX.Common;

namespace FileSigning {
    /// <summary>
    /// Signs XML with the XAdES policies of the Brazilian infrastructure and, when it is
    /// timestamped, upgrades the signature to XAdES-X-L with revocation lists.
    /// </summary>
    public class XmlSigner {
        /// <summary>
        /// Assina um arquivo XML com política XADES
        /// </summary>
        /// <param name="certificate">Certificado a ser utilizado</param>
        /// <param name="sourceFile">Arquivo origem</param>
        /// <param name="tagName">Tag a ser assinada</param>
        /// <param name="targetFile">Arquivo de destino</param>
        /// <param name="timestampInfo">Informações para a geração de timeStamp</param>
        public static void SignFileWithXades(X509Certificate2 certificate, string sourceFile, string tagName, string targetFile, TimestampInfo timestampInfo) {
            // Get common signature parameters.
            SignatureParameters parameters = GetParameters(sourceFile, tagName, timestampInfo != null);

            // Create the signed XML.
            XadesService xadesService = new XadesService();

            // This is always null here, so the co-sign branch never runs and each call makes a
            // fresh signature.
            SignatureDocument xadesSignatureDocument = null;
            using (parameters.Signer = new Signer(certificate)) {
                if (xadesSignatureDocument != null) {
                    xadesSignatureDocument = xadesService.CoSign(xadesSignatureDocument, parameters);
                } else {
                    using (FileStream docToBeSigned = new FileStream(sourceFile, FileMode.Open)) {
                        xadesSignatureDocument = xadesService.Sign(docToBeSigned, parameters);
                    }
                }
            }

            // The RB policy has no timestamp, and the XL profile needs timestamps: the signature is
            // saved as it is.
            if (timestampInfo == null) {
                xadesSignatureDocument.Save(targetFile);
                return;
            }

            // Upgrade the signature to XAdES-X-L profile.
            var upgradeParameters = new UpgradeParameters();
            // The timestamp client is the upgrader's source for the timestamps that the XL profile
            // needs.
            upgradeParameters.TimeStampClient = CreateTSAClient(timestampInfo);
            upgradeParameters.DigestMethod = DigestMethod.SHA256;
            // Revocation lists from every certificate in the chain are embedded, so each issuer's
            // list must be reachable when this runs.
            var certChain = FirmaXadesNet.Utils.CertUtil.GetCertChain(certificate);
            var elementsEnumerator = certChain.ChainElements.GetEnumerator();
            while (elementsEnumerator.MoveNext()) {
                var certChainElement = elementsEnumerator.Current;
                var crls = FirmaXadesNet.Utils.CertUtil.GetCRLs(certChainElement.Certificate);
                foreach (var crl in crls) {
                    upgradeParameters.AddCRL(crl);
                }
            }

            XadesUpgraderService xadesUpgrader = new XadesUpgraderService();
            xadesUpgrader.Upgrade(xadesSignatureDocument, SignatureFormat.XAdES_XL, upgradeParameters);

            // Save signed XML.
            xadesSignatureDocument.Save(targetFile);
        }

        /// <summary>
        /// Recupera as informações da assinatura mais recente
        /// </summary>
        /// <param name="sourceFile">Arquivo assinado</param>
        /// <returns>SignatureDocument</returns>
        private static SignatureDocument GetDocToCoSign(string sourceFile) {
            XadesService xadesService = new XadesService();
            using (FileStream signFile = new FileStream(sourceFile, FileMode.Open)) {
                try {
                    SignatureDocument[] signatures = xadesService.Load(signFile);
                    return signatures[signatures.Count() - 1];
                } catch (Exception) {
                    return null;
                }
            }
        }

        /// <summary>
        /// Recupera os parâmetros para efetuar a assinatura
        /// </summary>
        /// <param name="sourceFile">Arquivo a ser assindo</param>
        /// <param name="tagName">Tag xml a ser assinada</param>
        /// <returns>SignatureParameters</returns>
        private static SignatureParameters GetParameters(string sourceFile, string tagName, bool useTimestamp) {
            SignatureParameters parameters = new SignatureParameters();

            parameters.SignatureMethod = SignatureMethod.RSAwithSHA256;
            parameters.SigningDate = Utils.GetWebTime();

            // Chooses the policy: RB without a timestamp, RA with a timestamp and no tag, and the
            // default RC with a timestamp and a tag. Each hash must match its policy document.
            string policyIdentifier = "urn:oid:2.16.76.1.7.1.9.2.4";
            DigestMethod policyDigestAlgorithm = DigestMethod.SHA256;
            string policyHash = "JMLUkTNofr0oLNIBbVn5FMnQ0QE/XoDOgSTHP5MJbd4=";
            string policyUri = "http://politicas.icpbrasil.gov.br/PA_AD_RC_v2_4.xml";

            if (!useTimestamp) {
                policyIdentifier = "urn:oid:2.16.76.1.7.1.6.2.4";
                policyHash = "V1oxev3+Z5tia7oVifHtePiXskTb6LP9K1QE2u1zoV4=";
                policyUri = "http://politicas.icpbrasil.gov.br/PA_AD_RB_v2_4.xml";
            } else if (string.IsNullOrEmpty(tagName)) {
                policyIdentifier = "urn:oid:2.16.76.1.7.1.10.2.4";
                policyHash = "4MEGXPRYURDgkJwXyjsIT4KKq2JfH9aZcW3HbUPWD24=";
                policyUri = "http://politicas.icpbrasil.gov.br/PA_AD_RA_v2_4.xml";
            }

            parameters.SignaturePolicyInfo = new SignaturePolicyInfo() {
                PolicyIdentifier = policyIdentifier,
                PolicyDigestAlgorithm = policyDigestAlgorithm,
                PolicyHash = policyHash,
                PolicyUri = policyUri
            };

            // With a tag given, the signature is enveloped instead: SignatureDestination below
            // places it inside the chosen element.
            parameters.SignaturePackaging = SignaturePackaging.ENVELOPING;


            if (!string.IsNullOrEmpty(tagName)) {
                parameters.SignaturePackaging = SignaturePackaging.ENVELOPED;
                XmlDocument doc = new XmlDocument();
                // A null resolver stops external entities and DTDs from being fetched while the
                // document loads.
                doc.XmlResolver = null;
                doc.Load(sourceFile);

                // Only the first matching element is used; if there is no match or no id
                // attribute, a NullReferenceException is thrown.
                XmlNode nodeXml = doc.GetElementsByTagName(tagName)[0];
                parameters.ElementIdToSign = nodeXml.Attributes["id"].Value;
                // The id is put into the XPath as is, so an id that contains an apostrophe breaks
                // the expression.
                string xPath = "//*[@id='" + parameters.ElementIdToSign + "']";
                parameters.SignatureDestination = new SignatureXPathExpression() {
                    XPathExpression = xPath
                };
            }

            parameters.DataFormat = new DataFormat();
            parameters.DataFormat.MimeType = MimeTypeInfo.GetMimeType("signFile.xml");
            return parameters;
        }

        private static ITimeStampClient CreateTSAClient(TimestampInfo timestampInfo) {
            if (timestampInfo == null) {
                return null;
            }
            ITimeStampClient client;
            var username = timestampInfo.userName;
            // With no password, the remote client is used with an empty password; otherwise the
            // stored value is deserialized first.
            if (string.IsNullOrEmpty(timestampInfo.password)) {
                client = new RemoteTimeStampClient(timestampInfo.serviceUrl, username, "");
            } else {
                var password = Password.Deserialize(timestampInfo.password).Text;
                client = new TimeStampClient(timestampInfo.serviceUrl, username, password);
            }
            return client;
        }
    }
}
