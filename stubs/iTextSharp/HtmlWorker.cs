// iTextSharp 5 stand-in (not served): HTMLWorker.ParseToList, HTML parsed by HtmlAgilityPack into Paragraphs, PdfPTables and Images.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using iTextSharp.text.pdf;

namespace iTextSharp.text.html.simpleparser
{
    // Accepted for the signature only.
    public class StyleSheet
    {
    }

    /// <summary>
    /// Only a fixed set of tags is recognised, each turned into a Paragraph of Chunks, a PdfPTable
    /// or an Image, and any other tag just passes its text on. So hr gives no line and a gives
    /// plain text with no Anchor, unlike iTextSharp's HTMLWorker, which draws a line for hr and
    /// makes an Anchor for a.
    /// </summary>
    public class HTMLWorker
    {
        /// <summary>
        /// ul, ol and li only break paragraphs, so items get no bullets or numbers and no List
        /// element is made, unlike iTextSharp, which builds List and ListItem objects for them.
        /// </summary>
        private const string Blocks = ",p,div,h1,h2,h3,h4,h5,h6,li,ul,ol,blockquote,center,";
        private readonly List<IElement> output;
        private Paragraph current;

        private HTMLWorker(List<IElement> output) { this.output = output; }

        // Top-level Paragraphs (p, div, h1-h6, loose text; br = "\n"), PdfPTables and Images.
        // An img that can't be loaded throws.
        public static List<IElement> ParseToList(TextReader reader, StyleSheet style)
        {
            // The StyleSheet argument is never read, so tag and class styles loaded into it have
            // no effect, whereas iTextSharp's HTMLWorker applies them to the parsed elements.
            var doc = new HtmlDocument();
            doc.LoadHtml(reader.ReadToEnd());
            var result = new List<IElement>();
            var worker = new HTMLWorker(result);
            worker.Children(doc.DocumentNode, new Look());
            worker.Flush();
            return result;
        }

        // The inherited font and alignment.
        private class Look
        {
            public float Size = 12;
            public int Style, Align;
            public BaseColor Color;

            public Look Copy() { return (Look)MemberwiseClone(); }
        }

        private void Children(HtmlNode node, Look look)
        {
            foreach (HtmlNode n in node.ChildNodes)
            {
                if (n.NodeType == HtmlNodeType.Text)
                    Text(Regex.Replace(HtmlEntity.DeEntitize(((HtmlTextNode)n).Text), "[ \t\r\n\f]+", " "), look);
                else if (n.NodeType == HtmlNodeType.Element)
                    Tag(n, n.Name.ToLowerInvariant(), Apply(n, n.Name.ToLowerInvariant(), look));
            }
        }

        private void Text(string text, Look look)
        {
            if (current == null)
                current = new Paragraph { Alignment = look.Align };
            current.Add(new Chunk(text, new Font(null, look.Size, look.Style) { Color = look.Color }));
        }

        private void Tag(HtmlNode e, string name, Look look)
        {
            if (name == "br")
                Text("\n", look);
            else if (name == "img" || name == "table")
            {
                Flush();
                output.Add(name == "img" ? (IElement)LoadImage(e, look) : Table(e, look));
            }
            else if (Blocks.Contains("," + name + ","))
            {
                Flush();
                Children(e, look);
                Flush();
            }
            else if (name != "script" && name != "style" && name != "head")
                Children(e, look);
        }

        // Ends the open paragraph: spaces collapsed across its chunks; one with nothing but spaces is dropped.
        private void Flush()
        {
            Paragraph p = current;
            current = null;
            if (p == null)
                return;
            bool afterSpace = true, content = false;
            foreach (Chunk c in p.Chunks)
            {
                var sb = new StringBuilder();
                foreach (char ch in c.Content)
                {
                    if (ch == ' ' && afterSpace)
                        continue;
                    sb.Append(ch);
                    afterSpace = ch == ' ' || ch == '\n';
                    content |= ch != ' ';
                }
                c.Content = sb.ToString();
            }
            p.Chunks.RemoveAll(c => c.Content.Length == 0);
            if (content)
                output.Add(p);
        }

        // b/strong/th bold, i/em italic, u underline, h1-h6 sizes (bold); align attribute; style color, font-size, text-align.
        private static Look Apply(HtmlNode e, string name, Look parent)
        {
            Look look = parent.Copy();
            int h = name.Length == 2 && name[0] == 'h' ? "123456".IndexOf(name[1]) : -1;
            if (h >= 0)
            {
                look.Size = new float[] { 24, 18, 14, 12, 10, 8 }[h];
                look.Style |= Font.BOLD;
            }
            if (name == "b" || name == "strong" || name == "th")
                look.Style |= Font.BOLD;
            if (name == "i" || name == "em")
                look.Style |= Font.ITALIC;
            if (name == "u")
                look.Style |= Font.UNDERLINE;
            if (name == "center")
                look.Align = Element.ALIGN_CENTER;
            if (name == "font")
                look.Color = ParseColor(e.GetAttributeValue("color", "")) ?? look.Color;
            if (h >= 0 || ",p,div,td,th,tr,".Contains("," + name + ","))
                look.Align = ParseAlign(e.GetAttributeValue("align", ""), look.Align);
            foreach (Match m in Regex.Matches(e.GetAttributeValue("style", ""), @"([\w-]+)\s*:\s*([^;]*)"))
            {
                string prop = m.Groups[1].Value.ToLowerInvariant(), value = m.Groups[2].Value.Trim().ToLowerInvariant();
                Match size = Regex.Match(value, @"^(\d*\.?\d+)\s*(pt|px)?$");
                if (prop == "color")
                    look.Color = ParseColor(value) ?? look.Color;
                else if (prop == "font-size" && size.Success)
                    look.Size = float.Parse(size.Groups[1].Value, CultureInfo.InvariantCulture) * (size.Groups[2].Value == "px" ? 0.75f : 1);
                else if (prop == "text-align")
                    look.Align = ParseAlign(value, look.Align);
            }
            return look;
        }

