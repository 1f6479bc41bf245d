/*
 * Drives the running signing program end to end and checks its output with iTextSharp.LGPLv2.Core.
 * The Pdf helpers make test PDFs, extract their content-stream text, count pages and read each
 * signature field with its page after verifying it. PdfSigningTests asks the shared program,
 * through its hub, to sign local or downloaded files; the program uploads the result to a local
 * web server, whose received uploads the tests take, and can timestamp through a local timestamp
 * server, while each reply is read from the program's next message. Failures are checked as
 * messages to the page and lines in the program's log, and PdfUtilsTests checks concatenation,
 * watermarks and the authentication stamp.
 */
extern alias lgpl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Dalvatro.SYSADEX.Util;
using Newtonsoft.Json.Linq;
using TimestampAuthority;
using Xunit;
using Assert = Xunit.Assert;
using L = lgpl::iTextSharp.text;
using LP = lgpl::iTextSharp.text.pdf;

namespace Tests
{
    /// <summary>PDFs made, read and checked with iTextSharp.LGPLv2.Core.</summary>
    public static class Pdf
    {
        /// <summary>
        /// Every page carries the text "Página n"; when laterPages is given it applies from page 2
        /// on, since a page size set before NewPage takes effect on the new page.
        /// </summary>
        public static byte[] Make(int pages, L.Rectangle laterPages = null)
        {
            using (var stream = new MemoryStream())
            {
                var document = new L.Document(L.PageSize.A4);
                // The writer sends the document's output into the memory stream, whose bytes are
                // taken once Close has finished the PDF.
                LP.PdfWriter.GetInstance(document, stream);
                document.Open();
                for (int page = 1; page <= pages; page++)
                {
                    if (page > 1)
                    {
                        if (laterPages != null)
                            document.SetPageSize(laterPages);
                        document.NewPage();
                    }
                    document.Add(new L.Paragraph("Página " + page));
                }
                document.Close();
                return stream.ToArray();
            }
        }

        /// <summary>The text of every content stream, decoded.</summary>
        public static string Text(byte[] pdf)
        {
            var reader = new LP.PdfReader(pdf);
            var text = new StringBuilder();
            // Object numbers run from 1 to XrefSize - 1; objects that are not streams are skipped.
            for (int i = 1; i < reader.XrefSize; i++)
            {
                var stream = reader.GetPdfObject(i) as LP.PrStream;
                if (stream != null)
                    text.Append(Encoding.GetEncoding(1252).GetString(LP.PdfReader.GetStreamBytes(stream)));
            }
            return text.ToString();
        }

        public static int Pages(byte[] pdf)
        {
            return new LP.PdfReader(pdf).NumberOfPages;
        }

        /// <summary>Each signature field with its page, after checking that it validates.</summary>
        public static Dictionary<string, LP.PdfPkcs7> Signatures(byte[] pdf, out Dictionary<string, int> pages)
        {
            var fields = new LP.PdfReader(pdf).AcroFields;
            var signatures = new Dictionary<string, LP.PdfPkcs7>();
            pages = new Dictionary<string, int>();
            foreach (string name in fields.GetSignatureNames())
            {
                LP.PdfPkcs7 signature = fields.VerifySignature(name);
                // Any signature that fails to verify fails the test at once, naming the field.
                Assert.True(signature.Verify(), name + " does not validate");
                signatures[name] = signature;
                // The first entry of a field position is its page number.
                pages[name] = (int)fields.GetFieldPositions(name)[0];
            }
            return signatures;
        }
    }

    /// <summary>
    /// The Program collection shares one ProgramFixture, the running signing program, between its
    /// test classes, and xUnit does not run them in parallel.
    /// </summary>
    [Collection("Program")]
    public class PdfSigningTests : IDisposable
    {
        private const string UploadKey = "abcdefgh";
        private readonly ProgramFixture ioProgram;
        /// <summary>
        /// A new web server and timestamp server start for each test on fixed ports and are stopped
        /// in Dispose.
        /// </summary>
        private readonly WebSystem ioWeb = new WebSystem(8095);
        private readonly TimestampServer ioTsa = new TimestampServer(8096, null, null);

        public PdfSigningTests(ProgramFixture aoProgram)
        {
            ioProgram = aoProgram;
        }

        public void Dispose()
        {
            ioWeb.Dispose();
            ioTsa.Dispose();
        }

        private string Local(string name, byte[] data)
        {
            string file = Path.Combine(ioProgram.Dir, name);
            File.WriteAllBytes(file, data);
            return file;
        }

