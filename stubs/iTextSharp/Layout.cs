// iTextSharp 5 stand-in (not served): lays paragraphs, tables and images out as unbreakable slices (a line, a table row, an image) drawn on a PdfContentByte.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using iTextSharp.text;

namespace iTextSharp.text.pdf
{
    internal abstract class Slice
    {
        public float Height;

        // x: left edge of the available width; top: PDF y (from the bottom) of the slice's top.
        public abstract void Draw(PdfContentByte cb, float x, float top);
    }

    internal static class Layout
    {
        internal const float Leading = 1.5f, Padding = 2f, BorderWidth = 0.5f;

        public static List<Slice> Of(IElement e, float width, bool rtl)
        {
            var table = e as PdfPTable;
            if (table != null)
                return Table(table, width, false);
            var img = e as Image;
            if (img != null)
                return new List<Slice> { new ImageSlice(img, width, rtl) };
            var par = e as Paragraph;
            return Lines(e.Chunks, width, par != null ? par.Alignment : Element.ALIGN_LEFT, rtl);
        }

        // Words wrapped to the width, fonts mixed on a line; "\n" ends a line.
        public static List<Slice> Lines(List<Chunk> chunks, float width, int align, bool rtl)
        {
            if (rtl && (align == Element.ALIGN_LEFT || align == Element.ALIGN_JUSTIFIED))
                align = Element.ALIGN_RIGHT;
            var lines = new List<Slice>();
            var line = new LineSlice(align, width);
            Font font = new Font();
            foreach (Chunk c in chunks)
            {
                font = c.Font ?? new Font();
                foreach (string token in Regex.Split(c.Content ?? "", "(\n| +)"))
                {
                    float w = FontStore.Measure(token, font);
                    if (token == "\n")
                        line = line.Finish(font, lines);
                    else if (token.StartsWith(" ") && line.HasWord)
                        line.Add(token, font, w);
                    else if (token.Length > 0 && token[0] != ' ')
                    {
                        if (line.HasWord && line.Width + w > width)
                            line = line.Finish(font, lines);
                        string word = token;
                        while (w > width && word.Length > 1)
                        {
                            // A word wider than the line is broken between characters.
                            int n = 1;
                            while (n < word.Length - 1 && FontStore.Measure(word.Substring(0, n + 1), font) <= width)
                                n++;
                            line.Add(word.Substring(0, n), font, FontStore.Measure(word.Substring(0, n), font));
                            line = line.Finish(font, lines);
                            word = word.Substring(n);
                            w = FontStore.Measure(word, font);
                        }
                        line.Add(word, font, w);
                    }
                }
            }
            if (line.HasWord || (lines.Count == 0 && chunks.Count > 0))
                line.Finish(font, lines);
            return lines;
        }

        public static List<Slice> Table(PdfPTable t, float avail, bool absolute)
        {
            float tw = absolute ? t.TotalWidth : avail * t.WidthPercentage / 100f;
            float off = absolute ? 0 : Offset(t.HorizontalAlignment, avail - tw);
            float sum = 0;
            foreach (float r in t.RelativeWidths)
                sum += r;
            var cw = new float[t.RelativeWidths.Length];
            for (int i = 0; i < cw.Length; i++)
                cw[i] = sum > 0 ? tw * t.RelativeWidths[i] / sum : tw / cw.Length;
            var rows = new List<Slice>();
            // Each table row becomes one slice that is never split, whereas iTextSharp by default
            // can split a row that does not fit on the remaining page.
            foreach (PdfPRow row in t.Rows)
                rows.Add(new RowSlice(row.GetCells(), cw, off, t.RunDirection == PdfWriter.RUN_DIRECTION_RTL));
            return rows;
        }

        internal static float Offset(int align, float free)
        {
            return align == Element.ALIGN_CENTER ? free / 2 : align == Element.ALIGN_RIGHT ? free : 0;
        }

        internal static bool SameFont(Font a, Font b)
        {
            if (a.BaseFont != b.BaseFont || a.Size != b.Size || a.Style != b.Style)
                return false;
            BaseColor x = a.Color ?? BaseColor.BLACK, y = b.Color ?? BaseColor.BLACK;
            return x.R == y.R && x.G == y.G && x.B == y.B;
        }
    }

    internal class LineSlice : Slice
    {
        private class Run
        {
            public string Text;
            public Font Font;
            public float X, W;
        }

        private readonly List<Run> runs = new List<Run>();
        private readonly int align;
        private readonly float width;
        private float baseline;
        public float Width;
        public bool HasWord;

        public LineSlice(int align, float width)
        {
            this.align = align;
            this.width = width;
        }

