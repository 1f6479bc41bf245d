// Stand-in for iTextSharp 5's iTextSharp.text.pdf types (the package is not served): each wraps the
// type of the same name in iTextSharp.LGPLv2.Core and hands the work on to it.
extern alias itext;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text;
using R = itext::iTextSharp.text;
using RP = itext::iTextSharp.text.pdf;

namespace iTextSharp.text.pdf
{
    public class PdfReader : IDisposable
    {
        internal readonly RP.PdfReader Inner;

        public PdfReader(string filename) { Inner = new RP.PdfReader(filename); }

        public PdfReader(Stream stream) { Inner = new RP.PdfReader(ReadAll(stream)); }

        private static byte[] ReadAll(Stream stream)
        {
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        public int NumberOfPages { get { return Inner.NumberOfPages; } }
        public AcroFields AcroFields { get { return new AcroFields(Inner.AcroFields); } }
        public Rectangle GetPageSizeWithRotation(int index) { return new Rectangle(Inner.GetPageSizeWithRotation(index)); }
        public int GetPageRotation(int index) { return Inner.GetPageRotation(index); }
        public void Close() { Inner.Close(); }
        public void Dispose() { Inner.Dispose(); }
    }

    public class AcroFields
    {
        private readonly RP.AcroFields _inner;

        internal AcroFields(RP.AcroFields inner) { _inner = inner; }

        /// <summary>The names of the signed signature fields.</summary>
        public List<string> GetSignatureNames() { return _inner.GetSignatureNames().ToList(); }
    }

    public class PdfStamper
    {
        internal readonly RP.PdfStamper Inner;

        private PdfStamper(RP.PdfStamper inner) { Inner = inner; }

        /// <summary>
        /// The signed document is prepared in memory: under Mono the port's second handle on the
        /// temporary file is refused as a sharing violation, so tempFile is not used. As in
        /// iTextSharp 5, the appearance has the Acrobat 6 layers only (no validity mark).
        /// </summary>
        public static PdfStamper CreateSignature(PdfReader reader, Stream os, char pdfVersion, string tempFile, bool append)
        {
            RP.PdfStamper stamper = RP.PdfStamper.CreateSignature(reader.Inner, os, pdfVersion, null, append);
            stamper.SignatureAppearance.Acro6Layers = true;
            return new PdfStamper(stamper);
        }

        public PdfSignatureAppearance SignatureAppearance { get { return new PdfSignatureAppearance(Inner.SignatureAppearance); } }
    }

    public class PdfSignatureAppearance
    {
        internal readonly RP.PdfSignatureAppearance Inner;

        internal PdfSignatureAppearance(RP.PdfSignatureAppearance inner) { Inner = inner; }

        public enum RenderingMode
        {
            DESCRIPTION,
            NAME_AND_DESCRIPTION,
            GRAPHIC_AND_DESCRIPTION
        }

        public void SetVisibleSignature(Rectangle pageRect, int page, string fieldName) { Inner.SetVisibleSignature(pageRect.Inner, page, fieldName); }

        public string Layer2Text
        {
            get { return Inner.Layer2Text; }
            set { Inner.Layer2Text = value; }
        }

        public RenderingMode SignatureRenderingMode
        {
            get { return (RenderingMode)(int)Inner.Render; }
            set { Inner.Render = (RP.PdfSignatureAppearance.SignatureRender)(int)value; }
        }

        /// <summary>Layer 2 holds the signature's text.</summary>
        public PdfTemplate GetLayer(int layer) { return new PdfTemplate(Inner.GetLayer(layer)); }
    }

    public class PdfContentByte
    {
        public const int ALIGN_LEFT = RP.PdfContentByte.ALIGN_LEFT;

        internal readonly RP.PdfContentByte Inner;

        internal PdfContentByte(RP.PdfContentByte inner) { Inner = inner; }