        private static int ParseAlign(string value, int otherwise)
        {
            int i = Array.IndexOf(new[] { "left", "center", "right", "justify" }, value.Trim().ToLowerInvariant());
            return i < 0 ? otherwise : i;
        }

        private static float? ParseNumber(string value, string unit)
        {
            Match m = Regex.Match(value ?? "", @"^\s*(\d*\.?\d+)\s*" + unit + @"\s*$");
            return m.Success ? float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : (float?)null;
        }

        // #rrggbb or #rgb.
        private static BaseColor ParseColor(string value)
        {
            string h = value.Trim().TrimStart('#');
            if (!value.Trim().StartsWith("#") || !Regex.IsMatch(h, "^([0-9a-fA-F]{3}){1,2}$"))
                return null;
            if (h.Length == 3)
                h = new string(new[] { h[0], h[0], h[1], h[1], h[2], h[2] });
            return new BaseColor(Convert.ToInt32(h.Substring(0, 2), 16), Convert.ToInt32(h.Substring(2, 2), 16), Convert.ToInt32(h.Substring(4, 2), 16));
        }

        // src: a local path or an http(s) URL; width/height attributes in points (one alone keeps the ratio).
        private static Image LoadImage(HtmlNode e, Look look)
        {
            Image img = Image.GetInstance(HtmlEntity.DeEntitize(e.GetAttributeValue("src", "")));
            float w = ParseNumber(e.GetAttributeValue("width", ""), "(px)?") ?? 0, h = ParseNumber(e.GetAttributeValue("height", ""), "(px)?") ?? 0;
            if (w > 0 || h > 0)
                img.ScaleAbsolute(w > 0 ? w : img.ScaledWidth * h / img.ScaledHeight, h > 0 ? h : img.ScaledHeight * w / img.ScaledWidth);
            img.Alignment = look.Align;
            return img;
        }

        private static void Rows(HtmlNode node, List<HtmlNode> rows)
        {
            foreach (HtmlNode n in node.ChildNodes)
            {
                string name = n.Name.ToLowerInvariant();
                if (name == "tr")
                    rows.Add(n);
                else if (name == "tbody" || name == "thead" || name == "tfoot")
                    Rows(n, rows);
            }
        }

        // Columns: the most cells in a row, a cell counted as its colspan (short rows are filled with empty cells);
        // widths from the percentages of cells that span one column, cells without one share the rest.
        private static PdfPTable Table(HtmlNode node, Look look)
        {
            var rows = new List<HtmlNode>();
            Rows(node, rows);
            var cells = rows.Select(tr => tr.ChildNodes.Where(n => n.Name.ToLowerInvariant() == "td" || n.Name.ToLowerInvariant() == "th").ToList()).ToList();
            int columns = Math.Max(1, cells.Count == 0 ? 1 : cells.Max(r => r.Sum(td => Math.Max(1, td.GetAttributeValue("colspan", 1)))));
            var table = new PdfPTable(columns);
            table.WidthPercentage = ParseNumber(node.GetAttributeValue("width", ""), "%") ?? 100;
            table.HorizontalAlignment = ParseAlign(node.GetAttributeValue("align", ""), Element.ALIGN_LEFT);
            int border = node.GetAttributeValue("border", 0) > 0 ? Rectangle.BOX : 0;
            look = look.Copy();
            look.Align = Element.ALIGN_LEFT;
            var widths = new float?[columns];
            for (int r = 0; r < rows.Count; r++)
            {
                Look rowLook = Apply(rows[r], "tr", look);
                for (int i = 0, k = 0; i < columns; k++)
                {
                    var cell = new PdfPCell { Border = border };
                    if (k < cells[r].Count)
                    {
                        HtmlNode td = cells[r][k];
                        Look cellLook = Apply(td, td.Name.ToLowerInvariant(), rowLook);
                        string styleWidth = Regex.Match(td.GetAttributeValue("style", ""), @"(?<![\w-])width\s*:\s*([^;]*)").Groups[1].Value;
                        cell.Colspan = Math.Max(1, td.GetAttributeValue("colspan", 1));
                        if (cell.Colspan == 1)
                            widths[i] = widths[i] ?? ParseNumber(td.GetAttributeValue("width", ""), "%") ?? ParseNumber(styleWidth, "%");
                        var worker = new HTMLWorker(cell.CompositeElements);
                        worker.Children(td, cellLook);
                        worker.Flush();
                        cell.HorizontalAlignment = cellLook.Align;
                    }
                    table.AddCell(cell);
                    i += cell.Colspan;
                }
            }
            float given = widths.Sum(w => w ?? 0);
            int unknown = widths.Count(w => w == null);
            float share = given < 100 ? (100 - given) / Math.Max(unknown, 1) : given / columns;
            for (int i = 0; i < columns; i++)
                table.RelativeWidths[i] = Math.Max(widths[i] ?? share, 1);
            return table;
        }
    }
}