        public void Add(string text, Font font, float w)
        {
            Run last = runs.Count > 0 ? runs[runs.Count - 1] : null;
            if (last != null && Layout.SameFont(last.Font, font))
            {
                last.Text += text;
                last.W += w;
            }
            else
            {
                runs.Add(new Run { Text = text, Font = font, X = Width, W = w });
            }
            Width += w;
            HasWord = true;
        }

        // Adds the line to lines; returns the next (empty) line.
        public LineSlice Finish(Font font, List<Slice> lines)
        {
            if (runs.Count > 0)
            {
                Run last = runs[runs.Count - 1];
                string t = last.Text.TrimEnd(' ');
                if (t.Length != last.Text.Length)
                {
                    last.Text = t;
                    last.W = FontStore.Measure(t, last.Font);
                    Width = last.X + last.W;
                }
            }
            float size = runs.Count > 0 ? 0 : font.Size;
            foreach (Run r in runs)
                size = Math.Max(size, r.Font.Size);
            Height = size * Layout.Leading;
            baseline = (Height + 0.7f * size) / 2;
            lines.Add(this);
            return new LineSlice(align, width);
        }

        public override void Draw(PdfContentByte cb, float x, float top)
        {
            // Justified alignment falls through to an offset of 0, so justified lines are drawn
            // left-aligned with their spaces unchanged, whereas iTextSharp stretches each line but
            // the last to fill the width.
            float off = Layout.Offset(align, width - Width);
            foreach (Run r in runs)
                if (r.Text.Length > 0)
                    cb.DrawText(r.Text, r.Font, x + off + r.X, top - baseline);
        }
    }

    internal class ImageSlice : Slice
    {
        private readonly Image img;
        private readonly float w, h, off;

        public ImageSlice(Image img, float width, bool rtl)
        {
            this.img = img;
            w = img.ScaledWidth;
            h = img.ScaledHeight;
            if (w > width && w > 0)
            {
                h = h * width / w;
                w = width;
            }
            int a = rtl && img.Alignment == Element.ALIGN_LEFT ? Element.ALIGN_RIGHT : img.Alignment;
            off = Layout.Offset(a, width - w);
            Height = h;
        }

        public override void Draw(PdfContentByte cb, float x, float top)
        {
            cb.DrawImage(img, x + off, top - h, w, h);
        }
    }

    internal class RowSlice : Slice
    {
        private class Cell
        {
            public PdfPCell Source;
            public float X, W;
            public List<Slice> Content = new List<Slice>();
        }

        private readonly List<Cell> cells = new List<Cell>();

        // rtl: the first cell is laid at the right.
        public RowSlice(PdfPCell[] row, float[] cw, float off, bool rtl)
        {
            float total = 0, x = 0;
            foreach (float w in cw)
                total += w;
            for (int i = 0; i < row.Length && i < cw.Length; i++)
            {
                float w = 0;
                for (int j = i; j < cw.Length && j < i + (row[i] == null ? 1 : Math.Max(1, row[i].Colspan)); j++)
                    w += cw[j];
                var c = new Cell { Source = row[i], X = off + (rtl ? total - x - w : x), W = w };
                x += cw[i];
                if (c.Source == null)
                    continue;
                bool cellRtl = rtl || c.Source.RunDirection == PdfWriter.RUN_DIRECTION_RTL;
                // Padding here is fixed at Layout.Padding on every side; any padding set on the
                // cell is ignored, whereas iTextSharp uses the cell's own padding values.
                float inner = Math.Max(c.W - 2 * Layout.Padding, 1);
                if (c.Source.Phrase != null)
                    c.Content.AddRange(Layout.Lines(c.Source.Phrase.Chunks, inner, c.Source.HorizontalAlignment, cellRtl));
                foreach (IElement e in c.Source.CompositeElements)
                    c.Content.AddRange(Layout.Of(e, inner, cellRtl));
                float h = 2 * Layout.Padding;
                foreach (Slice s in c.Content)
                    h += s.Height;
                Height = Math.Max(Height, h);
                cells.Add(c);
            }
        }

        public override void Draw(PdfContentByte cb, float x, float top)
        {
            foreach (Cell c in cells)
            {
                float left = x + c.X, y = top - Layout.Padding;
                foreach (Slice s in c.Content)
                {
                    s.Draw(cb, left + Layout.Padding, y);
                    y -= s.Height;
                }
                // Any nonzero Border draws a full box at the fixed Layout.BorderWidth, whereas in
                // iTextSharp Border is a bit mask that picks which sides to draw and the cell's
                // own border width applies.
                if (c.Source.Border != 0)
                    cb.DrawBox(left, top - Height, c.W, Height, Layout.BorderWidth);
            }
        }
    }
}
