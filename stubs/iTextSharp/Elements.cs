// iTextSharp 5 stand-in (not served): page geometry and the elements HTMLWorker builds; Layout.cs lays them out, PDFsharp draws them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using iTextSharp.text.pdf;
using PdfSharp.Drawing;

namespace iTextSharp.text
{
    public class DocumentException : Exception
    {
        public DocumentException() { }
        public DocumentException(string message) : base(message) { }
    }

    public class Rectangle
    {
        public const int BOX = 15;

        public Rectangle(float urx, float ury) : this(0, 0, urx, ury) { }

        public Rectangle(float llx, float lly, float urx, float ury)
        {
            Left = llx; Bottom = lly; Right = urx; Top = ury;
        }

        public float Left { get; private set; }
        public float Bottom { get; private set; }
        public float Right { get; private set; }
        public float Top { get; private set; }
        public float Width { get { return Right - Left; } }
        public float Height { get { return Top - Bottom; } }

        // The same page turned to landscape (width and height swapped).
        public Rectangle Rotate() { return new Rectangle(Bottom, Left, Top, Right); }

        public float GetLeft(float margin) { return Left + margin; }
        public float GetRight(float margin) { return Right - margin; }
        public float GetTop(float margin) { return Top - margin; }
        public float GetBottom(float margin) { return Bottom + margin; }
    }

    public static class PageSize
    {
        public static readonly Rectangle A4 = new Rectangle(595, 842);
        public static readonly Rectangle LETTER = new Rectangle(612, 792);
    }

    public static class Element
    {
        public const int ALIGN_LEFT = 0, ALIGN_CENTER = 1, ALIGN_RIGHT = 2, ALIGN_JUSTIFIED = 3;
    }

    public interface IElement
    {
        // The element's own (live) chunks; tables and images have none.
        List<Chunk> Chunks { get; }
    }

    public class BaseColor
    {
        public static readonly BaseColor BLACK = new BaseColor(0, 0, 0);

        public BaseColor(int red, int green, int blue)
        {
            R = red; G = green; B = blue;
        }

        public int R { get; private set; }
        public int G { get; private set; }
        public int B { get; private set; }
    }

    public class Font
    {
        public const int NORMAL = 0, BOLD = 1, ITALIC = 2, BOLDITALIC = 3, UNDERLINE = 4;

        /// <summary>
        /// Gives 12 pt and normal style, where iTextSharp's parameterless Font leaves family, size
        /// and style undefined (-1).
        /// </summary>
        public Font() : this(null, 12, NORMAL) { }

        public Font(BaseFont bf, float size, int style)
        {
            BaseFont = bf;
            Size = size;
            SetStyle(style);
        }

        // null: the standard font (Helvetica, drawn with FreeSans).
        public BaseFont BaseFont { get; private set; }
        public float Size { get; set; }
        public int Style { get; private set; }
        // null: black.
        public BaseColor Color { get; set; }

        public void SetStyle(int style) { Style = style < 0 ? NORMAL : style; }
        public void SetColor(int red, int green, int blue) { Color = new BaseColor(red, green, blue); }
    }

    public class Chunk
    {
        public Chunk(string content, Font font)
        {
            Content = content;
            Font = font;
        }

        public string Content { get; set; }
        public Font Font { get; set; }
    }

    public class Phrase : IElement
    {
        private readonly List<Chunk> chunks = new List<Chunk>();

        public Font Font { get; set; }
        public List<Chunk> Chunks { get { return chunks; } }
        public void Add(Chunk chunk) { chunks.Add(chunk); }
    }

    public class Paragraph : Phrase
    {
        public int Alignment { get; set; }
    }

    public class Image : IElement
    {
        internal byte[] Data;
        internal string Source;

        private Image() { }

        // Loads a local file (path or file:// URL) or an http(s) URL; throws when it can't be read or decoded.
        public static Image GetInstance(string fileOrUrl)
        {
            byte[] data;
            if (fileOrUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || fileOrUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                using (var web = new WebClient())
                    data = web.DownloadData(fileOrUrl);
            }
            else
            {
                data = File.ReadAllBytes(fileOrUrl.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(fileOrUrl).LocalPath : fileOrUrl);
            }
            var img = new Image { Data = data, Source = fileOrUrl };
            using (var x = XImage.FromStream(new MemoryStream(data)))
            {
                img.ScaledWidth = x.PixelWidth;
                img.ScaledHeight = x.PixelHeight;
            }
            return img;
        }

        public float ScaledWidth { get; private set; }
        public float ScaledHeight { get; private set; }
        public int Alignment { get; set; }
        public List<Chunk> Chunks { get { return new List<Chunk>(); } }

        public void ScaleAbsolute(float width, float height)
        {
            ScaledWidth = width;
            ScaledHeight = height;
        }
    }
}