        /// <summary>
        /// The hub call passes the file, the signer's certificate serial, the upload address, the
        /// document id, the upload key, two text lines for the signature and the timestamp
        /// settings; the reply is the program's next message, its key naming the page function
        /// called and its value the argument.
        /// </summary>
        private KeyValuePair<string, JToken> SignFile(string file, object timestampInfo, string uploadHandler = null)
        {
            ioProgram.Hub.Invoke("SignFile", ioProgram.Connection.ConnectionId, file, "", ioProgram.SignerSerial,
                uploadHandler ?? ioWeb.Url + "/upload", "doc-42", UploadKey, new[] { "Diretor Acadêmico", "Matrícula 123" }, timestampInfo).Wait();
            return ioProgram.Next();
        }

        private WebSystem.Upload Uploaded()
        {
            WebSystem.Upload upload;
            // Waits up to 30 seconds for the program's upload to reach the web server.
            Assert.True(ioWeb.Uploads.TryTake(out upload, TimeSpan.FromSeconds(30)), "nothing uploaded");
            return upload;
        }

        [Fact]
        public void SignsALocalPdfOnItsLastPageAndUploadsIt()
        {
            var answer = SignFile(Local("contrato.pdf", Pdf.Make(2)), null);
            var upload = Uploaded();

            Assert.Equal("fileUploaded", answer.Key);
            // The upload answer is relayed to the page as the reply value, with the byte count of
            // the received file.
            Assert.Equal("recebido " + upload.Data.Length + " bytes", (string)answer.Value);
            Dictionary<string, int> pages;
            var signatures = Pdf.Signatures(upload.Data, out pages);
            Assert.Equal(new[] { "Sign-Field-0" }, signatures.Keys);
            // With two pages the signature is placed on the last one, page 2, in field
            // Sign-Field-0.
            Assert.Equal(2, pages["Sign-Field-0"]);
            // No timestamp settings were given, so the signature carries no timestamp token.
            Assert.Null(signatures["Sign-Field-0"].TimeStampToken);
            Assert.Contains("CN=Ana Signer", signatures["Sign-Field-0"].SigningCertificate.SubjectDN.ToString());
            string text = Pdf.Text(upload.Data);
            Assert.Contains("Assinado de forma digital em", text);
            Assert.Contains("Ana Signer", text);
            Assert.Contains("Diretor Acadêmico", text);
            Assert.Contains("Matrícula 123", text);

            // The upload token is decrypted with the upload key and the UploadTokenKey setting; it
            // carries the document id and marks the file as temporary.
            string token = Certificado.Console.Utils.Decrypt(upload.Token, UploadKey, System.Configuration.ConfigurationManager.AppSettings["UploadTokenKey"]);
            var uploadToken = JObject.Parse(token);
            Assert.Equal("doc-42", (string)uploadToken["documentId"]);
            Assert.True((bool)uploadToken["temporaryfile"]);
        }

        [Fact]
        public void TimestampsWhenAskedAndCountsEarlierSignatures()
        {
            // Timestamp settings name a provider and the local timestamp server's address, which
            // issues exactly one token for this signature.
            SignFile(Local("timestamp.pdf", Pdf.Make(1)), new { providerName = "tsa", serviceUrl = ioTsa.Url });
            byte[] once = Uploaded().Data;
            Dictionary<string, int> pages;
            Assert.NotNull(Pdf.Signatures(once, out pages)["Sign-Field-0"].TimeStampToken);
            Assert.Equal(1, ioTsa.Issued);

            // Signing the already signed file again adds a second field, Sign-Field-1, whose
            // number follows the earlier signature.
            SignFile(Local("twice.pdf", once), null);
            var signatures = Pdf.Signatures(Uploaded().Data, out pages);
            // Dictionary order is not guaranteed, so the names are sorted before comparing.
            Assert.Equal(new[] { "Sign-Field-0", "Sign-Field-1" }, signatures.Keys.OrderBy(k => k));
            Assert.Equal(1, pages["Sign-Field-1"]);
        }

        [Fact]
        public void SignsARemotePdfWithOrWithoutAnExtension()
        {
            ioWeb.Files["boletim.pdf"] = Pdf.Make(1);
            ioWeb.Files["documento"] = Pdf.Make(3);
            foreach (string name in new[] { "boletim.pdf", "documento" })
            {
                // A remote file is described by its URL, an id, a tag name and a timestamp flag;
                // the name without a .pdf extension must be signed just the same.
                ioProgram.Hub.Invoke("SignRemoteFile", ioProgram.Connection.ConnectionId,
                    new { url = ioWeb.Url + "/files/" + name, fileId = "remote-" + name, tagName = (string)null, useTimestamp = false },
                    ioProgram.SignerSerial, "", ioWeb.Url + "/upload", UploadKey, new[] { "Secretaria" }, null).Wait();
                Assert.Equal("fileUploaded", ioProgram.Next().Key);
                Dictionary<string, int> pages;
                Assert.Single(Pdf.Signatures(Uploaded().Data, out pages));
                // The signature lands on the last page of each file, page 1 of 1 and page 3 of 3.
                Assert.Equal(Pdf.Pages(ioWeb.Files[name]), pages["Sign-Field-0"]);
            }
        }

