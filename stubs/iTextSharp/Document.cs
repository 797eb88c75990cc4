// iTextSharp 5 stand-in (not served): Document, PdfWriter, page events and direct content; pages are recorded, then drawn with PDFsharp at Close.
using System;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text.pdf;
using PdfSharp.Drawing;

namespace iTextSharp.text
{
    /// <summary>
    /// Pages are kept as lists of drawing steps and drawn with PDFsharp only when the writer
    /// closes, so nothing reaches the stream before Close, whereas iTextSharp writes each page out
    /// as it ends.
    /// </summary>
    public class Document
    {
        private Rectangle nextSize;
        private float marginLeft = 36, marginRight = 36, marginTop = 36, marginBottom = 36;
        private bool open, closed;
        internal PdfWriter Writer;

        public Document() : this(global::iTextSharp.text.PageSize.A4) { }

        public Document(Rectangle pageSize) { nextSize = pageSize; }

        // While a page is in progress (also during OnEndPage): that page's size and margins; else those of the next page.
        public Rectangle PageSize { get { return Current != null ? Current.Size : nextSize; } }
        public float Bottom { get { return Current != null ? Current.Bottom : nextSize.GetBottom(marginBottom); } }

        private PageData Current { get { return Writer != null ? Writer.Current : null; } }

        // Takes effect for the next page started.
        public bool SetPageSize(Rectangle pageSize)
        {
            nextSize = pageSize;
            return true;
        }

        public bool SetMargins(float marginLeft, float marginRight, float marginTop, float marginBottom)
        {
            this.marginLeft = marginLeft;
            this.marginRight = marginRight;
            this.marginTop = marginTop;
            this.marginBottom = marginBottom;
            return true;
        }

        // Starts the first page, with the size and margins set so far.
        public void Open()
        {
            if (open || closed)
                return;
            open = true;
            if (Writer != null)
            {
                Writer.Open();
                Writer.Page();
            }
        }

        public bool Add(IElement element)
        {
            if (!open || closed || Writer == null)
                throw new DocumentException("The document is not open.");
            Writer.Add(element);
            return true;
        }

        // Ends the current page if it has content; an empty page is not emitted.
        public bool NewPage()
        {
            if (open && !closed && Writer != null)
                Writer.EndPage();
            return true;
        }

        public void Close()
        {
            if (closed)
                return;
            closed = true;
            if (open && Writer != null)
                Writer.Close();
        }

        internal PageData StartPage()
        {
            return new PageData(nextSize, nextSize.GetLeft(marginLeft), nextSize.GetRight(marginRight), nextSize.GetTop(marginTop), nextSize.GetBottom(marginBottom));
        }
    }
}

namespace iTextSharp.text.pdf
{
    /// <summary>
    /// Only three of iTextSharp's page events exist here. OnStartPage and the paragraph, chapter,
    /// section and generic-tag events are neither declared nor ever fired.
    /// </summary>
    public interface IPdfPageEvent
    {
        void OnOpenDocument(PdfWriter writer, Document document);
        void OnEndPage(PdfWriter writer, Document document);
        void OnCloseDocument(PdfWriter writer, Document document);
    }

    public class PdfPageEventHelper : IPdfPageEvent
    {
        public virtual void OnOpenDocument(PdfWriter writer, Document document) { }
        public virtual void OnEndPage(PdfWriter writer, Document document) { }
        public virtual void OnCloseDocument(PdfWriter writer, Document document) { }
    }

    internal class PageData
    {
        public readonly Rectangle Size;
        public readonly float Left, Right, Top, Bottom;
        public readonly List<Action<Painter>> Ops = new List<Action<Painter>>();
        public float Y;
        public bool AtTop = true;

        public PageData(Rectangle size, float left, float right, float top, float bottom)
        {
            Size = size;
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
            Y = top;
        }
    }

    public class PdfWriter
    {
        public const int RUN_DIRECTION_LTR = 2, RUN_DIRECTION_RTL = 3;

        protected readonly Document document;
        protected readonly Stream output;
        private readonly List<PageData> pages = new List<PageData>();
        internal PageData Current;

        internal PdfWriter(Document document, Stream os)
        {
            this.document = document;
            output = os;
            document.Writer = this;
            PageNumber = 1;
            DirectContent = new PdfContentByte(this);
        }

        public static PdfWriter GetInstance(Document document, Stream os)
        {
            return new PdfWriter(document, os);
        }

        public IPdfPageEvent PageEvent { get; set; }
        public PdfContentByte DirectContent { get; private set; }
        // The current page (1-based); after the last page has ended it is the page count + 1.
        public int PageNumber { get; private set; }

        internal virtual void Open()
        {
            if (PageEvent != null)
                PageEvent.OnOpenDocument(this, document);
        }

        // The page in progress, started with the document's current size and margins if there is none.
        internal PageData Page()
        {
            if (Current == null)
                Current = document.StartPage();
            return Current;
        }

        internal virtual void Add(IElement element)
        {
            PageData page = Current ?? document.StartPage();
            List<Slice> slices = Layout.Of(element, page.Right - page.Left, false);
            if (slices.Count == 0)
                return;
            Current = page;
            foreach (Slice s in slices)
            {
                if (!page.AtTop && page.Y - s.Height < page.Bottom)
                {
                    EndPage();
                    page = Page();
                }
                s.Draw(DirectContent, page.Left, page.Y);
                page.Y -= s.Height;
                page.AtTop = false;
            }
        }

