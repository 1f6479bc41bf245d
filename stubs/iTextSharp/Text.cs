// Stand-in for iTextSharp 5's iTextSharp.text types (the package is not served): each wraps the
// type of the same name in iTextSharp.LGPLv2.Core and hands the work on to it.
extern alias itext;
using R = itext::iTextSharp.text;

namespace iTextSharp.text
{
    public interface IElement
    {
    }

    internal interface IWrappedElement
    {
        R.IElement Element { get; }
    }

    public class Rectangle
    {
        public const int NO_BORDER = 0;

        internal readonly R.Rectangle Inner;

        public Rectangle(float llx, float lly, float urx, float ury) : this(new R.Rectangle(llx, lly, urx, ury)) { }

        internal Rectangle(R.Rectangle inner) { Inner = inner; }

        public float Width { get { return Inner.Width; } }
        public float Height { get { return Inner.Height; } }
    }

    public class Element
    {
        public const int ALIGN_LEFT = R.Element.ALIGN_LEFT;
        public const int ALIGN_CENTER = R.Element.ALIGN_CENTER;
    }

    public class Font
    {
        internal readonly R.Font Inner = new R.Font();

        public float Size
        {
            get { return Inner.Size; }
            set { Inner.Size = value; }
        }

        public void SetStyle(string style) { Inner.SetStyle(style); }
    }

    public class BaseColor
    {
        public static readonly BaseColor BLACK = new BaseColor(R.BaseColor.Black);

        internal readonly R.BaseColor Inner;

        private BaseColor(R.BaseColor inner) { Inner = inner; }
    }

    public class Phrase : IElement, IWrappedElement
    {
        internal readonly R.Phrase Inner;

        public Phrase(string text, Font font) { Inner = new R.Phrase(text, font.Inner); }

        R.IElement IWrappedElement.Element { get { return Inner; } }
    }

    public class Image : IElement, IWrappedElement
    {
        internal readonly R.Image Inner;

        private Image(R.Image inner) { Inner = inner; }

        public static Image GetInstance(string filename) { return new Image(R.Image.GetInstance(filename)); }

        public void SetAbsolutePosition(float absoluteX, float absoluteY) { Inner.SetAbsolutePosition(absoluteX, absoluteY); }

        R.IElement IWrappedElement.Element { get { return Inner; } }
    }

    public class Document
    {
        internal readonly R.Document Inner;

        public Document(Rectangle pageSize) { Inner = new R.Document(pageSize.Inner); }

        public void Open() { Inner.Open(); }
        public bool AddTitle(string title) { return Inner.AddTitle(title); }
        public bool SetPageSize(Rectangle pageSize) { return Inner.SetPageSize(pageSize.Inner); }
        public bool NewPage() { return Inner.NewPage(); }
        /// <summary>
        /// Only Phrase and Image implement IWrappedElement here, so any other IElement makes this
        /// cast throw InvalidCastException, whereas iTextSharp 5's Document.Add takes any element.
        /// </summary>
        public bool Add(IElement element) { return Inner.Add(((IWrappedElement)element).Element); }
        public void Close() { Inner.Close(); }
    }
}
