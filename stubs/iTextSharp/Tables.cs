// iTextSharp 5 stand-in (not served): PdfPTable, PdfPRow and PdfPCell; Layout.cs lays them out, PDFsharp draws them.
using System;
using System.Collections.Generic;
using iTextSharp.text;

namespace iTextSharp.text.pdf
{
    public class PdfPCell
    {
        public PdfPCell()
        {
            Border = Rectangle.BOX;
            Colspan = 1;
            CompositeElements = new List<IElement>();
        }

        // Text mode content; null in composite mode (cells built from HTML or filled with AddElement).
        public Phrase Phrase { get; set; }
        public List<IElement> CompositeElements { get; private set; }
        public int RunDirection { get; set; }
        public bool NoWrap { get; set; }
        // 0: no border; anything else: a box around the cell.
        public int Border { get; set; }
        // Used for Phrase (text mode); composite content keeps its own paragraph alignment.
        public int HorizontalAlignment { get; set; }
        public int Colspan { get; set; }

        public void AddElement(IElement element)
        {
            Phrase = null;
            CompositeElements.Add(element);
        }
    }

    public class PdfPRow
    {
        private readonly PdfPCell[] cells;

        internal PdfPRow(PdfPCell[] cells) { this.cells = cells; }

        public PdfPCell[] GetCells() { return cells; }
    }

    public class PdfPTable : IElement
    {
        private readonly int columns;
        private PdfPCell[] pending;
        private int filled;
        // Column widths, relative to each other.
        internal float[] RelativeWidths;

        public PdfPTable(int numColumns)
        {
            columns = numColumns < 1 ? 1 : numColumns;
            RelativeWidths = new float[columns];
            for (int i = 0; i < columns; i++)
                RelativeWidths[i] = 1;
            pending = new PdfPCell[columns];
            Rows = new List<PdfPRow>();
            DefaultCell = new PdfPCell();
            WidthPercentage = 80;
            HorizontalAlignment = Element.ALIGN_CENTER;
        }

        // Completed rows only (a row is completed when its last column gets a cell).
        public List<PdfPRow> Rows { get; private set; }
        public int RunDirection { get; set; }
        public PdfPCell DefaultCell { get; private set; }
        // Width used by WriteSelectedRows; Document.Add uses WidthPercentage of the space between the margins.
        public float TotalWidth { get; set; }
        public float WidthPercentage { get; set; }
        public int HorizontalAlignment { get; set; }
        public List<Chunk> Chunks { get { return new List<Chunk>(); } }

        // A cell spanning n columns leaves null in the row's n - 1 places after it.
        public void AddCell(PdfPCell cell)
        {
            pending[filled] = cell;
            filled += Math.Max(1, Math.Min(cell.Colspan, columns - filled));
            if (filled == columns)
            {
                Rows.Add(new PdfPRow(pending));
                pending = new PdfPCell[columns];
                filled = 0;
            }
        }

        // Draws rows rowStart..rowEnd-1 (rowEnd -1: to the last), TotalWidth wide, top left corner at (xPos, yPos);
        // returns the y below the last row drawn.
        public float WriteSelectedRows(int rowStart, int rowEnd, float xPos, float yPos, PdfContentByte canvas)
        {
            // This stub accepts a TotalWidth of zero, unlike iTextSharp, which throws when the
            // table width is not greater than zero.
            List<Slice> rows = Layout.Table(this, TotalWidth, true);
            if (rowEnd < 0 || rowEnd > rows.Count)
                rowEnd = rows.Count;
            for (int i = rowStart < 0 ? 0 : rowStart; i < rowEnd; i++)
            {
                rows[i].Draw(canvas, xPos, yPos);
                yPos -= rows[i].Height;
            }
            return yPos;
        }
    }
}
