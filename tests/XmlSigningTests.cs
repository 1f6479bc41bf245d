/*
 * These xUnit tests drive the program through hub calls to sign XML documents and then inspect
 * what it uploads. Each test gets fresh fake servers: one web system for uploads and served files,
 * and two timestamp servers, one without credentials and one with. A test writes or serves a
 * document, invokes SignFile or SignRemoteFile, and waits for the program's next callback and the
 * matching upload. It then verifies every XML signature and compares the policy identifier, where
 * the signature sits, and counts of XAdES properties. Tests share ProgramFixture through the
 * "Program" collection, which xUnit runs one test at a time, so the fixed ports do not clash.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Dalvatro.SYSADEX.Common;
using Newtonsoft.Json.Linq;
using TimestampAuthority;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
    [Collection("Program")]
    public class XmlSigningTests : IDisposable
    {
        private const string Xades = "http://uri.etsi.org/01903/v1.3.2#";
        /// <summary>
        /// These are the three policy identifiers that Verify can return. The tests show which one
        /// the program picks for each timestamp and tag combination.
        /// </summary>
        private const string RB = "urn:oid:2.16.76.1.7.1.6.2.4", RA = "urn:oid:2.16.76.1.7.1.10.2.4", RC = "urn:oid:2.16.76.1.7.1.9.2.4";
        private const string Diploma = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Diploma xmlns=\"http://portal.mec.gov.br/diplomadigital/arquivos-em-xsd\">\n"
            + "  <infDiploma id=\"VDip1\">\n    <DadosDiploma id=\"Dip1\">\n      <Diplomado><Nome>Ana Souza</Nome></Diplomado>\n    </DadosDiploma>\n"
            + "    <DadosRegistro id=\"Reg1\"><Livro>7</Livro></DadosRegistro>\n  </infDiploma>\n</Diploma>\n";
        private readonly ProgramFixture ioProgram;
        /// <summary>
        /// xUnit builds a new instance per test, so these fixed ports are bound per test and must
        /// be released in Dispose.
        /// </summary>
        private readonly WebSystem ioWeb = new WebSystem(8098);
        private readonly TimestampServer ioTsa = new TimestampServer(8096, null, null);
        // The Bry provider's timestamp service, at the program's BryTimestampUrl setting.
        private readonly TimestampServer ioBry = new TimestampServer(8097, "bry-user", "bry-senha");

        public XmlSigningTests(ProgramFixture aoProgram)
        {
            ioProgram = aoProgram;
            // The CRL is published before any signing, because the timestamped signatures are
            // expected to carry a CRLRef and an EncapsulatedCRLValue.
            ioWeb.Files["ca.crl"] = Crl(aoProgram.Dir);
        }

        /// <summary>An empty revocation list of the test CA, which the signer's certificate names.</summary>
        private static byte[] Crl(string asDir)
        {
            var ca = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(asDir, "ca.pem")));
            Org.BouncyCastle.Crypto.AsymmetricKeyParameter key;
            using (var reader = new StreamReader(Path.Combine(asDir, "ca.key")))
                key = (Org.BouncyCastle.Crypto.AsymmetricKeyParameter)new Org.BouncyCastle.OpenSsl.PemReader(reader).ReadObject();
            var crl = new Org.BouncyCastle.X509.X509V2CrlGenerator();
            crl.SetIssuerDN(ca.SubjectDN);
            // thisUpdate starts five minutes back, so the list is already in effect when the
            // program fetches it. It stays valid for a day.
            crl.SetThisUpdate(DateTime.UtcNow.AddMinutes(-5));
            crl.SetNextUpdate(DateTime.UtcNow.AddDays(1));
            // The list is signed with the CA key and has no revoked entries.
            return crl.Generate(new Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory("SHA256WITHRSA", key)).GetEncoded();
        }

        public void Dispose()
        {
            ioWeb.Dispose();
            ioTsa.Dispose();
            ioBry.Dispose();
        }

        /// <summary>
        /// Passing null instead of this object means signing without a timestamp.
        /// </summary>
        private object Timestamp() { return new { providerName = "tsa", serviceUrl = ioTsa.Url }; }

        private object Bry(string provider = "bry")
        {
            // The empty serviceUrl makes the program use its configured URL, which points at
            // ioBry. The credentials match those that ioBry was built with.
            return new { providerName = provider, serviceUrl = "", userName = "bry-user", password = Password.Serialize(new Password("bry-senha")) };
        }

        private XmlDocument SignFile(string xml, string tagName, object timestampInfo)
        {
            // A unique name per call keeps repeated signings within one test from colliding.
            string file = Path.Combine(ioProgram.Dir, Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, xml);
            // Wait only ensures the hub call was sent. The result arrives through the program's
            // callback and the upload, which Uploaded collects.
            ioProgram.Hub.Invoke("SignFile", ioProgram.Connection.ConnectionId, file, tagName, ioProgram.SignerSerial,
                ioWeb.Url + "/upload", "doc-7", "abcdefgh", new string[0], timestampInfo).Wait();
            return Uploaded();
        }

        private XmlDocument Uploaded()
        {
            var call = ioProgram.Next();
            // On failure, the message shows the unexpected callback and its value.
            Assert.True(call.Key == "fileUploaded", call.Key + ": " + call.Value);
            WebSystem.Upload upload;
            // The test fails if no upload reaches the web system within 30 seconds.
            Assert.True(ioWeb.Uploads.TryTake(out upload, TimeSpan.FromSeconds(30)));
            // Whitespace is kept so the signed bytes are not altered before the digests are
            // checked. The BOM char is trimmed so LoadXml sees the XML declaration first.
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(Encoding.UTF8.GetString(upload.Data).TrimStart('\uFEFF'));
            return document;
        }

        /// <summary>Checks each signature of the document and returns the first one's policy.</summary>
        private static string Verify(XmlDocument document, out XmlElement signature)
        {
            // This also matches signatures nested inside other elements.
            var signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Cast<XmlElement>().ToList();
            Assert.NotEmpty(signatures);
            foreach (XmlElement each in signatures)
            {
                // Each signature gets its own SignedXml over the whole document, so same-document
                // references such as "#Dip1" resolve. CheckSignature uses the key found in the
                // signature's KeyInfo.
                var signedXml = new SignedXml(document);
                signedXml.LoadXml(each);
                Assert.True(signedXml.CheckSignature(), "the signature does not verify");
            }
            signature = signatures[0];
            // The first XAdES Identifier under the signature is its policy identifier.
            return signature.GetElementsByTagName("Identifier", Xades)[0].InnerText;
        }

        private static int Count(XmlElement signature, string name)
        {
            return signature.GetElementsByTagName(name, Xades).Count;
        }

        [Fact]
        public void SignsTheTaggedElementWithXadesAndUploadsIt()
        {
            XmlElement signature;
            XmlDocument signed = SignFile(Diploma, "DadosDiploma", null);

            Assert.Equal(RB, Verify(signed, out signature));
            // The signature is enveloped inside the tagged element, and its first Reference points
            // to that element's id.
            Assert.Equal("DadosDiploma", signature.ParentNode.LocalName);
            Assert.Equal("#Dip1", signature.GetElementsByTagName("Reference", SignedXml.XmlDsigNamespaceUrl)[0].Attributes["URI"].Value);
            Assert.Equal(1, Count(signature, "SigningCertificate"));
            // Without a timestamp the signature stays as made, with no XL upgrade.
            Assert.Equal(0, Count(signature, "UnsignedProperties"));
        }

        [Fact]
        public void ChoosesThePolicyByTimestampAndTag()
        {
            XmlElement signature;
            // With a timestamp, a tagged signature gets policy RC plus XL data.
            Assert.Equal(RC, Verify(SignFile(Diploma, "DadosDiploma", Timestamp()), out signature));
            Assert.Equal(1, Count(signature, "SignatureTimeStamp"));
            Assert.Equal(1, Count(signature, "SigAndRefsTimeStamp"));
            Assert.Equal(1, Count(signature, "CertificateValues"));
            Assert.Equal(1, Count(signature, "CRLRef"));
            Assert.Equal(1, Count(signature, "EncapsulatedCRLValue"));
            // Two tokens per signing: one for SignatureTimeStamp and one for SigAndRefsTimeStamp.
            Assert.Equal(2, ioTsa.Issued);

            // An empty tag signs the whole document, and the uploaded root is the Signature
            // element itself.
            XmlDocument whole = SignFile(Diploma, "", Timestamp());
            Assert.Equal(RA, Verify(whole, out signature));
            Assert.Same(whole.DocumentElement, signature);

            Assert.Equal(RB, Verify(SignFile(Diploma, "", null), out signature));

            // This tag is not an element of Diploma, yet the result matches the untimestamped
            // whole-document case: one signature as root.
            XmlDocument pf = SignFile(Diploma, "documentodigitalpf", null);
            Assert.Equal(RB, Verify(pf, out signature));
            Assert.Equal(1, pf.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Count);
            Assert.Same(pf.DocumentElement, signature);
        }

        [Fact]
        public void SignsDiplomasThroughTheBryProviderByTag()
        {
            XmlElement signature;
            // Each pair holds the requested tag and the element expected to hold the signature.
            // "dadosdiplomapj" resolves to DadosDiploma.
            foreach (var tag in new[] { Tuple.Create("DadosDiploma", "DadosDiploma"), Tuple.Create("dadosdiplomapj", "DadosDiploma"), Tuple.Create("DadosRegistro", "DadosRegistro") })
            {
                Assert.Equal(RC, Verify(SignFile(Diploma, tag.Item1, Bry()), out signature));
                Assert.Equal(tag.Item2, signature.ParentNode.LocalName);
                Assert.Equal(1, Count(signature, "SignatureTimeStamp"));
            }
            // Three signings at two tokens each gives six.
            Assert.Equal(6, ioBry.Issued);

            XmlDocument whole = SignFile(Diploma, "", Bry("bry-full"));
            Assert.Equal(RA, Verify(whole, out signature));
            Assert.Same(whole.DocumentElement, signature);

            string registro = "<DocumentacaoAcademicaRegistro xmlns=\"http://portal.mec.gov.br/diplomadigital/arquivos-em-xsd\">\n"
                + "<DadosRegistro id=\"Reg9\"><Livro>9</Livro></DadosRegistro>\n</DocumentacaoAcademicaRegistro>\n";
            XmlDocument flat = SignFile(registro, "DadosRegistro", Bry());
            // When DadosRegistro is signed in this document, the uploaded XML comes back with all
            // line breaks removed.
            Assert.DoesNotContain("\n", flat.OuterXml);
        }

        [Fact]
        public void SignsRemoteDiplomasAsTheInstitutionAndByJudicialDecision()
        {
            ioWeb.Files["diploma.xml"] = Encoding.UTF8.GetBytes(Diploma);
            // The judicial copy renames the element, yet both requests below ask for tagName
            // "DadosDiploma". The expected parent differs between them.
            ioWeb.Files["judicial.xml"] = Encoding.UTF8.GetBytes(Diploma.Replace("DadosDiploma", "DadosDiplomaPorDecisaoJudicial"));
            XmlElement signature;
            foreach (var file in new[] { Tuple.Create("diploma.xml", "DadosDiploma"), Tuple.Create("judicial.xml", "DadosDiplomaPorDecisaoJudicial") })
            {
                // SignRemoteFile fetches the document from the web system's /files/ path instead
                // of reading a local file.
                ioProgram.Hub.Invoke("SignRemoteFile", ioProgram.Connection.ConnectionId,
                    new { url = ioWeb.Url + "/files/" + file.Item1, fileId = file.Item1, tagName = "DadosDiploma", useTimestamp = true },
                    ioProgram.SignerSerial, "", ioWeb.Url + "/upload", "abcdefgh", new string[0], Bry()).Wait();
                Assert.Equal(RC, Verify(Uploaded(), out signature));
                Assert.Equal(file.Item2, signature.ParentNode.LocalName);
            }
        }

        [Fact]
        public void RefusesATagThatIsMissingOrHasNoId()
        {
            // "DadosInexistentes" does not exist in Diploma, and "Diplomado" exists but has no id
            // attribute. Both must end in handleSignError, with no upload.
            foreach (string tag in new[] { "DadosInexistentes", "Diplomado" })
            {
                // Naming the file after the tag keeps the two inputs apart.
                string file = Path.Combine(ioProgram.Dir, tag + ".xml");
                File.WriteAllText(file, Diploma);
                ioProgram.Hub.Invoke("SignFile", ioProgram.Connection.ConnectionId, file, tag, ioProgram.SignerSerial,
                    ioWeb.Url + "/upload", "doc-7", "abcdefgh", new string[0], null).Wait();
                var call = ioProgram.Next();
                Assert.Equal("handleSignError", call.Key);
                Assert.StartsWith("Falha ao assinar o arquivo. ", (string)call.Value);
            }
        }
    }
}
