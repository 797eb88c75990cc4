/*
 * Holds the values shown and posted by a configuration form for a PDF plugin, as a plain MVC view
 * model derived from BaseNopModel. It has no logic beyond a constructor that creates the language
 * list, so data enters only through property setters, such as MVC model binding. Each setting
 * except Language, AvailableLanguage and ActiveStoreScopeConfiguration is followed by a bool whose
 * name adds _OverrideForStore, so adding or renaming a setting means adding or renaming its
 * partner too.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc;

namespace Nop.Plugin.Misc.Pdf.Models
{
    public class ConfigurationModel : BaseNopModel
	{
		/// <summary>
		/// Creating the list here means a freshly built model has an empty AvailableLanguage rather
		/// than null, so code can add items without a null check; it stays non-null only until
		/// something assigns null to the property.
		/// </summary>
		public ConfigurationModel()
		{
			AvailableLanguage = new List<SelectListItem>();
		}
		/// <summary>
		/// A plain int with no attributes, so any integer binds; this model gives zero no special
		/// meaning.
		/// </summary>
		public int ActiveStoreScopeConfiguration { get; set; }

        /// <summary>
        /// SelectListItem values are strings, which lets a chosen item's Value bind directly to the
        /// Language string below.
        /// </summary>
        public IList<SelectListItem> AvailableLanguage { get; set; }
        /// <summary>
        /// Unlike the other settings, Language has no _OverrideForStore partner and no display-name
        /// attribute.
        /// </summary>
        public string Language { get; set; }

		/// <summary>
		/// AllowHtml turns off MVC request validation for this property only, so posted markup
		/// binds instead of being rejected. The same attribute sits on the other text blocks and
		/// the Shipment_ and Const text blocks, but not on CustomDateFormatString or the bar-code
		/// texts, which still reject markup.
		/// </summary>
		[AllowHtml]
		[NopResourceDisplayName("Plugins.Misc.Pdf.Header")]
        public string Header { get; set; }
		/// <summary>
		/// The attribute order above differs from HeaderExt's, but attribute order has no effect in
		/// C#.
		/// </summary>
		public bool Header_OverrideForStore { get; set; }
		
		[NopResourceDisplayName("Plugins.Misc.Pdf.HeaderExt")]
		[AllowHtml]
		public string HeaderExt { get; set; }
		public bool HeaderExt_OverrideForStore { get; set; }

		[AllowHtml]
		[NopResourceDisplayName("Plugins.Misc.Pdf.Description")]
        public string Description { get; set; }
		public bool Description_OverrideForStore { get; set; }
		
		[AllowHtml]
		[NopResourceDisplayName("Plugins.Misc.Pdf.Products")]
		public string Products { get; set; }
		public bool Products_OverrideForStore { get; set; }
		[AllowHtml]
		[NopResourceDisplayName("Plugins.Misc.Pdf.Footer")]
		public string Footer { get; set; }
		public bool Footer_OverrideForStore { get; set; }
		[AllowHtml]
		[NopResourceDisplayName("Plugins.Misc.Pdf.Notes")]
		public string Notes { get; set; }
		public bool Notes_OverrideForStore { get; set; }

		/// <summary>
		/// An int bound without range attributes, so negative or zero values are accepted by this
		/// model as posted.
		/// </summary>
		[NopResourceDisplayName("Plugins.Misc.Pdf.PictureSize")]
		public int PictureSize { get; set; }
		public bool PictureSize_OverrideForStore { get; set; }
        /// <summary>
        /// This bool and HorizontalOrientation below bind from checkboxes; an unchecked box posts
        /// false.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.Pdf.DiacriticalMarks")]
        public bool DiacriticalMarks { get; set; }
        public bool DiacriticalMarks_OverrideForStore { get; set; }
        [NopResourceDisplayName("Plugins.Misc.Pdf.HorizontalOrientation")]
        public bool HorizontalOrientation { get; set; }
        public bool HorizontalOrientation_OverrideForStore { get; set; }        

        #region shipment
        /// <summary>
        /// This group repeats the main text blocks under a Shipment_ prefix, each keeping its own
        /// override flag; Notes has no Shipment_ counterpart.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.Pdf.ShipmentHeader")]
        [AllowHtml]
        public string Shipment_Header { get; set; }
        public bool Shipment_Header_OverrideForStore { get; set; }

        [AllowHtml]
        [NopResourceDisplayName("Plugins.Misc.Pdf.ShipmentHeaderExt")]
        public string Shipment_HeaderExt { get; set; }
        public bool Shipment_HeaderExt_OverrideForStore { get; set; }
        
        [NopResourceDisplayName("Plugins.Misc.Pdf.ShipmentDescription")]
        [AllowHtml]
        public string Shipment_Description { get; set; }
        public bool Shipment_Description_OverrideForStore { get; set; }
        
        [AllowHtml]
        [NopResourceDisplayName("Plugins.Misc.Pdf.ShipmentProducts")]
        public string Shipment_Products { get; set; }
        public bool Shipment_Products_OverrideForStore { get; set; }
        
        [AllowHtml]
        [NopResourceDisplayName("Plugins.Misc.Pdf.ShipmentFooter")]
        public string Shipment_Footer { get; set; }
        public bool Shipment_Footer_OverrideForStore { get; set; }
        #endregion shipment

        /// <summary>
        /// A free-form string with no AllowHtml, so markup in it fails request validation.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.Pdf.CustomDateFormatString")]
        public string CustomDateFormatString { get; set; }
        public bool CustomDateFormatString_OverrideForStore { get; set; }

        #region invoice
		/// <summary>
		/// The four invoice margins and the four slip margins below are separate ints, so changing
		/// one group never affects the other.
		/// </summary>
		[NopResourceDisplayName("Plugins.Misc.Pdf.InvoiceMarginTop")]
		public int InvoiceMarginTop { get; set; }
		public bool InvoiceMarginTop_OverrideForStore { get; set; }

		[NopResourceDisplayName("Plugins.Misc.Pdf.InvoiceMarginRight")]
		public int InvoiceMarginRight { get; set; }
		public bool InvoiceMarginRight_OverrideForStore { get; set; }

		[NopResourceDisplayName("Plugins.Misc.Pdf.InvoiceMarginBottom")]
		public int InvoiceMarginBottom { get; set; }
		public bool InvoiceMarginBottom_OverrideForStore { get; set; }

		[NopResourceDisplayName("Plugins.Misc.Pdf.InvoiceMarginLeft")]
		public int InvoiceMarginLeft { get; set; }
		public bool InvoiceMarginLeft_OverrideForStore { get; set; }

		/// <summary>
		/// An int with no bounds set here; zero or negative values pass binding unchanged.
		/// </summary>
		[NopResourceDisplayName("Plugins.Misc.Pdf.InvoicePrintCopy")]
		public int InvoicePrintCopy { get; set; }
		public bool InvoicePrintCopy_OverrideForStore { get; set; }
        #endregion invoice


        #region slip

        [NopResourceDisplayName("Plugins.Misc.Pdf.SlipMarginTop")]
        public int SlipMarginTop { get; set; }
        public bool SlipMarginTop_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.Pdf.SlipMarginRight")]
        public int SlipMarginRight { get; set; }
        public bool SlipMarginRight_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.Pdf.SlipMarginBottom")]
        public int SlipMarginBottom { get; set; }
        public bool SlipMarginBottom_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.Pdf.SlipMarginLeft")]
        public int SlipMarginLeft { get; set; }
        public bool SlipMarginLeft_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.Pdf.SlipPrintCopy")]
        public int SlipPrintCopy { get; set; }
        public bool SlipPrintCopy_OverrideForStore { get; set; }

        /// <summary>
        /// Placed in the slip region but named without a slip prefix; it keeps its own override
        /// flag like the other settings.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.Pdf.UseDirectionRtl")]
        public bool UseDirectionRtl { get; set; }
        public bool UseDirectionRtl_OverrideForStore { get; set; }
        #endregion slip

        /// <summary>
        /// ConstHeader and ConstFooter pair with the int X and Y coordinates that follow, which are
        /// whole numbers only, so fractional positions cannot be posted.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.Pdf.ConstHeader")]
        [AllowHtml]
        public string ConstHeader { get; set; }
        public bool ConstHeader_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.Pdf.ConstFooter")]
        [AllowHtml]
        public string ConstFooter { get; set; }
        public bool ConstFooter_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.Pdf.ConstFooterFloatX")]
        public int ConstFooterFloatX { get; set; }
        public bool ConstFooterFloatX_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.Pdf.ConstFooterFloatY")]
        public int ConstFooterFloatY { get; set; }
        public bool ConstFooterFloatY_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.Pdf.ConstHeaderFloatX")]
        public int ConstHeaderFloatX { get; set; }
        public bool ConstHeaderFloatX_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.Pdf.ConstHeaderFloatY")]
        public int ConstHeaderFloatY { get; set; }
        public bool ConstHeaderFloatY_OverrideForStore { get; set; }

        #region paging
        /// <summary>
        /// The paging bool and its font size and X and Y coordinates are independent properties, so
        /// the model keeps the numbers even when the bool is false.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.Pdf.ShowPagingFooter")]
        public bool ShowPagingFooter { get; set; }
        public bool ShowPagingFooter_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.Pdf.FooterPagingFontSize")]
        public int FooterPagingFontSize { get; set; }
        public bool FooterPagingFontSize_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.Pdf.FooterPagingFloatX")]
        public int FooterPagingFloatX { get; set; }
        public bool FooterPagingFloatX_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.Pdf.FooterPagingFloatY")]
        public int FooterPagingFloatY { get; set; }
        public bool FooterPagingFloatY_OverrideForStore { get; set; }
        #endregion paging

        #region barCode
        /// <summary>
        /// Plain strings without AllowHtml; empty or null values pass binding unchanged.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.Pdf.BarCodeTextOrder")]
        public string BarCodeTextOrder { get; set; }
        public bool BarCodeTextOrder_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Misc.Pdf.BarCodeTextShipment")]
        public string BarCodeTextShipment { get; set; }
        public bool BarCodeTextShipment_OverrideForStore { get; set; }
        #endregion BarCode

        /// <summary>
        /// The last setting, with its override flag, closes the model; a new setting needs both a
        /// value property and a matching _OverrideForStore bool.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.Pdf.UseInShipment")]
        public bool UseInShipment { get; set; }
        public bool UseInShipment_OverrideForStore { get; set; }
    }
}
