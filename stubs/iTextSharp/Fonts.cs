// iTextSharp 5 stand-in (not served): BaseFont, a TrueType file or the standard font (Debian's FreeSans), handed on to PDFsharp's font resolver.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace iTextSharp.text.pdf
{
    /// <summary>
    /// Every font, the standard one included, is an embedded TrueType font drawn by PDFsharp. The
    /// standard font is FreeSans read from the system font folder, not one of the unembedded PDF
    /// base fonts that iTextSharp uses for Helvetica and the other standard names.
    /// </summary>
    public class BaseFont
    {
        public const string IDENTITY_H = "Identity-H", CP1252 = "Cp1252", HELVETICA = "Helvetica";
        public const bool EMBEDDED = true, NOT_EMBEDDED = false;

        // The PDFsharp family: "FreeSans" for the standard font, else the key of a registered file.
        internal readonly string Family;
        internal static readonly BaseFont Standard = new BaseFont(FontStore.StandardFamily);

        private BaseFont(string family) { Family = family; }

        // A .ttf/.otf name (or an existing file) is that font, embedded as a Unicode subset; any other name
        // (Helvetica...) is the standard font. Encoding and embedding flags change nothing.
        public static BaseFont CreateFont(string name, string encoding, bool embedded)
        {
            // A name without a .ttf or .otf extension that is not an existing file gives the
            // standard font. So a collection entry such as name.ttc,0 or an unknown name becomes
            // FreeSans, where iTextSharp loads the collection font or throws a DocumentException.
            string ext = Path.GetExtension(name ?? "").ToLowerInvariant();
            if (ext != ".ttf" && ext != ".otf" && !File.Exists(name))
                return Standard;
            if (!File.Exists(name))
                throw new IOException(name + " not found as file or resource.");
            return new BaseFont(FontStore.RegisterFile(Path.GetFullPath(name)));
        }

        public float GetWidthPoint(string text, float fontSize)
        {
            return FontStore.Measure(text, new Font(this, fontSize, Font.NORMAL));
        }
    }

    internal static class FontStore
    {
        internal const string StandardFamily = "FreeSans";
        private const string Dir = "/usr/share/fonts/truetype/freefont/";
        private static readonly object sync = new object();
        private static readonly Dictionary<string, string> files = new Dictionary<string, string>();
        private static readonly Dictionary<string, XFont> xfonts = new Dictionary<string, XFont>();
        private static readonly Dictionary<string, byte[]> data = new Dictionary<string, byte[]>();
        private static XGraphics measure;

        static FontStore()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new Resolver();
        }

        internal static string RegisterFile(string path)
        {
            lock (sync)
                files["ttf:" + path] = path;
            return "ttf:" + path;
        }

        internal static XFont Get(Font font)
        {
            string family = font.BaseFont != null ? font.BaseFont.Family : StandardFamily;
            int style = font.Style & Font.BOLDITALIC;
            string key = family + "|" + font.Size + "|" + style;
            lock (sync)
            {
                XFont xf;
                if (!xfonts.TryGetValue(key, out xf))
                {
                    var xs = style == Font.BOLDITALIC ? XFontStyleEx.BoldItalic : style == Font.BOLD ? XFontStyleEx.Bold : style == Font.ITALIC ? XFontStyleEx.Italic : XFontStyleEx.Regular;
                    xfonts[key] = xf = new XFont(family, Math.Max(font.Size, 0.1), xs, new XPdfFontOptions(PdfFontEncoding.Unicode));
                }
                return xf;
            }
        }

        internal static float Measure(string text, Font font)
        {
            if (string.IsNullOrEmpty(text))
                return 0;
            XFont xf = Get(font);
            lock (sync)
            {
                if (measure == null)
                    measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
                return (float)measure.MeasureString(text, xf).Width;
            }
        }

        // Registered files are used as they are (bold/italic simulated); the standard font takes FreeSans' style files.
        private class Resolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                string path;
                lock (sync)
                    if (files.TryGetValue(familyName, out path))
                        return new FontResolverInfo(path, isBold, isItalic);
                return new FontResolverInfo(Dir + StandardFamily + (isBold ? "Bold" : "") + (isItalic ? "Oblique" : "") + ".ttf");
            }

            public byte[] GetFont(string faceName)
            {
                lock (sync)
                {
                    byte[] bytes;
                    if (!data.TryGetValue(faceName, out bytes))
                        data[faceName] = bytes = Flatten(File.ReadAllBytes(faceName));
                    return bytes;
                }
            }
        }

        // PDFsharp 6.2.4's subset follows composite glyphs one level only (FreeSans' Ü = U + dieresis, and dieresis
        // = two dots, which got lost), so composites made of composites placed by plain x/y moves are flattened:
        // new glyf and loca tables are appended to the font and its table directory pointed at them.
        private static byte[] Flatten(byte[] f)
        {
            var dir = new Dictionary<string, int>();
            for (int i = 0; i < U16(f, 4); i++)
                dir[Encoding.ASCII.GetString(f, 12 + 16 * i, 4)] = 12 + 16 * i;
            if (!dir.ContainsKey("glyf") || !dir.ContainsKey("loca") || !dir.ContainsKey("maxp") || !dir.ContainsKey("head"))
                return f;
            int head = (int)U32(f, dir["head"] + 8), loca = (int)U32(f, dir["loca"] + 8), glyf = (int)U32(f, dir["glyf"] + 8);
            int count = U16(f, (int)U32(f, dir["maxp"] + 8) + 4);
            bool longLoca = U16(f, head + 50) == 1;
            var starts = new int[count + 1];
            for (int g = 0; g <= count; g++)
                starts[g] = glyf + (longLoca ? (int)U32(f, loca + 4 * g) : 2 * U16(f, loca + 2 * g));
            var o = new MemoryStream();
            o.Write(f, 0, f.Length);
            while (o.Length % 4 != 0)
                o.WriteByte(0);
            int newGlyf = (int)o.Length;
            var offsets = new List<int>();
            bool changed = false;
            for (int g = 0; g <= count; g++)
            {
                offsets.Add((int)o.Length - newGlyf);
                if (g == count)
                    break;
                List<int[]> comps = Components(f, starts, g), flat = new List<int[]>();
                if (comps != null && Expand(f, starts, comps, 0, 0, flat, 0))
                {
                    changed = true;
                    o.Write(f, starts[g], 10);
                    for (int k = 0; k < flat.Count; k++)
                    {
                        int[] c = flat[k];
                        foreach (int v in new[] { (c[0] & ~0x120) | 1 | (k < flat.Count - 1 ? 0x20 : 0), c[1], c[2], c[3] })
                        {
                            o.WriteByte((byte)(v >> 8));
                            o.WriteByte((byte)v);
                        }
                        o.Write(f, c[4], c[5]);
                    }
                }
                else
                    o.Write(f, starts[g], starts[g + 1] - starts[g]);
                while (o.Length % 4 != 0)
                    o.WriteByte(0);
            }
            if (!changed)
                return f;
            int newLoca = (int)o.Length;
            foreach (int v in offsets)
                o.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);
            byte[] r = o.ToArray();
            Put32(r, dir["glyf"] + 8, newGlyf);
            Put32(r, dir["glyf"] + 12, newLoca - newGlyf);
            Put32(r, dir["loca"] + 8, newLoca);
            Put32(r, dir["loca"] + 12, offsets.Count * 4);
            r[head + 50] = 0;
            r[head + 51] = 1;
            return r;
        }

        // A composite glyph's components as {flags, glyph, arg1, arg2, transform position, transform length}; null if not composite.
        private static List<int[]> Components(byte[] f, int[] starts, int g)
        {
            if (g + 1 >= starts.Length || starts[g + 1] == starts[g] || (short)U16(f, starts[g]) >= 0)
                return null;
            var list = new List<int[]>();
            for (int p = starts[g] + 10, flags = 0x20; (flags & 0x20) != 0;)
            {
                flags = U16(f, p);
                bool words = (flags & 1) != 0, xy = (flags & 2) != 0;
                int a1 = words ? (short)U16(f, p + 4) : xy ? (sbyte)f[p + 4] : (int)f[p + 4];
                int a2 = words ? (short)U16(f, p + 6) : xy ? (sbyte)f[p + 5] : (int)f[p + 5];
                int t = p + (words ? 8 : 6), tl = (flags & 8) != 0 ? 2 : (flags & 0x40) != 0 ? 4 : (flags & 0x80) != 0 ? 8 : 0;
                list.Add(new[] { flags, U16(f, p + 2), a1, a2, t, tl });
                p = t + tl;
            }
            return list;
        }

        // Lists the components with nested composites replaced by their parts; true if any was replaced.
        private static bool Expand(byte[] f, int[] starts, List<int[]> comps, int dx, int dy, List<int[]> into, int depth)
        {
            bool expanded = false;
            foreach (int[] c in comps)
            {
                List<int[]> sub = (c[0] & 0xCA) == 2 && depth < 8 ? Components(f, starts, c[1]) : null;
                if (sub != null && sub.TrueForAll(s => (s[0] & 0x802) == 2))
                {
                    expanded = true;
                    Expand(f, starts, sub, dx + c[2], dy + c[3], into, depth + 1);
                }
                else
                    into.Add(new[] { c[0], c[1], c[2] + dx, c[3] + dy, c[4], c[5] });
            }
            return expanded;
        }

        private static int U16(byte[] b, int p) { return (b[p] << 8) | b[p + 1]; }
        private static uint U32(byte[] b, int p) { return (uint)((b[p] << 24) | (b[p + 1] << 16) | (b[p + 2] << 8) | b[p + 3]); }
        private static void Put32(byte[] b, int p, int v) { b[p] = (byte)(v >> 24); b[p + 1] = (byte)(v >> 16); b[p + 2] = (byte)(v >> 8); b[p + 3] = (byte)v; }
    }
}