        internal void EndPage()
        {
            if (Current == null)
                return;
            if (PageEvent != null)
                PageEvent.OnEndPage(this, document);
            pages.Add(Current);
            Current = null;
            PageNumber++;
        }

        // Ends the last page, fires OnCloseDocument, writes the PDF (the stream is left open).
        internal virtual void Close()
        {
            EndPage();
            if (PageEvent != null)
                PageEvent.OnCloseDocument(this, document);
            if (pages.Count == 0)
                throw new IOException("The document has no pages.");
            var pdf = new PdfSharp.Pdf.PdfDocument();
            var images = new Dictionary<string, XImage>();
            foreach (PageData p in pages)
            {
                PdfSharp.Pdf.PdfPage pp = pdf.AddPage();
                pp.Width = XUnit.FromPoint(p.Size.Width);
                pp.Height = XUnit.FromPoint(p.Size.Height);
                using (XGraphics g = XGraphics.FromPdfPage(pp))
                {
                    var painter = new Painter(g, p.Size.Height, images);
                    foreach (Action<Painter> op in p.Ops)
                        op(painter);
                }
            }
            pdf.Save(output, false);
        }
    }

    public class PdfContentByte
    {
        private readonly PdfWriter writer;
        private readonly List<Action<Painter>> own;
        private Font textFont = new Font(BaseFont.Standard, 12, Font.NORMAL);
        private float textX, textY;

        // writer null: a template, which keeps its own drawing list.
        internal PdfContentByte(PdfWriter writer)
        {
            this.writer = writer;
            if (writer == null)
                own = new List<Action<Painter>>();
        }

        internal List<Action<Painter>> Ops { get { return own ?? writer.Page().Ops; } }

        /// <summary>
        /// Both bodies are empty, whereas iTextSharp writes the BT and ET text operators. Here the
        /// text state is only the font and position fields below.
        /// </summary>
        public void BeginText() { }
        public void EndText() { }

        public void SetFontAndSize(BaseFont bf, float size)
        {
            textFont = new Font(bf, size, Font.NORMAL);
        }

        public void SetTextMatrix(float x, float y)
        {
            textX = x;
            textY = y;
        }

        public void ShowText(string text)
        {
            DrawText(text, textFont, textX, textY);
            textX += FontStore.Measure(text, textFont);
        }

        public PdfTemplate CreateTemplate(float width, float height)
        {
            return new PdfTemplate(width, height);
        }

        // The template is drawn with the content it has when the document is written.
        public void AddTemplate(PdfTemplate template, float x, float y)
        {
            Ops.Add(p => p.Template(template, x, y));
        }

        internal void DrawText(string text, Font font, float x, float baseline)
        {
            var f = new Font(font.BaseFont, font.Size, font.Style) { Color = font.Color };
            Ops.Add(p => p.Text(text, f, x, baseline));
        }

        internal void DrawBox(float x, float y, float w, float h, float lineWidth)
        {
            Ops.Add(p => p.Box(x, y, w, h, lineWidth));
        }

        internal void DrawImage(Image img, float x, float y, float w, float h)
        {
            Ops.Add(p => p.Picture(img, x, y, w, h));
        }
    }

    /// <summary>
    /// Width and Height are only stored, so nothing clips the template's drawing to them. In
    /// iTextSharp the template is written as a form XObject whose content is clipped to that box.
    /// </summary>
    public class PdfTemplate : PdfContentByte
    {
        internal PdfTemplate(float width, float height) : base(null)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; private set; }
        public float Height { get; private set; }
    }

    // Draws recorded operations (PDF coordinates, y up) on a PDFsharp page.
    internal class Painter
    {
        private readonly XGraphics g;
        private readonly double pageHeight;
        private readonly Dictionary<string, XImage> images;
        private double dx, dy;

        public Painter(XGraphics g, double pageHeight, Dictionary<string, XImage> images)
        {
            this.g = g;
            this.pageHeight = pageHeight;
            this.images = images;
        }

        private double X(double x) { return dx + x; }
        private double Y(double y) { return pageHeight - (dy + y); }

        public void Text(string text, Font font, float x, float baseline)
        {
            XColor color = font.Color == null ? XColors.Black : XColor.FromArgb(font.Color.R, font.Color.G, font.Color.B);
            g.DrawString(text, FontStore.Get(font), new XSolidBrush(color), X(x), Y(baseline), XStringFormats.BaseLineLeft);
            if ((font.Style & Font.UNDERLINE) != 0)
            {
                double y = Y(baseline - font.Size * 0.12);
                g.DrawLine(new XPen(color, font.Size * 0.06), X(x), y, X(x) + FontStore.Measure(text, font), y);
            }
        }

        public void Box(float x, float y, float w, float h, float lineWidth)
        {
            g.DrawRectangle(new XPen(XColors.Black, lineWidth), X(x), Y(y + h), w, h);
        }

        public void Picture(Image img, float x, float y, float w, float h)
        {
            XImage xi;
            if (!images.TryGetValue(img.Source, out xi))
                images[img.Source] = xi = XImage.FromStream(new MemoryStream(img.Data));
            g.DrawImage(xi, X(x), Y(y + h), w, h);
        }

        public void Template(PdfTemplate template, float x, float y)
        {
            dx += x;
            dy += y;
            foreach (Action<Painter> op in template.Ops)
                op(this);
            dx -= x;
            dy -= y;
        }
    }
}
