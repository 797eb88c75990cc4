/*
 * Draws an HTML header, an HTML footer and an optional "page X of Y" line onto every page of an
 * iTextSharp document by handling the writer's page events. OnOpenDocument creates the Helvetica
 * base font, takes the writer's direct canvas and creates an empty paging template. OnEndPage runs
 * once per finished page. It fills order address placeholders into the header and footer HTML,
 * parses that HTML, and can swap the fonts for an embedded Unicode font. It then writes both as
 * borderless full-width tables and stamps the shared paging template after the page-number text.
 * OnCloseDocument writes the final page count into that template, so the total shows on pages that
 * were already finished; the properties must be set before the first page ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nop.Core;
using Nop.Core.Domain.Orders;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.html.simpleparser;

namespace Nop.Plugin.Misc.Pdf.Services
{
    /// <summary>
    /// Page event handler that the writer calls back; the fields below are filled in OnOpenDocument
    /// and read in OnEndPage and OnCloseDocument, so OnOpenDocument has to run before the others.
    /// </summary>
    public class PdfFooter : PdfPageEventHelper
    {
        #region Fields

        /// <summary>
        /// Direct content canvas of the writer, taken in OnOpenDocument and used to draw the "page
        /// X of" text on top of each page.
        /// </summary>
        PdfContentByte cb;
        PdfTemplate template;
        /// <summary>
        /// Created as a 50 by 50 point template in OnOpenDocument. It is placed on each page while
        /// still empty and only receives its text in OnCloseDocument, when the final count is
        /// known.
        /// </summary>
        PdfTemplate headerFooterPagingTemplate;//total number of pages
        /// <summary>
        /// Helvetica with CP1252 encoding, not embedded. The paging text and the total are always
        /// drawn with it, whatever DiacriticalMarks says.
        /// </summary>
        BaseFont bf = null;
        DateTime PrintTime = DateTime.Now;
        private HtmlPdfService _htmlPdfService;

        /// <summary>
        /// Raw values as set by the caller. The property getters below turn null, empty, zero or
        /// negative values into the defaults that OnEndPage uses.
        /// </summary>
        private string _header;
        private string _footer;
        private bool _showPagingFooter;
        private bool _diacriticalMarks;
        private string _pagingText;
        private int _pagingFontSize;
        private int _pagingFloatX;
        private int _pagingFloatY;
        private int _footerFloatX;
        private int _footerFloatY;
        private int _headerFloatX;
        private int _headerFloatY;
        private string _fontFileName;
        private Order _pdfOrder;
        #endregion

        #region Properties

        /// <summary>
        /// HTML drawn at the top of each page. Null or empty reads as "", so the placeholder
        /// Replace calls and the StringReader in OnEndPage always get a string.
        /// </summary>
        public string Header
        {
            get
            {
                return string.IsNullOrEmpty(_header) ? "" : _header;
            }
            set
            {
                _header = value;
            }
        }
        /// <summary>
        /// Footer text
        /// </summary>
        public string Footer
        {
            // Null or empty gives "", and parsing "" adds no element to the footer cell.
            get
            {
                return string.IsNullOrEmpty(_footer) ? "" : _footer;
            }
            set
            {
                _footer = value;
            }
        }
        /// <summary>
        /// Pdf Font file name to use when printing (e.g., arial.ttf)
        /// </summary>
        public string FontFileName
        {
            // GetFont looks the name up in the App_Data/Pdf folder, so the file must exist there
            // whenever DiacriticalMarks is on.
            get
            {
                return string.IsNullOrEmpty(_fontFileName) ? "FreeSerif.ttf" : _fontFileName;
            }
            set
            {
                _fontFileName = value;
            }
        }
        /// <summary>
        /// Footer paging text. It must contain "{0}" for the page number,
        /// otherwise "Page {0} of " is used. The total number of pages
        /// is printed right after it.
        /// </summary>
        public string FooterPagingText
        {
            // Falls back to "Page {0} of " when the text is empty or lacks "{0}". For example
            // "Seite {0} von " is kept, but "Seite von" becomes "Page {0} of ". The value is
            // passed to string.Format with one argument, so any other brace in it must form a
            // valid format item.
            get
            {
                var safeDefault = "Page {0} of ";
                if (string.IsNullOrEmpty(_pagingText))
                    return safeDefault;
                if (!_pagingText.Contains("{0}"))
                    return safeDefault;
                return _pagingText;
            }
            set
            {
                _pagingText = value;
            }
        }
        /// <summary>
        /// X position of Footer Paging Item, in pixels, from right Bottom of page.
        /// </summary>
        public int FooterPagingFloatX
        {
            // Zero and negative values read as 0. OnEndPage measures this offset leftwards from
            // the page's right edge to find where the page-number text starts.
            get
            {
                if (_pagingFloatX <= 0)
                    return 0;
                return _pagingFloatX;
            }
            set
            {
                _pagingFloatX = value;
            }
        }
        /// <summary>
        /// X position of Footer Item, in pixels, from left Bottom of page.
        /// </summary>
        public int FooterFloatX
        {
            // Zero and negative values read as 0. The footer table's left edge is placed at this
            // absolute x coordinate.
            get
            {
                if (_footerFloatX <= 0)
                    return 0;
                return _footerFloatX;
            }
            set
            {
                _footerFloatX = value;
            }
        }
        /// <summary>
        /// Y position of Footer Item, in pixels, from Bottom of page.
        /// </summary>
        public int FooterFloatY
        {
            // Zero and negative values read as 0. It is added to the document's bottom margin line
            // to give the footer table's top edge.
            get
            {
                if (_footerFloatY <= 0)
                    return 0;
                return _footerFloatY;
            }
            set
            {
                _footerFloatY = value;
            }
        }
        /// <summary>
        /// X position of Header Item, in pixels, from top left of page.
        /// </summary>
        public int HeaderFloatX
        {
            // Zero and negative values read as 0. The header table's left edge is placed at this
            // absolute x coordinate.
            get
            {
                if (_headerFloatX <= 0)
                    return 0;
                return _headerFloatX;
            }
            set
            {
                _headerFloatX = value;
            }
        }
        /// <summary>
        /// Y position of Header Item, in pixels, from top of page.
        /// </summary>
        public int HeaderFloatY
        {
            // Zero and negative values read as 0. It is subtracted from the page's top edge to
            // give the header table's top edge.
            get
            {
                if (_headerFloatY <= 0)
                    return 0;
                return _headerFloatY;
            }
            set
            {
                _headerFloatY = value;
            }
        }
        /// <summary>
        /// Y position of Footer Paging Item, in pixels, from right Bottom of page.
        /// </summary>
        public int FooterPagingFloatY
        {
            // Zero and negative values read as 0. It is measured up from the page's bottom edge to
            // the baseline of the page-number text and the total.
            get
            {
                if (_pagingFloatY <= 0)
                    return 0;
                return _pagingFloatY;
            }
            set
            {
                _pagingFloatY = value;
            }
        }
        /// <summary>
        /// Footer Paging Item Font size.
        /// </summary>
        public int FooterPagingFontSize
        {
            // Zero or negative falls back to 8. The same size is used in OnEndPage and
            // OnCloseDocument, so the page text and the total always match.
            get
            {
                if (_pagingFontSize <= 0)
                    return 8;
                return _pagingFontSize;
            }
            set
            {
                _pagingFontSize = value;
            }
        }
        /// <summary>
        /// Show Paging in Footer
        /// </summary>
        public bool ShowPagingFooter
        {
            // When false, OnEndPage draws neither the page text nor the template. OnCloseDocument
            // still fills the template, but it is placed on no page.
            get
            {
                return _showPagingFooter;
            }
            set
            {
                _showPagingFooter = value;
            }
        }

        /// <summary>
        /// Use the embedded unicode font so that diacritical marks are printed
        /// </summary>
        public bool DiacriticalMarks
        {
            // When true, OnEndPage replaces the font of each parsed header and footer chunk with
            // the embedded Identity-H font from GetFont.
            get
            {
                return _diacriticalMarks;
            }
            set
            {
                _diacriticalMarks = value;
            }
        }

        /// <summary>
        /// Pdf Order entity
        /// </summary>
        public Order PdfOrder
        {
            // Order whose billing and shipping addresses fill the placeholders. When null,
            // placeholders stay in the text as written.
            get { return _pdfOrder; }
            set { _pdfOrder = value; }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Get the font for output pdf. Set Identity-H, because some languages need unicode
        /// </summary>
        /// <returns>Font</returns>
        protected Font GetFont()
        {
            // Builds a new embedded Identity-H base font from the configured file at size 10
            // normal. Callers then copy style, size and colour from the font they replace. It is
            // called once per chunk and cell, so the file is loaded again for each.
            string fontPath = Path.Combine(CommonHelper.MapPath("~/App_Data/Pdf/"), FontFileName);
            BaseFont basefont = BaseFont.CreateFont(fontPath, BaseFont.IDENTITY_H, BaseFont.EMBEDDED);
            Font font = new Font(basefont, 10, Font.NORMAL);
            return font;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Runs once when the document opens, before any page ends. It sets up the shared font,
        /// canvas and templates that the other two handlers rely on.
        /// </summary>
        public override void OnOpenDocument(PdfWriter writer, Document document)
        {
            try
            {
                // Stored when the document opens, so it holds the open time rather than the time
                // the object was created.
                PrintTime = DateTime.Now;
                // Exceptions from font creation here propagate to the caller, and the document is
                // then not set up for the page handlers.
                bf = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
                cb = writer.DirectContent;
                template = cb.CreateTemplate(100, 100);
                // The paging template must exist before the first OnEndPage, because each page
                // adds it by reference and it is filled only at close.
                headerFooterPagingTemplate = cb.CreateTemplate(50, 50);
            }
            catch (DocumentException)
            {
                // Both catch blocks rethrow the same exception unchanged, so callers see the
                // original DocumentException or IOException.
                throw;
            }
            catch (System.IO.IOException)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs after each page is complete. It rebuilds the header and footer from the templates
        /// every time, so the cost grows with the number of pages.
        /// </summary>
        public override void OnEndPage(PdfWriter writer, Document document)
        {
            base.OnEndPage(writer, document);

            // One-column tables, each holding a single cell, so the parsed HTML stacks vertically
            // in one block.
            PdfPTable tabHead = new PdfPTable(1);
            PdfPTable tabFoot = new PdfPTable(1);

            PdfPCell cellHead = new PdfPCell();
            PdfPCell cellFoot = new PdfPCell();

            // Local copies are changed, so Header and Footer keep their placeholders for the next
            // page.
            string header = Header;
            string footer = Footer;

            // Placeholders are filled only for an address that exists. With no shipping address,
            // for example, "{ShippingAddress.City}" stays in the output as literal text.
            if (PdfOrder != null)
            {
                if (PdfOrder.BillingAddress != null)
                {
                    // string.Replace removes the placeholder when the address value is null. A
                    // null Email turns "Mail: {BillingAddress.Email}" into "Mail: ".
                    header = header.Replace("{BillingAddress.Email}", PdfOrder.BillingAddress.Email);
                    header = header.Replace("{BillingAddress.Company}", PdfOrder.BillingAddress.Company);
                    header = header.Replace("{BillingAddress.FirstName}", PdfOrder.BillingAddress.FirstName);
                    header = header.Replace("{BillingAddress.LastName}", PdfOrder.BillingAddress.LastName);
                    header = header.Replace("{BillingAddress.PhoneNumber}", PdfOrder.BillingAddress.PhoneNumber);
                    header = header.Replace("{BillingAddress.FaxNumber}", PdfOrder.BillingAddress.FaxNumber);
                    header = header.Replace("{BillingAddress.Address1}", PdfOrder.BillingAddress.Address1);
                    header = header.Replace("{BillingAddress.Address2}", PdfOrder.BillingAddress.Address2);
                    header = header.Replace("{BillingAddress.City}", PdfOrder.BillingAddress.City);
                    // State and country are entities, so their Name is used and an empty string
                    // stands in when they are missing.
                    header = header.Replace("{BillingAddress.StateProvince}", PdfOrder.BillingAddress.StateProvince != null ? PdfOrder.BillingAddress.StateProvince.Name : "");
                    header = header.Replace("{BillingAddress.Country}", PdfOrder.BillingAddress.Country != null ? PdfOrder.BillingAddress.Country.Name : "");
                    header = header.Replace("{BillingAddress.ZipPostalCode}", PdfOrder.BillingAddress.ZipPostalCode);

                    footer = footer.Replace("{BillingAddress.Email}", PdfOrder.BillingAddress.Email);
                    footer = footer.Replace("{BillingAddress.Company}", PdfOrder.BillingAddress.Company);
                    footer = footer.Replace("{BillingAddress.FirstName}", PdfOrder.BillingAddress.FirstName);
                    footer = footer.Replace("{BillingAddress.LastName}", PdfOrder.BillingAddress.LastName);
                    footer = footer.Replace("{BillingAddress.PhoneNumber}", PdfOrder.BillingAddress.PhoneNumber);
                    footer = footer.Replace("{BillingAddress.FaxNumber}", PdfOrder.BillingAddress.FaxNumber);
                    footer = footer.Replace("{BillingAddress.Address1}", PdfOrder.BillingAddress.Address1);
                    footer = footer.Replace("{BillingAddress.Address2}", PdfOrder.BillingAddress.Address2);
                    footer = footer.Replace("{BillingAddress.City}", PdfOrder.BillingAddress.City);
                    footer = footer.Replace("{BillingAddress.StateProvince}", PdfOrder.BillingAddress.StateProvince != null ? PdfOrder.BillingAddress.StateProvince.Name : "");
                    footer = footer.Replace("{BillingAddress.Country}", PdfOrder.BillingAddress.Country != null ? PdfOrder.BillingAddress.Country.Name : "");
                    footer = footer.Replace("{BillingAddress.ZipPostalCode}", PdfOrder.BillingAddress.ZipPostalCode);
                }
                // Same placeholder set as for billing, under the ShippingAddress prefix, applied
                // to both header and footer.
                if (PdfOrder.ShippingAddress != null)
                {
                    header = header.Replace("{ShippingAddress.Email}", PdfOrder.ShippingAddress.Email);
                    header = header.Replace("{ShippingAddress.Company}", PdfOrder.ShippingAddress.Company);
                    header = header.Replace("{ShippingAddress.FirstName}", PdfOrder.ShippingAddress.FirstName);
                    header = header.Replace("{ShippingAddress.LastName}", PdfOrder.ShippingAddress.LastName);
                    header = header.Replace("{ShippingAddress.PhoneNumber}", PdfOrder.ShippingAddress.PhoneNumber);
                    header = header.Replace("{ShippingAddress.FaxNumber}", PdfOrder.ShippingAddress.FaxNumber);
                    header = header.Replace("{ShippingAddress.Address1}", PdfOrder.ShippingAddress.Address1);
                    header = header.Replace("{ShippingAddress.Address2}", PdfOrder.ShippingAddress.Address2);
                    header = header.Replace("{ShippingAddress.City}", PdfOrder.ShippingAddress.City);
                    header = header.Replace("{ShippingAddress.StateProvince}", PdfOrder.ShippingAddress.StateProvince != null ? PdfOrder.ShippingAddress.StateProvince.Name : "");
                    header = header.Replace("{ShippingAddress.Country}", PdfOrder.ShippingAddress.Country != null ? PdfOrder.ShippingAddress.Country.Name : "");
                    header = header.Replace("{ShippingAddress.ZipPostalCode}", PdfOrder.ShippingAddress.ZipPostalCode);

                    footer = footer.Replace("{ShippingAddress.Email}", PdfOrder.ShippingAddress.Email);
                    footer = footer.Replace("{ShippingAddress.Company}", PdfOrder.ShippingAddress.Company);
                    footer = footer.Replace("{ShippingAddress.FirstName}", PdfOrder.ShippingAddress.FirstName);
                    footer = footer.Replace("{ShippingAddress.LastName}", PdfOrder.ShippingAddress.LastName);
                    footer = footer.Replace("{ShippingAddress.PhoneNumber}", PdfOrder.ShippingAddress.PhoneNumber);
                    footer = footer.Replace("{ShippingAddress.FaxNumber}", PdfOrder.ShippingAddress.FaxNumber);
                    footer = footer.Replace("{ShippingAddress.Address1}", PdfOrder.ShippingAddress.Address1);
                    footer = footer.Replace("{ShippingAddress.Address2}", PdfOrder.ShippingAddress.Address2);
                    footer = footer.Replace("{ShippingAddress.City}", PdfOrder.ShippingAddress.City);
                    footer = footer.Replace("{ShippingAddress.StateProvince}", PdfOrder.ShippingAddress.StateProvince != null ? PdfOrder.ShippingAddress.StateProvince.Name : "");
                    footer = footer.Replace("{ShippingAddress.Country}", PdfOrder.ShippingAddress.Country != null ? PdfOrder.ShippingAddress.Country.Name : "");
                    footer = footer.Replace("{ShippingAddress.ZipPostalCode}", PdfOrder.ShippingAddress.ZipPostalCode);
                }
            }

            // The header string is read as HTML markup. Each top-level element the parser returns,
            // such as a paragraph or table, becomes one element in the header cell.
            TextReader tagReaderHeader = new StringReader(header);
            List<IElement> parsedListHeader = HTMLWorker.ParseToList(tagReaderHeader, null);
            for (int k = 0; k < parsedListHeader.Count; k++)
            {
                // The font swap reaches the chunks of each top-level element and, for a table, the
                // cell phrases and cell contents. It also reaches one table nested inside a cell.
                // Text in tables nested deeper keeps its parsed font.
                if (DiacriticalMarks)
                {
                    for (int i = 0; i < parsedListHeader[k].Chunks.Count; i++)
                    {
                        Font newFont = this.GetFont();
                        Font oldFont = parsedListHeader[k].Chunks[i].Font;
                        // Style, size and colour are copied so that only the glyph source changes.
                        // Bold 12-point red text, for example, stays bold 12-point red in the
                        // embedded font.
                        newFont.SetStyle(oldFont.Style);
                        newFont.Size = oldFont.Size;
                        newFont.Color = oldFont.Color;
                        if (oldFont.Color != null)
                            newFont.SetColor(oldFont.Color.R, oldFont.Color.G, oldFont.Color.B);
                        parsedListHeader[k].Chunks[i].Font = newFont;
                    }

                    // A parsed HTML table keeps its text inside cells, which the chunk loop above
                    // does not reach, so its rows are walked separately.
                    if (parsedListHeader[k] is PdfPTable)
                    {
                        PdfPTable bTable = ((PdfPTable)parsedListHeader[k]);
                        foreach (PdfPRow childRow in bTable.Rows)
                        {
                            PdfPCell[] cells = childRow.GetCells();
                            foreach (PdfPCell childCell in cells)
                            {
                                // GetCells can hold null entries, such as positions covered by a
                                // spanning cell, so those are skipped.
                                if (childCell != null)
                                {
                                    if (childCell.Phrase != null)
                                    {
                                        Font newFont = this.GetFont();
                                        Font oldFont = childCell.Phrase.Font;
                                        newFont.SetStyle(oldFont.Style);
                                        newFont.Size = oldFont.Size;
                                        newFont.Color = oldFont.Color;
                                        if (oldFont.Color != null)
                                            newFont.SetColor(oldFont.Color.R, oldFont.Color.G, oldFont.Color.B);
                                        childCell.Phrase.Font = newFont;
                                    }

                                    // Cells built in composite mode keep their content in
                                    // CompositeElements rather than in Phrase, so both are
                                    // converted.
                                    foreach (IElement child in childCell.CompositeElements)
                                    {
                                        for (int i = 0; i < child.Chunks.Count; i++)
                                        {
                                            Font newFont = this.GetFont();
                                            Font oldFont = child.Chunks[i].Font;
                                            newFont.SetStyle(oldFont.Style);
                                            newFont.Size = oldFont.Size;
                                            newFont.Color = oldFont.Color;
                                            if (oldFont.Color != null)
                                                newFont.SetColor(oldFont.Color.R, oldFont.Color.G, oldFont.Color.B);
                                            child.Chunks[i].Font = newFont;
                                        }
                                        // A table nested in a header cell gets the same phrase and
                                        // composite-element treatment, one level deep.
                                        if (child is PdfPTable)
                                        {
                                            PdfPTable cTable = ((PdfPTable)child);
                                            foreach (PdfPRow aRow in cTable.Rows)
                                            {
                                                PdfPCell[] aCells = aRow.GetCells();
                                                foreach (PdfPCell aCell in aCells)
                                                {
                                                    if (aCell != null)
                                                    {
                                                        if (aCell.Phrase != null)
                                                        {
                                                            Font newFont = this.GetFont();
                                                            Font oldFont = aCell.Phrase.Font;
                                                            newFont.SetStyle(oldFont.Style);
                                                            newFont.Size = oldFont.Size;
                                                            newFont.Color = oldFont.Color;
                                                            if (oldFont.Color != null)
                                                                newFont.SetColor(oldFont.Color.R, oldFont.Color.G, oldFont.Color.B);
                                                            aCell.Phrase.Font = newFont;
                                                        }

                                                        foreach (IElement iChild in aCell.CompositeElements)
                                                        {
                                                            for (int i = 0; i < iChild.Chunks.Count; i++)
                                                            {
                                                                Font newFont = this.GetFont();
                                                                Font oldFont = iChild.Chunks[i].Font;
                                                                newFont.SetStyle(oldFont.Style);
                                                                newFont.Size = oldFont.Size;
                                                                newFont.Color = oldFont.Color;
                                                                if (oldFont.Color != null)
                                                                    newFont.SetColor(oldFont.Color.R, oldFont.Color.G, oldFont.Color.B);
                                                                iChild.Chunks[i].Font = newFont;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The element is added whether or not its fonts were swapped, so the header
                // renders even with DiacriticalMarks off.
                cellHead.AddElement(parsedListHeader[k]);
            }

            // The footer goes through the same parse and optional font swap as the header above,
            // and the result goes into the footer cell.
            TextReader tagReaderFooter = new StringReader(footer);
            List<IElement> parsedListFooter = HTMLWorker.ParseToList(tagReaderFooter, null);
            for (int k = 0; k < parsedListFooter.Count; k++)
            {
                // Same one-level-nested font replacement as for the header, applied to the
                // footer's elements, cells and nested table cells.
                if (DiacriticalMarks)
                {
                    for (int i = 0; i < parsedListFooter[k].Chunks.Count; i++)
                    {
                        Font newFont = this.GetFont();
                        Font oldFont = parsedListFooter[k].Chunks[i].Font;
                        newFont.SetStyle(oldFont.Style);
                        newFont.Size = oldFont.Size;
                        newFont.Color = oldFont.Color;
                        if (oldFont.Color != null)
                            newFont.SetColor(oldFont.Color.R, oldFont.Color.G, oldFont.Color.B);
                        parsedListFooter[k].Chunks[i].Font = newFont;
                    }

                    if (parsedListFooter[k] is PdfPTable)
                    {
                        PdfPTable bTable = ((PdfPTable)parsedListFooter[k]);
                        foreach (PdfPRow childRow in bTable.Rows)
                        {
                            PdfPCell[] cells = childRow.GetCells();
                            foreach (PdfPCell childCell in cells)
                            {
                                if (childCell != null)
                                {
                                    if (childCell.Phrase != null)
                                    {
                                        Font newFont = this.GetFont();
                                        Font oldFont = childCell.Phrase.Font;
                                        newFont.SetStyle(oldFont.Style);
                                        newFont.Size = oldFont.Size;
                                        newFont.Color = oldFont.Color;
                                        if (oldFont.Color != null)
                                            newFont.SetColor(oldFont.Color.R, oldFont.Color.G, oldFont.Color.B);
                                        childCell.Phrase.Font = newFont;
                                    }

                                    foreach (IElement child in childCell.CompositeElements)
                                    {
                                        for (int i = 0; i < child.Chunks.Count; i++)
                                        {
                                            Font newFont = this.GetFont();
                                            Font oldFont = child.Chunks[i].Font;
                                            newFont.SetStyle(oldFont.Style);
                                            newFont.Size = oldFont.Size;
                                            newFont.Color = oldFont.Color;
                                            if (oldFont.Color != null)
                                                newFont.SetColor(oldFont.Color.R, oldFont.Color.G, oldFont.Color.B);
                                            child.Chunks[i].Font = newFont;
                                        }
                                        if (child is PdfPTable)
                                        {
                                            PdfPTable cTable = ((PdfPTable)child);
                                            foreach (PdfPRow aRow in cTable.Rows)
                                            {
                                                PdfPCell[] aCells = aRow.GetCells();
                                                foreach (PdfPCell aCell in aCells)
                                                {
                                                    if (aCell != null)
                                                    {
                                                        if (aCell.Phrase != null)
                                                        {
                                                            Font newFont = this.GetFont();
                                                            Font oldFont = aCell.Phrase.Font;
                                                            newFont.SetStyle(oldFont.Style);
                                                            newFont.Size = oldFont.Size;
                                                            newFont.Color = oldFont.Color;
                                                            if (oldFont.Color != null)
                                                                newFont.SetColor(oldFont.Color.R, oldFont.Color.G, oldFont.Color.B);
                                                            aCell.Phrase.Font = newFont;
                                                        }

                                                        foreach (IElement iChild in aCell.CompositeElements)
                                                        {
                                                            for (int i = 0; i < iChild.Chunks.Count; i++)
                                                            {
                                                                Font newFont = this.GetFont();
                                                                Font oldFont = iChild.Chunks[i].Font;
                                                                newFont.SetStyle(oldFont.Style);
                                                                newFont.Size = oldFont.Size;
                                                                newFont.Color = oldFont.Color;
                                                                if (oldFont.Color != null)
                                                                    newFont.SetColor(oldFont.Color.R, oldFont.Color.G, oldFont.Color.B);
                                                                iChild.Chunks[i].Font = newFont;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Footer elements stack in parse order within the single footer cell.
                cellFoot.AddElement(parsedListFooter[k]);
            }

            //the page # template
            string text = string.Format(FooterPagingText, writer.PageNumber) + " ";

            // The text was formatted with the current page number and given a trailing space, so
            // page 3 gives "Page 3 of  ". The total is drawn just after it from the template.
            if (ShowPagingFooter)
            {
                //add the page number to the footer
                cb.BeginText();
                // Uses the Helvetica font from OnOpenDocument, the same one OnCloseDocument uses
                // for the total.
                cb.SetFontAndSize(bf, FooterPagingFontSize);
                // GetRight subtracts the offset from the page's right edge and GetBottom adds it
                // to the bottom edge. On a 595-point-wide page, an X of 100 and a Y of 20 start
                // the text at x 495, y 20.
                cb.SetTextMatrix(document.PageSize.GetRight(FooterPagingFloatX), document.PageSize.GetBottom(FooterPagingFloatY));
                cb.ShowText(text);
                cb.EndText();

                // Width of the formatted text in points at the paging size, used to place the
                // total directly after it.
                float len = bf.GetWidthPoint(text, FooterPagingFontSize);
                // The still-empty template is placed at text start plus text width. Every page
                // points to this one template, so writing the count at close updates all pages at
                // once.
                cb.AddTemplate(headerFooterPagingTemplate, document.PageSize.GetRight(FooterPagingFloatX) + len, document.PageSize.GetBottom(FooterPagingFloatY));
            }

            // Border 0 keeps the header and footer free of cell frame lines.
            cellHead.Border = 0;
            cellFoot.Border = 0;
            tabHead.AddCell(cellHead);
            tabFoot.AddCell(cellFoot);

            // WriteSelectedRows needs an absolute TotalWidth for a table that is not added through
            // the document flow. The header spans the full page width starting at HeaderFloatX.
            tabHead.TotalWidth = document.PageSize.Width;

            tabFoot.TotalWidth = document.PageSize.Width;
            // first param is start row. -1 indicates there is no end row and all the rows to be included to write
            // third and fourth param is x and y position to start writing
            tabHead.WriteSelectedRows(0, -1, HeaderFloatX, document.PageSize.GetTop(HeaderFloatY), writer.DirectContent);
            // The footer's top edge sits at the bottom margin line plus FooterFloatY, and its rows
            // extend downward from there. With a 36-point bottom margin and a Y of 0, the table
            // starts at y 36.
            tabFoot.WriteSelectedRows(0, -1, FooterFloatX, document.Bottom + FooterFloatY, writer.DirectContent);
        }

        /// <summary>
        /// Runs once when the document closes, after the last OnEndPage. It needs bf and the
        /// template from OnOpenDocument.
        /// </summary>
        public override void OnCloseDocument(PdfWriter writer, Document document)
        {
            base.OnCloseDocument(writer, document);
            headerFooterPagingTemplate.BeginText();
            headerFooterPagingTemplate.SetFontAndSize(bf, FooterPagingFontSize);
            // The template's own origin is used, so the number starts at the point where OnEndPage
            // placed the template on each page.
            headerFooterPagingTemplate.SetTextMatrix(0, 0);
            // At close the writer's page number is one past the last page, so subtracting 1 gives
            // the total. After 5 pages it reads 6 and "5" is written.
            headerFooterPagingTemplate.ShowText((writer.PageNumber - 1).ToString());
            headerFooterPagingTemplate.EndText();
        }
#endregion
    }
}