        public void AddTemplate(PdfTemplate template, float a, float b, float c, float d, float e, float f) { Inner.AddTemplate((RP.PdfTemplate)template.Inner, a, b, c, d, e, f); }
        public void AddTemplate(PdfTemplate template, float x, float y) { Inner.AddTemplate((RP.PdfTemplate)template.Inner, x, y); }
        public void BeginText() { Inner.BeginText(); }
        public void EndText() { Inner.EndText(); }
        public void SetColorFill(BaseColor color) { Inner.SetColorFill(color.Inner); }
        public void SetFontAndSize(BaseFont bf, float size) { Inner.SetFontAndSize(bf.Inner, size); }
        public void ShowTextAligned(int alignment, string text, float x, float y, float rotation) { Inner.ShowTextAligned(alignment, text, x, y, rotation); }
    }

    public class PdfTemplate : PdfContentByte
    {
        internal PdfTemplate(RP.PdfTemplate inner) : base(inner) { }
    }

    public class PdfImportedPage : PdfTemplate
    {
        internal PdfImportedPage(RP.PdfImportedPage inner) : base(inner) { }
    }

    public class PdfWriter
    {
        private readonly RP.PdfWriter _inner;

        private PdfWriter(RP.PdfWriter inner) { _inner = inner; }

        public static PdfWriter GetInstance(Document document, Stream os) { return new PdfWriter(RP.PdfWriter.GetInstance(document.Inner, os)); }

        public PdfContentByte DirectContent { get { return new PdfContentByte(_inner.DirectContent); } }
        public PdfImportedPage GetImportedPage(PdfReader reader, int pageNumber) { return new PdfImportedPage(_inner.GetImportedPage(reader.Inner, pageNumber)); }
        public void Close() { _inner.Close(); }
    }

    public class BaseFont
    {
        public const string HELVETICA = RP.BaseFont.HELVETICA;
        public const string CP1252 = RP.BaseFont.CP1252;

        internal readonly RP.BaseFont Inner;

        private BaseFont(RP.BaseFont inner) { Inner = inner; }

        public static BaseFont CreateFont(string name, string encoding, bool embedded) { return new BaseFont(RP.BaseFont.CreateFont(name, encoding, embedded)); }
    }

    public class PdfPCell
    {
        internal readonly RP.PdfPCell Inner;

        public PdfPCell(Phrase phrase) : this(new RP.PdfPCell(phrase.Inner)) { }

        internal PdfPCell(RP.PdfPCell inner) { Inner = inner; }

        public int Border { get { return Inner.Border; } set { Inner.Border = value; } }
        public float BorderWidth { get { return Inner.BorderWidth; } set { Inner.BorderWidth = value; } }
        public float Padding { set { Inner.Padding = value; } }
        public float PaddingRight { get { return Inner.PaddingRight; } set { Inner.PaddingRight = value; } }
    }

    public class PdfPTable : IElement, IWrappedElement
    {
        internal readonly RP.PdfPTable Inner;

        public PdfPTable(int numColumns) { Inner = new RP.PdfPTable(numColumns); }

        public PdfPCell DefaultCell { get { return new PdfPCell(Inner.DefaultCell); } }
        public void AddCell(PdfPCell cell) { Inner.AddCell(cell.Inner); }

        R.IElement IWrappedElement.Element { get { return Inner; } }
    }

    public class ColumnText
    {
        private readonly RP.ColumnText _inner;

        public ColumnText(PdfContentByte canvas) { _inner = new RP.ColumnText(canvas.Inner); }

        public int Alignment { get { return _inner.Alignment; } set { _inner.Alignment = value; } }
        public void SetSimpleColumn(float llx, float lly, float urx, float ury, float leading, int alignment) { _inner.SetSimpleColumn(llx, lly, urx, ury, leading, alignment); }
        public void AddElement(IElement element) { _inner.AddElement(((IWrappedElement)element).Element); }
        public int Go() { return _inner.Go(); }
    }
}
