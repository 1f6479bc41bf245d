using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;

namespace FileSigning {
    /// <summary>
    /// Static helpers that sign a PDF with the given certificate, drawing a visible signature block
    /// on the last page the caller passes in.
    /// </summary>
    public class PDFSigner {
        /// <summary>
        /// Assina um arquivo PDF
        /// </summary>
        /// <param name="certificate">Certificado a ser utilizado na assinatura do PDF</param>
        /// <param name="sourceFile">Arquivo origem</param>
        /// <param name="targetFile">Arquivo destino</param>
        /// <param name="subTitles">Descrição para a assinatura</param>
        /// <param name="timestampInfo">Informações para a geração de timestamp</param>
        public static void SignFile(X509Certificate2 certificate, string sourceFile, string targetFile, string[] subTitles, TimestampInfo timestampInfo) {
            IExternalSignature es = new X509Certificate2Signature(certificate, "SHA256");

            var bouncyCastleCertificate = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate);
            var chain = new List<Org.BouncyCastle.X509.X509Certificate> { bouncyCastleCertificate };
            // The reader always opens the source file and the stamper writes a new target, so the
            // source and target paths must differ.
            // The temporary file is deleted once the signing is over.
            string tempFile = Path.GetTempFileName();
            try {
                using (PdfReader pdfReader = new PdfReader(sourceFile)) {
                    using (FileStream fileStream = new FileStream(targetFile, FileMode.Create)) {
                        // Append mode is true, so earlier signatures stay valid, and the temporary
                        // file keeps the whole document out of memory while it is signed.
                        PdfStamper stamper = PdfStamper.CreateSignature(pdfReader, fileStream, '\0', tempFile, true);
                        CreateAppearance(stamper, certificate.GetNameInfo(X509NameType.SimpleName, false), pdfReader.NumberOfPages, subTitles, sourceFile);
                        var tsaClient = CreateTSAClientForPDF(timestampInfo);

                        // The estimated size of 50000 bytes is space reserved for the signature
                        // container, including any timestamp token; if the container is larger,
                        // signing fails.
                        MakeSignature.SignDetached(stamper.SignatureAppearance, es, chain, null, null, tsaClient, 50000, CryptoStandard.CADES);
                    }
                }
            } finally {
                File.Delete(tempFile);
            }
        }

        /// <summary>
        /// Returns null when no timestamp information is given, and SignDetached then signs without
        /// a timestamp.
        /// </summary>
        private static TSAClientBouncyCastle CreateTSAClientForPDF(TimestampInfo timestampInfo) {
            if (timestampInfo == null) {
                return null;
            }
            TSAClientBouncyCastle client;
            // Only the user name is passed here; the password stored in TimestampInfo is never
            // sent on this PDF path.
            if (string.IsNullOrEmpty(timestampInfo.userName)) {
                client = new TSAClientBouncyCastle(timestampInfo.serviceUrl);
            } else {
                client = new TSAClientBouncyCastle(timestampInfo.serviceUrl, timestampInfo.userName, "");
            }
            return client;
        }


        /// <summary>
        /// Cria as informações de assinatura do arquivo PDF
        /// </summary>
        /// <param name="stamper"></param>
        /// <param name="name">Nome a constar na assinatura</param>
        /// <param name="pageNumber">Número da página obtido com new PdfReader(pdfFile).NumberOfPages. Número da página para anexação da assinatura visível</param>
        /// <param name="subTitles">Descrição para a assinatura</param>
        private static void CreateAppearance(PdfStamper stamper, string name, int pageNumber, string[] subTitles, string inputPDF) {
            // Counts the signatures already in the source file, so each new field gets a unique
            // name such as Sign-Field-2, and each new block sits higher on the page.
            var signatures = GetSignatures(inputPDF);
            var n = signatures.Count();
            var fieldName = $"Sign-Field-{n}";
            var appearance = stamper.SignatureAppearance;

            // O modulo da assinatura é calculado da seguinte forma:
            // (10 * subtitles.Length + 20) * (n+1) + 15 * (n + 1) + 65
            // (10 * n das linhas abaixo + 20) é o tamanho da linha da assinatura (cresce de acordo com a quantidade de linhas abaixo)
            // 15 * (n + 1) — é a posição margem inferior que se acumula com a adição de novas assinaturas
            // 65 — É a posição da margem inferior para a primeira assinatura
            var n1 = n + 1;
            // With two subtitles and one earlier signature (n1 = 2): (10*2 + 20)*2 + 15*2 + 65 =
            // 175 points.
            int height = (10 * subTitles.Count() + 20) * n1 + 15 * n1 + 65;
            // The rectangle starts at the bottom edge, so later signatures grow taller and overlap
            // earlier ones instead of stacking above them.
            var rect = new Rectangle(50, 0, 500, height);
            appearance.SetVisibleSignature(rect, pageNumber, fieldName);
            appearance.Layer2Text = "Signed on " + DateTime.Now.ToLongDateString();

            appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;


            var layer = appearance.GetLayer(2);
            var font = new Font();
            font.Size = 8;

            var table = new PdfPTable(1);
            table.DefaultCell.Border = Rectangle.NO_BORDER;
            table.DefaultCell.BorderWidth = 0;
            table.DefaultCell.Padding = 0;

            // This date comes from the web clock and falls back to local time, while Layer2Text
            // uses the local clock only; the two can differ.
            DateTime now = Utils.GetWebTime();

            PdfPCell cell = new PdfPCell(new Phrase("Assinado de forma digital em " + now.ToString("dd/MM/yyyy") + ", às " + now.ToString("HH:mm:ss") + " ", font));
            cell.Border = Rectangle.NO_BORDER;
            table.AddCell(cell);

            var boldFont = new Font();
            boldFont.Size = 8;
            boldFont.SetStyle("bold");
            cell = new PdfPCell(new Phrase(name, boldFont));
            cell.Border = Rectangle.NO_BORDER;
            cell.PaddingRight = 0;
            table.AddCell(cell);

            foreach (var subtitle in subTitles) {
                cell = new PdfPCell(new Phrase(subtitle, font));
                cell.Border = Rectangle.NO_BORDER;
                table.AddCell(cell);
            }

            // Text is laid out from the bottom-left of the appearance box with a leading of 15
            // points; rows that do not fit in the box are dropped.
            var columnText = new ColumnText(layer);
            columnText.Alignment = Element.ALIGN_CENTER;
            columnText.SetSimpleColumn(0, 0, rect.Width, rect.Height, 15, Element.ALIGN_LEFT);
            columnText.AddElement(table);
            columnText.Go();
        }

        /// <summary>
        /// Opens its own reader on the file, separate from the one used for signing, and returns
        /// the names of existing signature fields; the reader is closed before it returns.
        /// </summary>
        private static List<string> GetSignatures(string pdfFile) {
            PdfReader reader = new PdfReader(pdfFile);
            AcroFields af = reader.AcroFields;
            var names = af.GetSignatureNames();
            reader.Close();

            return names;
        }
    }



}
