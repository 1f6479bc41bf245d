/*
 * Builds new PDF files with iTextSharp by importing the pages of existing PDFs. Concat copies
 * every page of each source, in order, into one file and can draw an image at the origin of every
 * output page; AddWaterMark is Concat with a single source. WriteReportAuthentication copies one
 * PDF and writes a validation URL line and a verification code line at the bottom left of every
 * page; its errors are logged, not thrown. Pages with a rotation of 90 or 270 are placed through a
 * transform matrix so they fill the rotated page size.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Dalvatro.SYSADEX.Common;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Dalvatro.SYSADEX.Util
{
    public static class PDFUtils
    {
        public static void AddWaterMark(String asSourceFile, String asWaterMarkFile, String asDestFile, String asTitleReport)
        {
            Concat(asDestFile, asWaterMarkFile, asTitleReport, asSourceFile);
        }

        /// <summary>
        /// Each source's ToString() is used as its file path. At least one source is required; an
        /// empty array throws IndexOutOfRangeException when the first reader is opened.
        /// </summary>
        public static void Concat(String asDestFileName, String asWaterMarkFile, String asTitleReport, params Object[] asSourceFiles)
        {   
            int folha = 0;
            Image watermark = null;
            PdfReader reader = new PdfReader(asSourceFiles[folha].ToString());
            // Every reader is closed once the document, which copies from them, is closed.
            List<PdfReader> readers = new List<PdfReader> { reader };
            int count = reader.NumberOfPages;
            Document doc = new Document(reader.GetPageSizeWithRotation(1));
            // FileMode.Create overwrites any existing file at the destination.
            PdfWriter writer = PdfWriter.GetInstance(doc, new FileStream(asDestFileName, FileMode.Create));
            // The watermark is loaded only when a path is given. It is positioned absolutely at
            // (0,0), so its lower-left corner sits at the page's lower-left.
            if (!String.IsNullOrEmpty(asWaterMarkFile))
            {
                watermark = Image.GetInstance(asWaterMarkFile);
                watermark.SetAbsolutePosition(0, 0);
            }

            doc.Open();
            doc.AddTitle(StringUtils.NormalizeString(asTitleReport));
            PdfContentByte pcb = writer.DirectContent;
            
            while (folha < asSourceFiles.GetLength(0))
            {
                PdfImportedPage p;

                int indexPage = 0;
                // iText numbers pages from 1, so indexPage is incremented before use and runs
                // 1..count.
                while (indexPage < count)
                {
                    indexPage++;

                    // The size is set before NewPage so the new page takes this source page's
                    // size, not the previous one's.
                    doc.SetPageSize(reader.GetPageSizeWithRotation(indexPage));
                    doc.NewPage();
                    p = writer.GetImportedPage(reader, indexPage);
                 
                    int rotation = reader.GetPageRotation(indexPage);
                    if (rotation == 90 || rotation == 270)
                    {
                        // The matrix maps (x, y) to (y, height − x): the content turns 90 degrees
                        // clockwise and shifts up by the rotated page height.
                        pcb.AddTemplate(p, 0, -1f, 1f, 0, 0, reader.GetPageSizeWithRotation(indexPage).Height);
                    }
                    else
                    {
                        pcb.AddTemplate(p, 1f, 0, 0, 1f, 0, 0);
                    }

                    if (watermark != null)
                        doc.Add(watermark);
                }

                folha++;

                // After the last source no further reader is opened, and the outer loop ends.
                if (folha < asSourceFiles.GetLength(0))
                {
                    reader = new PdfReader(asSourceFiles[folha].ToString());
                    readers.Add(reader);
                    count = reader.NumberOfPages;
                }
            }
            doc.Close();
            readers.ForEach(r => r.Close());
        }

        public static void Concat(String asDestFileName, params Object[] asSourceFiles)
        {
            Concat(asDestFileName, null, String.Empty, asSourceFiles);
        }

        /// <summary>
        /// This works like one pass of Concat without a watermark, and adds the two footer lines on
        /// every page.
        /// </summary>
        private static void WritePDFAuthentication(PdfReader aoReader,  String asTargetFileName, String asHashCode, String asPDFValidateUrl, String asTitle)
        {
            Document doc = new Document(aoReader.GetPageSizeWithRotation(1));
            int numberOfPages = aoReader.NumberOfPages;
            PdfWriter writer = PdfWriter.GetInstance(doc, new FileStream(asTargetFileName, FileMode.Create));

            doc.Open();
            doc.AddTitle(StringUtils.NormalizeString(asTitle));

            String hashCode = String.Format("Código de verificação do documento: {0}", asHashCode);
            String sMensagem = String.Format("Para validar este documento, acesse: {0} ", asPDFValidateUrl);

            PdfContentByte pcb = writer.DirectContent;
            for (int pag = 1; (pag <= numberOfPages); pag++)
            {
                // Each output page takes the size of the source page that it shows; on the first
                // page, still empty, NewPage only applies the size.
                doc.SetPageSize(aoReader.GetPageSizeWithRotation(pag));
                doc.NewPage();

                PdfImportedPage importedPage = writer.GetImportedPage(aoReader, pag);

                int rotation = aoReader.GetPageRotation(pag);
                if (rotation == 90 || rotation == 270)
                    pcb.AddTemplate(importedPage, 0, -1f, 1f, 0, 0, aoReader.GetPageSizeWithRotation(pag).Height);
                else
                    pcb.AddTemplate(importedPage, 0, 0);

                // The text is drawn over the imported page, so an opaque page does not hide it.
                pcb.BeginText();
                // Helvetica is a standard font and is not embedded; CP1252 encoding covers the
                // accented characters in the messages.
                BaseFont bf = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, false);
                pcb.SetColorFill(BaseColor.BLACK);
                pcb.SetFontAndSize(bf, 8);
                // Coordinates are in points from the bottom-left: the URL line sits at y=18, above
                // the code line at y=8, both at x=10 in size 8.
                pcb.ShowTextAligned(PdfContentByte.ALIGN_LEFT, sMensagem, 10, 18, 0);
                pcb.ShowTextAligned(PdfContentByte.ALIGN_LEFT, hashCode, 10, 8, 0);
                pcb.EndText();
            }
            doc.Close();
            writer.Close();
        }

        public static void WriteReportAuthentication(String asSourceFileName, String asTargetFileName, String asHashCode, String asReportValidateUrl, String asTitle)
        {
            try
            {
                // The reader is closed in the finally block; any exception, even one from opening
                // the source, is then logged and swallowed, so callers get no failure signal.
                PdfReader reader = new PdfReader(asSourceFileName);
                try
                {
                    WritePDFAuthentication(reader, asTargetFileName, asHashCode, asReportValidateUrl, asTitle);
                }
                finally
                {
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                Exception oRootE = ObjectUtils.GetCause(ex);
                Logger.Log(typeof(PDFUtils)).ErrorFormat("{0}: {1}", oRootE.Message, oRootE.StackTrace);
            }
        }

        public static void WriteReportAuthentication(Stream asSourceStream, String asTargetFileName, String asHashCode, String asReportValidateUrl, String asTitle)
        {
            try
            {
                // The same flow as the file overload, except the source PDF is read from a stream.
                PdfReader reader = new PdfReader(asSourceStream);
                try
                {
                    WritePDFAuthentication(reader, asTargetFileName, asHashCode, asReportValidateUrl, asTitle);
                }
                finally
                {
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                Exception oRootE = ObjectUtils.GetCause(ex);
                Logger.Log(typeof(PDFUtils)).ErrorFormat("{0}: {1}", oRootE.Message, oRootE.StackTrace);
            }
        }
    }
}
