/*
 * Holds the PDF plugin's configuration as plain properties with no logic of their own. Groups
 * cover invoice template parts, matching shipment template parts, font, picture and orientation
 * options, margins and copy counts, language and direction flags, fixed header and footer
 * placement, a paging footer and barcode options.
 */
using Nop.Core.Configuration;

namespace Nop.Plugin.Misc.Pdf
{
    public class HtmlPdfSettings : ISettings
    {
        public string Header { get; set; }
        public string HeaderExt { get; set; }
        public bool Ext { get; set; }
        public string Description { get; set; }
        public string Products { get; set; }
        public string Footer { get; set; }

        public string Notes { get; set; }
        public float fontSize { get; set; }
        public int PictureSize { get; set; }
        public bool fontBold { get; set; }
        public bool fontItalic { get; set; }
        public bool diacriticalMarks { get; set; }
        public bool HorizontalOrientation { get; set; }

        /// <summary>
        /// Mirrors the invoice template parts Header, HeaderExt, Description, Products and Footer
        /// for shipments, with no counterpart to Ext or Notes.
        /// </summary>
        public string Shipment_Header { get; set; }
        public string Shipment_HeaderExt { get; set; }
        public string Shipment_Description { get; set; }
        public string Shipment_Products { get; set; }
        public string Shipment_Footer { get; set; }

        public string CustomDateFormatString { get; set; }

        /// <summary>
        /// Invoices and slips each keep their own four integer margins and print copy count, so
        /// changing one document's layout leaves the other unchanged.
        /// </summary>
        public int InvoiceMarginTop { get; set; }
        public int InvoiceMarginRight { get; set; }
        public int InvoiceMarginBottom { get; set; }
        public int InvoiceMarginLeft { get; set; }
        public int InvoicePrintCopy { get; set; }


        public int SlipMarginTop { get; set; }
        public int SlipMarginRight { get; set; }
        public int SlipMarginBottom { get; set; }
        public int SlipMarginLeft { get; set; }
        public int SlipPrintCopy { get; set; }

        public bool UseLanguage { get; set; }
        public bool UseDirectionRtl { get; set; }
        public bool UseLanguageWorkContext { get; set; }
        public bool ShowCurrency { get; set; }

        public bool UseInShipment { get; set; }

        public string ConstHeader { get; set; }

        public string ConstFooter { get; set; }

        /// <summary>
        /// Header, footer and paging footer each have an X and Y pair stored as integers.
        /// </summary>
        public int ConstFooterFloatX { get; set; }
        public int ConstFooterFloatY { get; set; }

        public int ConstHeaderFloatX { get; set; }
        public int ConstHeaderFloatY { get; set; }

        public bool ShowPagingFooter { get; set; }
        public int FooterPagingFontSize { get; set; }
        public int FooterPagingFloatX { get; set; }
        public int FooterPagingFloatY { get; set; }

        public bool UseScript { get; set; }

        public bool CreateTemporaryPackingSlip { get; set; }
        /// <summary>
        /// The barcode format is kept as an integer, and orders and shipments each have their own
        /// barcode text.
        /// </summary>
        public int BarCodeFormat { get; set; }
        public string BarCodeTextOrder { get; set; }
        public string BarCodeTextShipment { get; set; }
    }
}