        [Fact]
        public void ReportsFailuresToThePageAndTheLog()
        {
            // The program writes its log to logs/log.txt under its startup folder.
            string log = Path.Combine(Application.StartupPath, "logs", "log.txt");
            string notPdf = Local("falso-" + Guid.NewGuid().ToString("N") + ".pdf", Encoding.ASCII.GetBytes("não é um PDF"));

            var failed = SignFile(notPdf, null);
            Assert.Equal("handleSignError", failed.Key);
            Assert.StartsWith("Falha ao assinar o arquivo. ", (string)failed.Value);
            Assert.Contains("Arquivo com erro:" + notPdf, File.ReadAllText(log));
            // The failed file is also copied into the logs folder under its own name.
            Assert.True(File.Exists(Path.Combine(Application.StartupPath, "logs", Path.GetFileName(notPdf))));

            // Nothing listens on port 1, so the upload fails after signing and the page gets the
            // upload error.
            var noServer = SignFile(Local("ok.pdf", Pdf.Make(1)), null, "http://localhost:1/upload");
            Assert.Equal("handleSignError", noServer.Key);
            Assert.StartsWith("Falha enviar arquivo para o servidor.", (string)noServer.Value);

            ioProgram.Hub.Invoke("SignRemoteFile", ioProgram.Connection.ConnectionId,
                new { url = ioWeb.Url + "/files/missing.pdf", fileId = "x", tagName = "", useTimestamp = false },
                ioProgram.SignerSerial, "", ioWeb.Url + "/upload", UploadKey, new string[0], null).Wait();
            var download = ioProgram.Next();
            Assert.Equal("handleSignError", download.Key);
            // A missing remote file gives a download error naming the URL, and the same text is
            // written to the log.
            Assert.StartsWith("Falha ao fazer download do arquivo para assinar (" + ioWeb.Url + "/files/missing.pdf): ", (string)download.Value);
            Assert.Contains((string)download.Value, File.ReadAllText(log));
        }
    }

    public class PdfUtilsTests
    {
        [Fact]
        public void ConcatenatesWatermarksAndStampsTheAuthentication()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pdfutils-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string first = Path.Combine(dir, "a.pdf"), second = Path.Combine(dir, "b.pdf");
            File.WriteAllBytes(first, Pdf.Make(2));
            File.WriteAllBytes(second, Pdf.Make(1));

            // The merged file has the two pages of the first and the one page of the second, three
            // in all.
            PDFUtils.Concat(Path.Combine(dir, "all.pdf"), new object[] { first, second });
            Assert.Equal(3, Pdf.Pages(File.ReadAllBytes(Path.Combine(dir, "all.pdf"))));

            string image = Path.Combine(dir, "marca.png");
            using (var bitmap = new System.Drawing.Bitmap(20, 20))
                bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Png);
            PDFUtils.AddWaterMark(first, image, Path.Combine(dir, "marca.pdf"), "Relatório");
            byte[] marked = File.ReadAllBytes(Path.Combine(dir, "marca.pdf"));
            Assert.Equal(2, Pdf.Pages(marked));
            // An image XObject must appear in the marked file; spaces are removed so the check
            // holds whatever spacing the writer uses.
            Assert.Contains("/Subtype/Image", Encoding.ASCII.GetString(marked).Replace(" ", ""));

            // Each page keeps its size, and the text is drawn over it.
            string mixed = Path.Combine(dir, "mixed.pdf");
            // Pages 2 and 3 use the rotated A4, so the result must keep 595x842 for the first page
            // and 842x595 for the others.
            File.WriteAllBytes(mixed, Pdf.Make(3, L.PageSize.A4.Rotate()));
            PDFUtils.WriteReportAuthentication(mixed, Path.Combine(dir, "auth.pdf"), "ABC-123", "https://validar.example/doc", "Relatório");
            byte[] auth = File.ReadAllBytes(Path.Combine(dir, "auth.pdf"));
            string text = Pdf.Text(auth);
            Assert.Contains("Código de verificação do documento: ABC-123", text);
            Assert.Contains("Para validar este documento, acesse: https://validar.example/doc", text);
            var reader = new LP.PdfReader(auth);
            Assert.Equal(new[] { "595x842", "842x595", "842x595" }, Enumerable.Range(1, 3).Select(reader.GetPageSizeWithRotation).Select(size => size.Width + "x" + size.Height));
            string content = Encoding.ASCII.GetString(reader.GetPageContent(2));
            // The " Do" operator, which draws the page's earlier content, must come before the
            // authentication text, so the text is painted over it.
            Assert.InRange(content.IndexOf(" Do"), 0, content.IndexOf("(Para validar"));
        }
    }
}
