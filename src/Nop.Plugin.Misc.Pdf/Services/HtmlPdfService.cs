/*
 * Renders invoices and packing slips to PDF by filling HTML templates stored in the store settings
 * with order data, then turning that HTML into iTextSharp elements through HTMLWorker. Both print
 * methods handle one order or shipment at a time and follow the same steps. They load that store's
 * HtmlPdfSettings, optionally swap in per-language template text, and replace {Placeholder} tokens
 * and @T(resource) markers. They then parse the result and add the elements to one shared
 * Document, one page group per printed copy. A single PdfFooter page-event object is reused for
 * the whole call, and its header, footer and paging properties are reset before each order's
 * pages. Helper methods supply the embedded font used to re-font parsed text, right-to-left
 * marking for nested tables, currency text for the ...WithoutSuffix placeholders, and the barcode
 * image files that {BarCode} points to.
 */
using System;
using System.IO;
using System.Linq;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using ZXing;
using Nop.Core.Domain.Common;
using Nop.Core.Infrastructure;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Services.Localization;
using Nop.Core.Domain.Tax;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Core.Domain.Payments;
using Nop.Services.Helpers;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using Nop.Services.Media;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Nop.Services.Security;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Vendors;
using Nop.Services.Vendors;
using Nop.Core;
using Nop.Services.Seo;
using Nop.Services.Logging;
using Nop.Core.Domain.Discounts;
using Nop.Services.Customers;
using Nop.Core.Domain.Media;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.html.simpleparser;
using System.Globalization;
using CSScriptLibrary;

namespace Nop.Plugin.Misc.Pdf.Services
{
	/// <summary>
	/// Provides an HTML based PDF solution.
	/// </summary>
	public class HtmlPdfService : PdfService
	{
		/// <summary>
		/// Dependencies captured at construction. The settings objects here are the injected
		/// instances. The print methods reload HtmlPdfSettings for each order's store, while
		/// GetFont, BarCodeOrderShipment and every ...WithoutSuffix price placeholder read
		/// _htmlpdfSettings from this field instead.
		/// </summary>
		private readonly ILocalizationService _localizationService;
		private readonly ILanguageService _languageService;
		private readonly IWorkContext _workContext;
		private readonly IOrderService _orderService;
		private readonly IPaymentService _paymentService;
		private readonly IDateTimeHelper _dateTimeHelper;
		private readonly IPriceFormatter _priceFormatter;
		private readonly ICurrencyService _currencyService;
		private readonly IMeasureService _measureService;
		private readonly IPictureService _pictureService;
		private readonly IProductService _productService;
		private readonly IProductAttributeParser _productAttributeParser;
		private readonly IStoreService _storeService;
		private readonly IStoreContext _storeContext;
		private readonly ISettingService _settingContext;
		private readonly IWebHelper _webHelper;
		private readonly ILogger _logger;
		private readonly IVendorService _vendorService;
		private readonly IGenericAttributeService _genericAttributeService;
		private readonly ICustomerAttributeParser _customerAttributeParser;
		private readonly ICustomerAttributeService _customerAttributeService;
		private readonly IAddressAttributeFormatter _addressAttributeFormatter;
		private readonly CatalogSettings _catalogSettings;
		private readonly CurrencySettings _currencySettings;
		private readonly MeasureSettings _measureSettings;
		private readonly PdfSettings _pdfSettings;
		private readonly HtmlPdfSettings _htmlpdfSettings;
		private readonly TaxSettings _taxSettings;
		private readonly AddressSettings _addressSettings;
		private readonly IEncryptionService _encryptionService;

		/// <summary>
		/// Constructor.
		/// </summary>
		public HtmlPdfService(ILocalizationService localizationService,
			ILanguageService languageService,
			IWorkContext workContext,
			IOrderService orderService,
			IPaymentService paymentService,
			IDateTimeHelper dateTimeHelper,
			IPriceFormatter priceFormatter,
			ICurrencyService currencyService,
			IMeasureService measureService,
			IPictureService pictureService,
			IProductService productService,
			IProductAttributeParser productAttributeParser,
			IStoreService storeService,
			IStoreContext storeContext,
			ISettingService settingContext,
			IWebHelper webHelper,
			IVendorService vendorService,
			CatalogSettings catalogSettings,
			CurrencySettings currencySettings,
			MeasureSettings measureSettings,
			PdfSettings pdfSettings,
			TaxSettings taxSettings,
			AddressSettings addressSettings,
			HtmlPdfSettings htmlpdfSettings,
			ILogger logger,
			IGenericAttributeService genericAttributeService,
			ICustomerAttributeParser customerAttributeParser,
			ICustomerAttributeService customerAttributeService,
			IEncryptionService encryptionService,
			IAddressAttributeFormatter addressAttributeFormatter)
			: base(localizationService, languageService, workContext, orderService, paymentService,
			dateTimeHelper, priceFormatter, currencyService, measureService, pictureService, productService,
			productAttributeParser, storeService, storeContext, settingContext, addressAttributeFormatter, catalogSettings, currencySettings, measureSettings, pdfSettings, taxSettings, addressSettings)
		{
			// The base class receives most of the same services, but this class keeps its own
			// private copies so its overrides can use them. It also keeps dependencies that the
			// base constructor call does not take: HtmlPdfSettings, the logger, web helper,
			// vendor, generic attribute, customer attribute and encryption services.
			this._localizationService = localizationService;
			this._languageService = languageService;
			this._orderService = orderService;
			this._paymentService = paymentService;
			this._dateTimeHelper = dateTimeHelper;
			this._priceFormatter = priceFormatter;
			this._currencyService = currencyService;
			this._measureService = measureService;
			this._pictureService = pictureService;
			this._productService = productService;
			this._productAttributeParser = productAttributeParser;
			this._storeService = storeService;
			this._storeContext = storeContext;
			this._settingContext = settingContext;
			this._webHelper = webHelper;
			this._currencySettings = currencySettings;
			this._catalogSettings = catalogSettings;
			this._measureSettings = measureSettings;
			this._pdfSettings = pdfSettings;
			this._htmlpdfSettings = htmlpdfSettings;
			this._taxSettings = taxSettings;
			this._addressSettings = addressSettings;
			this._logger = logger;
			this._vendorService = vendorService;
			this._genericAttributeService = genericAttributeService;
			this._customerAttributeParser = customerAttributeParser;
			this._customerAttributeService = customerAttributeService;
			this._workContext = workContext;
			this._encryptionService = encryptionService;
			this._addressAttributeFormatter = addressAttributeFormatter;
		}
		/// <summary>
		/// Builds a new Font on every call from the font file named in PdfSettings under
		/// App_Data/Pdf, embedded with Identity-H encoding so glyphs are taken by Unicode code
		/// point from that file. Size starts at 10 and is replaced by fontSize when that setting is
		/// nonzero. Bold and italic flags map to BOLD, ITALIC or BOLDITALIC; with both off the
		/// style stays NORMAL. Callers overwrite style, size and colour on the result, so handing
		/// out a fresh instance keeps those changes from leaking between chunks.
		/// </summary>
		protected override Font GetFont()
		{
			string fontPath = Path.Combine(CommonHelper.MapPath("~/App_Data/Pdf/"), _pdfSettings.FontFileName);
			var baseFont = BaseFont.CreateFont(fontPath, BaseFont.IDENTITY_H, BaseFont.EMBEDDED);
			Font font = new Font(baseFont, 10, Font.NORMAL);
			if (_htmlpdfSettings.fontSize != 0)
				font.Size = _htmlpdfSettings.fontSize;
			// The three flag tests are mutually exclusive, so at most one SetStyle call runs. For
			// example, bold on and italic off gives BOLD, and both on gives BOLDITALIC.
			if (_htmlpdfSettings.fontBold == true && _htmlpdfSettings.fontItalic == false)
				font.SetStyle(Font.BOLD);
			if (_htmlpdfSettings.fontBold && _htmlpdfSettings.fontItalic)
				font.SetStyle(Font.BOLDITALIC);
			if (_htmlpdfSettings.fontBold == false && _htmlpdfSettings.fontItalic)
				font.SetStyle(Font.ITALIC);
			return font;
		}
		
		/// <summary>
		/// Writes one PDF holding every order in the list, each rendered InvoicePrintCopy times,
		/// and closes the document after the last order. A null stream or null list throws
		/// ArgumentNullException. A languageId of 0 means each order uses its customer's language.
		/// A vendorId above 0 keeps only that vendor's products in the {Products} rows, while the
		/// order-level totals still describe the whole order.
		/// </summary>
		public override void PrintOrdersToPdf(Stream stream, IList<Order> orders, int languageId = 0, int vendorId = 0)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			if (orders == null)
				throw new ArgumentNullException("orders");
			// Base page size is A4, or Letter when PdfSettings enables it. Each order may later
			// rotate this base size to landscape through HorizontalOrientation, without changing
			// the stored value.
			Rectangle orientation = PageSize.A4;
			if (_pdfSettings.LetterPageSizeEnabled)
			{
				orientation = PageSize.LETTER;
			}
			// One Document, writer and page-event object serve every order. The PdfFooter
			// properties are overwritten before each order's pages, so header and footer text
			// follow the order currently being written.
			var doc = new Document(orientation);
			var pdfWriter = PdfWriter.GetInstance(doc, stream);
			var pdfFooter = new PdfFooter();
			pdfWriter.PageEvent = pdfFooter;

			// Script file location under the application's base directory. The file is only read
			// when some order's store has UseScript turned on.
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", "Misc.PDF", "ScriptPDFPlugin.txt");
            

            // Compiled script object, created on the first order whose store enables UseScript and
            // then reused for later orders in this call. It is dynamic, so the hook methods
            // InvoiceHeaderBefore, InvoiceFooterBefore, InvoiceDescriptionBefore and
            // InvoiceProductAfter are bound at run time, and a missing hook throws when it is
            // called.
            dynamic scriptClass = null;



			// ordCount counts rendered copies across the whole call; its only use is to open the
			// document before the first copy. numberOfPagesPerOrder keeps its previous value when
			// an order's InvoicePrintCopy is 0 or less. For example, copy counts 2 and then 0
			// print the second order twice as well.
			var ordCount = 0;
			var numberOfPagesPerOrder = 1;

			foreach (var order in orders)
			{
				// Language choice: an explicit languageId wins; with 0 the order's
				// CustomerLanguageId is used. A language that is missing or unpublished falls back
				// to the current working language.
				var lang = _languageService.GetLanguageById(languageId == 0 ? order.CustomerLanguageId : languageId);
				if (lang == null || !lang.Published)
					lang = _workContext.WorkingLanguage;

				// Settings are resolved from the engine for each order. The local variable shadows
				// the injected field of the same name, and LoadSetting is keyed by the order's
				// store, so orders from different stores can use different templates. This method
				// only edits the loaded object in memory.
				ISettingService _settingContext = EngineContext.Current.Resolve<ISettingService>();

				HtmlPdfSettings myHtmlpdfSettings = _settingContext.LoadSetting<HtmlPdfSettings>(order.StoreId);
				// Each script hook receives the stored template part and the order, and returns
				// the text to use. The hooks run before the per-language block below, so when
				// UseLanguage is on, that block replaces the Header, Footer and Description the
				// hooks returned.
				if (myHtmlpdfSettings.UseScript == true)
				{
					if (scriptClass == null)
						scriptClass = CSScript.Evaluator.LoadCode(File.ReadAllText(path));
					myHtmlpdfSettings.Header = scriptClass.InvoiceHeaderBefore(myHtmlpdfSettings.Header, order);
					myHtmlpdfSettings.Footer = scriptClass.InvoiceFooterBefore(myHtmlpdfSettings.Footer, order);
					myHtmlpdfSettings.Description = scriptClass.InvoiceDescriptionBefore(myHtmlpdfSettings.Description, order);
				}
				// Currency object for the ...WithoutSuffix texts. When the code is not known to
				// the currency service, a bare Currency carrying only the code is used, so
				// formatPriceString never gets null and falls back to its "number (code)" form.
				var currency = _currencyService.GetCurrencyByCode(order.CustomerCurrencyCode) ?? new Currency { CurrencyCode = order.CustomerCurrencyCode };


				// @T(key) markers in the running header and footer are replaced with localized
				// resources. The lazy group stops at the first ')', so "@T(Invoice.Title)" looks
				// up the key Invoice.Title, and a key containing ')' cannot be written. Null
				// header or footer settings become empty text so that Regex.Matches always
				// receives a string.
				string pattern = @"@T\((.*?)\)";
				string myConstHeader = myHtmlpdfSettings.ConstHeader;
				if(string.IsNullOrEmpty(myConstHeader)) myConstHeader = "";
				
				string myConstFooter = myHtmlpdfSettings.ConstFooter;
				if (string.IsNullOrEmpty(myConstFooter)) myConstFooter = "";
				
				// Matches are taken from the text as it was before any replacement, so a resource
				// value that itself contains @T(...) is not expanded again.
				MatchCollection matchesH = Regex.Matches(myConstHeader, pattern);
				foreach (Match match in matchesH)
				{
					myConstHeader = myConstHeader.Replace("@T(" + match.Groups[1].ToString() + ")", _localizationService.GetResource(match.Groups[1].ToString(), lang.Id, true, "", false));

				}
				// The footer gets the same resource pass as the header, using the same language.
				matchesH = Regex.Matches(myConstFooter, pattern);
				foreach (Match match in matchesH)
				{
					myConstFooter = myConstFooter.Replace("@T(" + match.Groups[1].ToString() + ")", _localizationService.GetResource(match.Groups[1].ToString(), lang.Id, true, "", false));

				}
				// The running header and footer, their positions and the paging label go into the
				// shared page event for this order's pages. The header text was localized with the
				// language chosen above, before UseLanguageWorkContext can change it.
				pdfFooter.Header = myConstHeader;
				pdfFooter.Footer = myConstFooter;
				pdfFooter.ShowPagingFooter = myHtmlpdfSettings.ShowPagingFooter;
				pdfFooter.DiacriticalMarks = myHtmlpdfSettings.diacriticalMarks;
				pdfFooter.FooterFloatX = myHtmlpdfSettings.ConstFooterFloatX;
				pdfFooter.FooterFloatY = myHtmlpdfSettings.ConstFooterFloatY;
				pdfFooter.HeaderFloatY = myHtmlpdfSettings.ConstHeaderFloatY;
				pdfFooter.HeaderFloatX = myHtmlpdfSettings.ConstHeaderFloatX;
				pdfFooter.FooterPagingFontSize = myHtmlpdfSettings.FooterPagingFontSize;
				pdfFooter.FooterPagingFloatX = myHtmlpdfSettings.FooterPagingFloatX;
				pdfFooter.FooterPagingFloatY = myHtmlpdfSettings.FooterPagingFloatY;
				pdfFooter.FooterPagingText = _localizationService.GetResource("Plugins.Misc.Pdf.PagingText", lang.Id, true, "", false);
				// The page event also holds the current order, so anything it prints per page can
				// refer to this order.
				pdfFooter.PdfOrder = order;
				// Per-language overrides: every template part, flag, date format, margin and copy
				// count is read from a key named "htmlpdfsettings.<Name>.<languageId>" for this
				// store; language 2's header key, for example, is "htmlpdfsettings.Header.2".
				// Missing keys give the defaults written here: empty text, false, margin 10 and
				// one copy. So turning UseLanguage on without saved per-language values blanks the
				// templates.
				if (myHtmlpdfSettings.UseLanguage)
				{
					// UseLanguageWorkContext makes both the key lookup and every later
					// localization of this order use the admin's working language instead of the
					// order's language.
					if (myHtmlpdfSettings.UseLanguageWorkContext)
						lang = _workContext.WorkingLanguage;

					string settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Header." + lang.Id.ToString(), "", order.StoreId, false);

					myHtmlpdfSettings.Header = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.HeaderExt." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.HeaderExt = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Description." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Description = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Products." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Products = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Footer." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Footer = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Notes." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Notes = settingKeyEx.ToString();

					// Flags and the date format are overridden too, so diacritic handling,
					// landscape pages and every date placeholder can differ by language.
					bool settingKey = _settingContext.GetSettingByKey<bool>("htmlpdfsettings.DiacriticalMarks." + lang.Id.ToString(), false, order.StoreId, false);
					myHtmlpdfSettings.diacriticalMarks = settingKey;
					settingKey = _settingContext.GetSettingByKey<bool>("htmlpdfsettings.HorizontalOrientation." + lang.Id.ToString(), false, order.StoreId, false);
					myHtmlpdfSettings.HorizontalOrientation = settingKey;
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.CustomDateFormatString." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.CustomDateFormatString = settingKeyEx.ToString();

					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Shipment_Description." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Shipment_Description = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Shipment_Footer." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Shipment_Footer = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Shipment_Header." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Shipment_Header = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Shipment_HeaderExt." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Shipment_HeaderExt = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Shipment_Products." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Shipment_Products = settingKeyEx.ToString();

					// Invoice and slip margins and copy counts are all loaded here. Only the
					// Invoice values are read by this method; the Slip values matter in the
					// packing-slip method.
					int settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.InvoiceMarginTop." + lang.Id.ToString(), 10, order.StoreId, false);
					myHtmlpdfSettings.InvoiceMarginTop = settingKeyI;
					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.InvoiceMarginRight." + lang.Id.ToString(), 10, order.StoreId, false);
					myHtmlpdfSettings.InvoiceMarginRight = settingKeyI;
					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.InvoiceMarginBottom." + lang.Id.ToString(), 10, order.StoreId, false);
					myHtmlpdfSettings.InvoiceMarginBottom = settingKeyI;
					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.InvoiceMarginLeft." + lang.Id.ToString(), 10, order.StoreId, false);
					myHtmlpdfSettings.InvoiceMarginLeft = settingKeyI;
					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.InvoicePrintCopy." + lang.Id.ToString(), 1, order.StoreId, false);
					myHtmlpdfSettings.InvoicePrintCopy = settingKeyI;

					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.SlipMarginTop." + lang.Id.ToString(), 10, order.StoreId, false);
					myHtmlpdfSettings.SlipMarginTop = settingKeyI;
					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.SlipMarginRight." + lang.Id.ToString(), 10, order.StoreId, false);
					myHtmlpdfSettings.SlipMarginRight = settingKeyI;
					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.SlipMarginBottom." + lang.Id.ToString(), 10, order.StoreId, false);
					myHtmlpdfSettings.SlipMarginBottom = settingKeyI;
					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.SlipMarginLeft." + lang.Id.ToString(), 10, order.StoreId, false);
					myHtmlpdfSettings.SlipMarginLeft = settingKeyI;
					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.SlipPrintCopy." + lang.Id.ToString(), 1, order.StoreId, false);
					myHtmlpdfSettings.SlipPrintCopy = settingKeyI;
				}
				
				// Invoice copies come from InvoicePrintCopy, following the carry-over rule
				// described with numberOfPagesPerOrder.
				numberOfPagesPerOrder = myHtmlpdfSettings.InvoicePrintCopy > 0 ? myHtmlpdfSettings.InvoicePrintCopy : numberOfPagesPerOrder;

				// Page size and margins are set before this order's copies. For the first order
				// this comes before doc.Open. For later orders iTextSharp applies them from the
				// next page it starts, which the NewPage at the end of the previous copy provides.
				// SetMargins takes left, right, top, bottom.
				doc.SetPageSize(myHtmlpdfSettings.HorizontalOrientation ? orientation.Rotate() : orientation);
				doc.SetMargins(myHtmlpdfSettings.InvoiceMarginLeft, myHtmlpdfSettings.InvoiceMarginRight, myHtmlpdfSettings.InvoiceMarginTop, myHtmlpdfSettings.InvoiceMarginBottom);

			    // Each copy rebuilds the HTML from the templates. {Today}, the barcode file and
			    // all lookups are therefore recomputed per copy, and every copy ends with its own
			    // page break.
			    for (int i = 0; i < numberOfPagesPerOrder; i++)
			    {	
					// The document is opened once, on the first copy of the first order. An empty
					// order list never reaches this point, so the document is never opened before
					// Close.
					if (ordCount == 0)
					{
						doc.Open();
					}
					ordCount++;
				

					// The invoice body is Header + HeaderExt + Description + Footer, and
					// placeholders may appear in any part. Product and note rows are built
					// separately and inserted later through {Products} and {Notes}.
					var strHeader = myHtmlpdfSettings.Header + myHtmlpdfSettings.HeaderExt + myHtmlpdfSettings.Description + myHtmlpdfSettings.Footer;

					var settingPdf = this._settingContext.LoadSetting<PdfSettings>(order.StoreId);

					// Image sources that start with /Content are rewritten into absolute URLs
					// under the store location, so that HTMLWorker can load them while parsing.
					string nopUrl = "src=\"" + _webHelper.GetStoreLocation();
					nopUrl = nopUrl.Replace("https", "http");
					strHeader = strHeader.Replace("src=\"/Content", nopUrl + "Content/");

					// Placeholders are plain string replacements applied one after another. A
					// value inserted early that happens to contain a later placeholder's name is
					// replaced again by that later step.
					strHeader = strHeader.Replace("{OrderId}", order.Id.ToString());
					strHeader = strHeader.Replace("{CustomOrderNumber}", order.CustomOrderNumber);
					strHeader = strHeader.Replace("{VatNumber}", order.VatNumber);

					// Customer profile values come from generic attributes. A missing attribute
					// yields null, and string.Replace with a null value simply removes the
					// placeholder.
					var customerVatNumber = order.Customer.GetAttribute<string>("VatNumber");
					strHeader = strHeader.Replace("{CustomerVatNumber}", customerVatNumber);
					strHeader = strHeader.Replace("{CustomerEmail}", order.Customer.Email);
					var customerFirstName = order.Customer.GetAttribute<string>("FirstName");
					strHeader = strHeader.Replace("{CustomerFirstName}", customerFirstName);
					var customerLastName = order.Customer.GetAttribute<string>("LastName");
					strHeader = strHeader.Replace("{CustomerLastName}", customerLastName);
					var customerGender = order.Customer.GetAttribute<string>("Gender");
					strHeader = strHeader.Replace("{CustomerGender}", customerGender);
					var customerCompanyName = order.Customer.GetAttribute<string>("CompanyName");
					strHeader = strHeader.Replace("{CustomerCompanyName}", customerCompanyName);
					var customerDoB = order.Customer.GetAttribute<string>("DateOfBirth");
					strHeader = strHeader.Replace("{CustomerDateOfBirth}", customerDoB);
					// {Today} is the server's local current time formatted with
					// CustomDateFormatString. An empty format falls back to DateTime's general
					// format.
					strHeader = strHeader.Replace("{Today}", DateTime.Now.ToString(myHtmlpdfSettings.CustomDateFormatString));
					strHeader = strHeader.Replace("{CustomerId}", order.CustomerId.ToString());
					// The customer status is a fixed English word chosen by guest role, not a
					// localized resource.
					string customerStatus = order.Customer.IsGuest() ? "Guest" : "Registered";
					strHeader = strHeader.Replace("{CustomerStatus}", customerStatus);
					// Status placeholders show localized enum names in the chosen language; the
					// ...Id placeholders below give the raw numbers.
					strHeader = strHeader.Replace("{OrderStatus}", order.OrderStatus.GetLocalizedEnum(_localizationService, lang.Id));
					strHeader = strHeader.Replace("{PaymentStatus}", order.PaymentStatus.GetLocalizedEnum(_localizationService, lang.Id));
					strHeader = strHeader.Replace("{ShippingStatus}", order.ShippingStatus.GetLocalizedEnum(_localizationService, lang.Id));
					strHeader = strHeader.Replace("{OrderStatusId}", order.OrderStatusId.ToString());
					strHeader = strHeader.Replace("{PaymentStatusId}", order.PaymentStatusId.ToString());
					strHeader = strHeader.Replace("{ShippingStatusId}", order.ShippingStatusId.ToString());
					strHeader = strHeader.Replace("{StoreId}", order.StoreId.ToString());
					// {LanguageId} is the order's stored customer language, not the language used
					// to render this page.
					strHeader = strHeader.Replace("{LanguageId}", order.CustomerLanguageId.ToString());
					strHeader = strHeader.Replace("{LanguageId}", order.CustomerLanguageId.ToString());
					strHeader = strHeader.Replace("{CustomerTaxDisplayTypeId}", order.CustomerTaxDisplayTypeId.ToString());
					string maskedCreditCardNumber = _encryptionService.DecryptText(order.MaskedCreditCardNumber, "");
					strHeader = strHeader.Replace("{MaskedCreditCardNumber}", string.IsNullOrEmpty(order.MaskedCreditCardNumber) ? "" : maskedCreditCardNumber);
					// The order date is converted from UTC to the user's time zone before
					// formatting. The Year, Month and Day placeholders use the fixed patterns
					// yyyy, MM and dd on the same converted value.
					strHeader = strHeader.Replace("{OrderDate}", _dateTimeHelper.ConvertToUserTime(order.CreatedOnUtc, DateTimeKind.Utc).ToString(myHtmlpdfSettings.CustomDateFormatString));
					strHeader = strHeader.Replace("{OrderDate_Year}", _dateTimeHelper.ConvertToUserTime(order.CreatedOnUtc, DateTimeKind.Utc).ToString("yyyy"));
					strHeader = strHeader.Replace("{OrderDate_Month}", _dateTimeHelper.ConvertToUserTime(order.CreatedOnUtc, DateTimeKind.Utc).ToString("MM"));
					strHeader = strHeader.Replace("{OrderDate_Day}", _dateTimeHelper.ConvertToUserTime(order.CreatedOnUtc, DateTimeKind.Utc).ToString("dd"));
					// BillingAddress is read without a null check, so each order printed here
					// needs a billing address. State and country names are localized, and are
					// empty when absent.
					strHeader = strHeader.Replace("{BillingAddress.Email}", order.BillingAddress.Email);
					strHeader = strHeader.Replace("{BillingAddress.Company}", order.BillingAddress.Company);
					strHeader = strHeader.Replace("{BillingAddress.FirstName}", order.BillingAddress.FirstName);
					strHeader = strHeader.Replace("{BillingAddress.LastName}", order.BillingAddress.LastName);
					strHeader = strHeader.Replace("{BillingAddress.PhoneNumber}", order.BillingAddress.PhoneNumber);
					strHeader = strHeader.Replace("{BillingAddress.FaxNumber}", order.BillingAddress.FaxNumber);
					strHeader = strHeader.Replace("{BillingAddress.Address1}", order.BillingAddress.Address1);
					strHeader = strHeader.Replace("{BillingAddress.Address2}", order.BillingAddress.Address2);
					strHeader = strHeader.Replace("{BillingAddress.City}", order.BillingAddress.City);
					strHeader = strHeader.Replace("{BillingAddress.StateProvince}", order.BillingAddress.StateProvince != null ? order.BillingAddress.StateProvince.GetLocalized(x => x.Name, lang.Id, true) : "");
					strHeader = strHeader.Replace("{BillingAddress.Country}", order.BillingAddress.Country != null ? order.BillingAddress.Country.GetLocalized(x => x.Name, lang.Id, true) : "");
					strHeader = strHeader.Replace("{BillingAddress.ZipPostalCode}", order.BillingAddress.ZipPostalCode);
					// {BarCode} becomes the local path of a JPEG written by BarCodeOrderShipment.
					// The image is only generated when the template asks for it.
					if (strHeader.Contains("{BarCode}"))
					{
						strHeader = strHeader.Replace("{BarCode}", BarCodeOrderShipment(order));
					}

					// Custom values entered at checkout each become a "label: value" line in
					// {CustomValues]. Each also fills a placeholder named after its key; for
					// example, key PONumber with value A12 replaces {PONumber} with A12. The label
					// is the key's localized resource, or the key itself when GetResource only
					// echoes the key back, compared case-insensitively.
					string customValuesT = "";
					if (order.DeserializeCustomValues() != null)
					{
						if (order.DeserializeCustomValues().Count > 0)
						{
							foreach (KeyValuePair<string, object> pair in order.DeserializeCustomValues())
							{
								string retValue = _localizationService.GetResource(pair.Key, lang.Id, true, "", false);
								if (retValue.ToUpper() == pair.Key.ToUpper())
									retValue = pair.Key;

								customValuesT = customValuesT + retValue + ": " + pair.Value + " <br />";
								strHeader = strHeader.Replace("{" + pair.Key + "}", pair.Value.ToString());

							}
							// Drops the last six characters, the "<br />" after the final entry,
							// leaving the space before it.
							customValuesT = customValuesT.Substring(0, customValuesT.Length - 6);
						}
					}

					
					// With no custom values, {CustomValues} becomes empty text.
					strHeader = strHeader.Replace("{CustomValues}", customValuesT);

					strHeader = strHeader.Replace("{CardType}", _encryptionService.DecryptText(order.CardType, ""));
					strHeader = strHeader.Replace("{CardName}", _encryptionService.DecryptText(order.CardName, ""));
					strHeader = strHeader.Replace("{CardNumber}", maskedCreditCardNumber);
					// {CardCvv2} is replaced with empty text, so no value is ever printed for it.
					strHeader = strHeader.Replace("{CardCvv2}", "");

					// The payment method shows its localized friendly name when the plugin loads,
					// otherwise the raw system name.
					var paymentMethod = _paymentService.LoadPaymentMethodBySystemName(order.PaymentMethodSystemName);
					string paymentMethodStr = paymentMethod != null ? paymentMethod.GetLocalizedFriendlyName(_localizationService, lang.Id, true) : order.PaymentMethodSystemName;
					strHeader = strHeader.Replace("{PaymentMethodSystemName}", paymentMethodStr);



					// Reverse Charge
					if (strHeader.Contains("{ReverseCharge}"))
					{
						// Reverse-charge text is NoReverseCharge by default. When at least one
						// item has equal unit prices including and excluding tax, ReverseCharge is
						// used if the billing country is subject to VAT, and ReverseCharge2
						// otherwise. The else belongs to the SubjectToVat test, so a missing
						// billing address or country keeps the default.
						var reverseCharge = _localizationService.GetResource("HtmlPDFInvoice.NoReverseCharge", lang.Id, true, "", false);
						if (order.BillingAddress != null)
							if (order.BillingAddress.Country != null)
								if (order.BillingAddress.Country.SubjectToVat)
								{
									if (order.OrderItems.Where(x => x.UnitPriceExclTax == x.UnitPriceInclTax).Count().ToString() != "0")
									{
										reverseCharge = _localizationService.GetResource("HtmlPDFInvoice.ReverseCharge", lang.Id, true, "", false);
									}
								}
								else
								{
									if (order.OrderItems.Where(x => x.UnitPriceExclTax == x.UnitPriceInclTax).Count().ToString() != "0")
									{
										reverseCharge = _localizationService.GetResource("HtmlPDFInvoice.ReverseCharge2", lang.Id, true, "", false);
									}
								}
						strHeader = strHeader.Replace("{ReverseCharge}", reverseCharge);
					}

					// Without a shipping address, every ShippingAddress placeholder is cleared
					// rather than left visible.
					if (order.ShippingAddress != null)
					{
						strHeader = strHeader.Replace("{ShippingAddress.Email}", order.ShippingAddress.Email);
						strHeader = strHeader.Replace("{ShippingAddress.Company}", order.ShippingAddress.Company);
						strHeader = strHeader.Replace("{ShippingAddress.FirstName}", order.ShippingAddress.FirstName);
						strHeader = strHeader.Replace("{ShippingAddress.LastName}", order.ShippingAddress.LastName);
						strHeader = strHeader.Replace("{ShippingAddress.PhoneNumber}", order.ShippingAddress.PhoneNumber);
						strHeader = strHeader.Replace("{ShippingAddress.FaxNumber}", order.ShippingAddress.FaxNumber);
						strHeader = strHeader.Replace("{ShippingAddress.Address1}", order.ShippingAddress.Address1);
						strHeader = strHeader.Replace("{ShippingAddress.Address2}", order.ShippingAddress.Address2);
						strHeader = strHeader.Replace("{ShippingAddress.City}", order.ShippingAddress.City);
						strHeader = strHeader.Replace("{ShippingAddress.StateProvince}", order.ShippingAddress.StateProvince != null ? order.ShippingAddress.StateProvince.GetLocalized(x => x.Name, lang.Id, true) : "");
						strHeader = strHeader.Replace("{ShippingAddress.ZipPostalCode}", order.ShippingAddress.ZipPostalCode);
						strHeader = strHeader.Replace("{ShippingAddress.Country}", order.ShippingAddress.Country != null ? order.ShippingAddress.Country.GetLocalized(x => x.Name, lang.Id, true) : "");
					}
					else
					{
						strHeader = strHeader.Replace("{ShippingAddress.Email}", "");
						strHeader = strHeader.Replace("{ShippingAddress.Company}", "");
						strHeader = strHeader.Replace("{ShippingAddress.FirstName}", "");
						strHeader = strHeader.Replace("{ShippingAddress.LastName}", "");
						strHeader = strHeader.Replace("{ShippingAddress.PhoneNumber}", "");
						strHeader = strHeader.Replace("{ShippingAddress.FaxNumber}", "");
						strHeader = strHeader.Replace("{ShippingAddress.Address1}", "");
						strHeader = strHeader.Replace("{ShippingAddress.Address2}", "");
						strHeader = strHeader.Replace("{ShippingAddress.City}", "");
						strHeader = strHeader.Replace("{ShippingAddress.StateProvince}", "");
						strHeader = strHeader.Replace("{ShippingAddress.ZipPostalCode}", "");
						strHeader = strHeader.Replace("{ShippingAddress.Country}", "");
					}

					// The shipping method name is inserted as stored on the order, without
					// localization.
					strHeader = strHeader.Replace("{ShippingMethod}", order.ShippingMethod);

					// Pickup address placeholders follow the same fill-or-clear pattern. The
					// country name here is taken unlocalized.
					if (order.PickupAddress != null)
					{
						strHeader = strHeader.Replace("{PickupAddress.Address1}", order.PickupAddress.Address1);
						strHeader = strHeader.Replace("{PickupAddress.Address2}", order.PickupAddress.Address2);
						strHeader = strHeader.Replace("{PickupAddress.City}", order.PickupAddress.City);
						strHeader = strHeader.Replace("{PickupAddress.Company}", order.PickupAddress.Company);
						strHeader = strHeader.Replace("{PickupAddress.Email}", order.PickupAddress.Email);
						strHeader = strHeader.Replace("{PickupAddress.ZipPostalCode}", order.PickupAddress.ZipPostalCode);
						strHeader = strHeader.Replace("{PickupAddress.Country}", order.PickupAddress.Country.Name);
					}
					else
					{
						strHeader = strHeader.Replace("{PickupAddress.Address1}", "");
						strHeader = strHeader.Replace("{PickupAddress.Address2}", "");
						strHeader = strHeader.Replace("{PickupAddress.City}", "");
						strHeader = strHeader.Replace("{PickupAddress.Company}", "");
						strHeader = strHeader.Replace("{PickupAddress.Email}", "");
						strHeader = strHeader.Replace("{PickupAddress.ZipPostalCode}", "");
						strHeader = strHeader.Replace("{PickupAddress.Country}", "");
					}

					// Order amounts are stored in the primary store currency. ConvertCurrency with
					// the order's CurrencyRate turns them into customer currency; for example, 100
					// at a rate of 1.1 gives 110. Each amount fills two placeholders: the
					// FormatPrice text, where the last bool says whether the amount includes tax,
					// and a ...WithoutSuffix text from formatPriceString.
					decimal orderSubtotalInclTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderSubtotalInclTax, order.CurrencyRate);
					strHeader = strHeader.Replace("{OrderSubtotalInclTax}", _priceFormatter.FormatPrice(orderSubtotalInclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, true));
					strHeader = strHeader.Replace("{OrderSubtotalInclTaxWithoutSuffix}", formatPriceString(orderSubtotalInclTaxInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));

					decimal orderSubtotalExclTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderSubtotalExclTax, order.CurrencyRate);
					strHeader = strHeader.Replace("{OrderSubtotalExclTax}", _priceFormatter.FormatPrice(orderSubtotalExclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, false));
					strHeader = strHeader.Replace("{OrderSubtotalExclTaxWithoutSuffix}", formatPriceString(orderSubtotalExclTaxInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));

					decimal orderSubTotalDiscountExclTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderSubTotalDiscountExclTax, order.CurrencyRate);
					// Discounts are negated so they print as minus amounts; a stored discount of 5
					// shows as -5.
					strHeader = strHeader.Replace("{OrderSubTotalDiscountExclTax}", _priceFormatter.FormatPrice(-orderSubTotalDiscountExclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, false));
					strHeader = strHeader.Replace("{OrderSubTotalDiscountExclTaxWithoutSuffix}", formatPriceString(-orderSubTotalDiscountExclTaxInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));

					decimal orderSubTotalDiscountInclTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderSubTotalDiscountInclTax, order.CurrencyRate);
					strHeader = strHeader.Replace("{OrderSubTotalDiscountIncTax}", _priceFormatter.FormatPrice(-orderSubTotalDiscountInclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, true));
					strHeader = strHeader.Replace("{OrderSubTotalDiscountIncTaxWithoutSuffix}", formatPriceString(-orderSubTotalDiscountInclTaxInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));

					decimal orderDiscountInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderDiscount, order.CurrencyRate);
					// This FormatPrice overload takes the tax-suffix flag before the language, and
					// false turns the suffix off for {OrderDiscount}, {OrderTax}, {OrderTotal} and
					// {OrderNet}.
					strHeader = strHeader.Replace("{OrderDiscount}", _priceFormatter.FormatPrice(-orderDiscountInCustomerCurrency, true, order.CustomerCurrencyCode, false, lang));
					strHeader = strHeader.Replace("{OrderDiscountWithoutSuffix}", formatPriceString(-orderDiscountInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));

					decimal orderShippingInclTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderShippingInclTax, order.CurrencyRate);
					// Shipping charges and payment method fees use their own formatter methods,
					// again with the includes-tax flag as the last argument.
					strHeader = strHeader.Replace("{OrderShippingInclTax}", _priceFormatter.FormatShippingPrice(orderShippingInclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, true));
					strHeader = strHeader.Replace("{OrderShippingInclTaxWithoutSuffix}", formatPriceString(orderShippingInclTaxInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));

					decimal orderShippingExclTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderShippingExclTax, order.CurrencyRate);
					strHeader = strHeader.Replace("{OrderShippingExclTax}", _priceFormatter.FormatShippingPrice(orderShippingExclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, false));
					strHeader = strHeader.Replace("{OrderShippingExclTaxWithoutSuffix}", formatPriceString(orderShippingExclTaxInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));

					decimal paymentMethodAdditionalFeeInclTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.PaymentMethodAdditionalFeeInclTax, order.CurrencyRate);
					strHeader = strHeader.Replace("{PaymentMethodAdditionalFeeInclTax}", _priceFormatter.FormatPaymentMethodAdditionalFee(paymentMethodAdditionalFeeInclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, true));
					strHeader = strHeader.Replace("{PaymentMethodAdditionalFeeInclTaxWithoutSuffix}", formatPriceString(paymentMethodAdditionalFeeInclTaxInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));

					decimal paymentMethodAdditionalFeeExclTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.PaymentMethodAdditionalFeeExclTax, order.CurrencyRate);
					strHeader = strHeader.Replace("{PaymentMethodAdditionalFeeExclTax}", _priceFormatter.FormatPaymentMethodAdditionalFee(paymentMethodAdditionalFeeExclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, false));
					strHeader = strHeader.Replace("{PaymentMethodAdditionalFeeExclTaxWithoutSuffix}", formatPriceString(paymentMethodAdditionalFeeExclTaxInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));

					decimal orderTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderTax, order.CurrencyRate);
					strHeader = strHeader.Replace("{OrderTax}", _priceFormatter.FormatPrice(orderTaxInCustomerCurrency, true, order.CustomerCurrencyCode, false, lang));
					strHeader = strHeader.Replace("{OrderTaxWithoutSuffix}", formatPriceString(orderTaxInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));

					decimal orderTotalInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderTotal, order.CurrencyRate);
					strHeader = strHeader.Replace("{OrderTotal}", _priceFormatter.FormatPrice(orderTotalInCustomerCurrency, true, order.CustomerCurrencyCode, false, lang));
					strHeader = strHeader.Replace("{OrderTotalWithoutSuffix}", formatPriceString(orderTotalInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));

					// The net amount is derived, not stored: total minus tax, both in customer
					// currency. For example, 121 - 21 = 100.
					decimal orderNetInCustomerCurrency = orderTotalInCustomerCurrency - orderTaxInCustomerCurrency;
					strHeader = strHeader.Replace("{OrderNet}", _priceFormatter.FormatPrice(orderNetInCustomerCurrency, true, order.CustomerCurrencyCode, false, lang));
					strHeader = strHeader.Replace("{OrderNetWithoutSuffix}", formatPriceString(orderNetInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));
					
					// Coupon codes of every discount used on the order are joined with ';' and the
					// trailing ';' is removed, so codes A and B give "A;B". A discount without a
					// coupon code adds an empty entry, as in "A;;B".
					if (strHeader.IndexOf("{CouponCode}") >= 0)
					{
						string couponCodes = "";
						foreach (DiscountUsageHistory historyItem in order.DiscountUsageHistory)
							couponCodes = couponCodes + historyItem.Discount.CouponCode + ";";
						if (couponCodes.Length > 0)
							couponCodes = couponCodes.Substring(0, couponCodes.Length - 1);
						strHeader = strHeader.Replace("{CouponCode}", couponCodes);
					}

					// Discount names use the same join and trim as the coupon codes.
					if (strHeader.IndexOf("{DiscountName}") >= 0)
					{
						string discountNames = "";
						foreach (DiscountUsageHistory historyItem in order.DiscountUsageHistory)
							discountNames = discountNames + historyItem.Discount.Name + ";";
						if (discountNames.Length > 0)
							discountNames = discountNames.Substring(0, discountNames.Length - 1);
						strHeader = strHeader.Replace("{DiscountName}", discountNames);
					}
					
					// Gift card codes are joined with "; " and their used values are summed. Both
					// {GiftCardAmount} placeholders are filled only inside this block, so a
					// template that uses them must also contain {GiftCard}. Cards X with 10 used
					// and Y with 5 used give "X; Y" and 15 before currency conversion.
					if (strHeader.IndexOf("{GiftCard}") >= 0)
					{
						string giftCards = "";
						decimal giftCardAmount= 0;
						foreach (GiftCardUsageHistory historyItem in order.GiftCardUsageHistory)
						{
							giftCards = giftCards + historyItem.GiftCard.GiftCardCouponCode + "; ";
							giftCardAmount = giftCardAmount + historyItem.UsedValue;
						}
						
						// Removes the final two-character "; " separator.
						if (giftCards.Length > 0)
							giftCards = giftCards.Substring(0, giftCards.Length - 2);
						strHeader = strHeader.Replace("{GiftCard}", giftCards);
						decimal giftCardAmountInCustomerCurrency = _currencyService.ConvertCurrency(giftCardAmount, order.CurrencyRate);
						strHeader = strHeader.Replace("{GiftCardAmount}", _priceFormatter.FormatPrice(giftCardAmountInCustomerCurrency, true, order.CustomerCurrencyCode, false, lang));
						strHeader = strHeader.Replace("{GiftCardAmountWithoutSuffix}", formatPriceString(giftCardAmountInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));
					}

					// Builds one line per entry of the order's tax-rate dictionary. The
					// HtmlPDFInvoice.TaxRate resource formats the rate label.
					// HtmlPDFInvoice.TaxRates then receives {0} that label, {1} the tax amount for
					// the rate, {2} the net sum and {3} the gross sum of the items assigned to
					// that rate.
					if (strHeader.IndexOf("{TaxRates}") >= 0)
					{
						var taxRatesDict = order.TaxRatesDictionary;
						string strTax = "";
						foreach (var item in taxRatesDict)
						{
							var taxRate = string.Format(_localizationService.GetResource("HtmlPDFInvoice.TaxRate", lang.Id, true, "", false), _priceFormatter.FormatTaxRate(item.Key));
							var retSum = _priceFormatter.FormatPrice(_currencyService.ConvertCurrency(item.Value, order.CurrencyRate), true, order.CustomerCurrencyCode,false, lang);
							// Items are assigned to a rate by their implied percentage, (incl -
							// excl) / excl * 100, taking the nearest dictionary key with 0 added
							// as a candidate. For example, excl 100 and incl 121 give 21, so keys
							// {21, 7} pick 21. An untaxed item implies 0 and only counts if 0 is a
							// key. Items with a zero excl unit price are skipped, so the division
							// never sees zero. On ties, OrderBy is stable and the earlier key
							// wins.
							var sumExcl = order.OrderItems.Where(x => x.UnitPriceExclTax != decimal.Zero && taxRatesDict.Keys.Concat(new[] { decimal.Zero }).OrderBy(k => Math.Abs(k - (x.UnitPriceInclTax - x.UnitPriceExclTax) / x.UnitPriceExclTax * 100)).First() == item.Key).Sum(x => x.PriceExclTax);
							var sumIncl = order.OrderItems.Where(x => x.UnitPriceExclTax != decimal.Zero && taxRatesDict.Keys.Concat(new[] { decimal.Zero }).OrderBy(k => Math.Abs(k - (x.UnitPriceInclTax - x.UnitPriceExclTax) / x.UnitPriceExclTax * 100)).First() == item.Key).Sum(x => x.PriceInclTax);

							string sumAmountexclTax = _priceFormatter.FormatPrice(_currencyService.ConvertCurrency(sumExcl, order.CurrencyRate), true, order.CustomerCurrencyCode, false, lang);
							string sumAmountincllTax = _priceFormatter.FormatPrice(_currencyService.ConvertCurrency(sumIncl, order.CurrencyRate), true, order.CustomerCurrencyCode, false, lang);


							// The filled resource goes through string.Format once more with no
							// arguments. That pass only turns "{{" and "}}" into single braces,
							// and any "{n}" still present would throw FormatException.
							strTax += string.Format(string.Format(_localizationService.GetResource("HtmlPDFInvoice.TaxRates", lang.Id, true, "", false), taxRate, retSum, sumAmountexclTax, sumAmountincllTax), new object[] { }) + "<br />";

						}
						// Removes the final "<br />", which is exactly six characters.
						if (strTax.Length > 0)
							strTax = strTax.Substring(0, strTax.Length - 6);
						strHeader = strHeader.Replace("{TaxRates}", strTax);
					}

					#region Products

					// Each order item renders its own copy of the Products template, and the
					// joined rows later replace {Products}. Rows never pass through the
					// order-level replacements above. Only the placeholders handled in this loop,
					// plus the replacements and the @T and {htmlPDF.*} passes done after
					// insertion, take effect inside the row template.
					string productsT = "";
					
					foreach (var orderItem in order.OrderItems)
					{
						string strProducts = myHtmlpdfSettings.Products;
						var product = orderItem.Product;
						string pName = product.GetLocalized(x => x.Name, lang.Id, true);
						// With a vendor filter, items of other vendors produce no row.
						if (vendorId > 0)
							if (product.VendorId != vendorId) continue;

						// The picture lookup runs only when the row uses {ProductPicture}. It
						// takes the product's first picture at PictureSize, or the default entity
						// picture when there is none, and the placeholder receives its URL.
						if (strProducts.IndexOf("{ProductPicture}") >= 0)
						{
							string pathPicture = "";
							var picture = _pictureService.GetPicturesByProductId(product.Id, 1).FirstOrDefault();

							if (picture != null)
                                pathPicture = _pictureService.GetPictureUrl(picture, myHtmlpdfSettings.PictureSize, true);
							else
                                pathPicture = _pictureService.GetDefaultPictureUrl(myHtmlpdfSettings.PictureSize, PictureType.Entity);
							pathPicture = pathPicture.Replace("https", "http");
							strProducts = strProducts.Replace("{ProductPicture}", pathPicture);
						}

						//Rental
						if (orderItem.Product.IsRental)
						{
							var rentalStartDate = orderItem.RentalStartDateUtc.HasValue ? orderItem.RentalStartDateUtc.Value.ToString(myHtmlpdfSettings.CustomDateFormatString) : "";
							var rentalEndDate = orderItem.RentalEndDateUtc.HasValue ? orderItem.RentalEndDateUtc.Value.ToString(myHtmlpdfSettings.CustomDateFormatString) : "";

							string rentalInfo = string.Format(_localizationService.GetResource("Order.Rental.FormattedDate"), rentalStartDate, rentalEndDate);
							strProducts = strProducts.Replace("{rentalInfo}", rentalInfo);
						}

						strProducts = strProducts.Replace("{AttributeDescription}", orderItem.AttributeDescription);
						strProducts = strProducts.Replace("{ProductName}", pName);
						// {AttributeSku} is the SKU resolved for the selected attribute
						// combination; {SKU} is the plain product SKU.
						string skuA = product.FormatSku(orderItem.AttributesXml, _productAttributeParser);
						strProducts = strProducts.Replace("{AttributeSku}", skuA);
						strProducts = strProducts.Replace("{SKU}", product.Sku);
						strProducts = strProducts.Replace("{Mpn}", product.ManufacturerPartNumber);
						strProducts = strProducts.Replace("{AdminComment}", product.AdminComment);
						strProducts = strProducts.Replace("{EAN}", product.Gtin);
						// The short description is swapped for empty text when missing; the other
						// product fields are inserted as stored.
						strProducts = strProducts.Replace("{ProductShortDescription}", string.IsNullOrEmpty(product.ShortDescription) ? "" : product.ShortDescription);

						// The vendor lookup runs for every item; when no vendor is found the name
						// is empty.
						var vendor = _vendorService.GetVendorById(product.VendorId);
						var vendorName = vendor != null ? vendor.Name : "";
						strProducts = strProducts.Replace("{VendorName}", vendorName);

						if (strProducts.IndexOf("{ProductUrl}") >= 0)
						{
							// The product URL is the store location followed by the product's SEO
							// name.
							var productUrl = _webHelper.GetStoreLocation() + product.GetSeName();
							productUrl = productUrl.Replace("https", "http");
							strProducts = strProducts.Replace("{ProductUrl}", productUrl);
						}


						// Category and manufacturer use the first mapping found. Without a
						// mapping, the placeholder stays in the row text.
						if (strProducts.IndexOf("{CategoryName}") >= 0)
						{
							var productCategory = product.ProductCategories.FirstOrDefault();
							if (productCategory != null)
							{
								strProducts = strProducts.Replace("{CategoryName}", productCategory.Category.Name);
							}
						}
						if (strProducts.IndexOf("{ManufacturerName}") >= 0)
						{
							var productManufacturer = product.ProductManufacturers.FirstOrDefault();
							if (productManufacturer != null)
							{
								strProducts = strProducts.Replace("{ManufacturerName}", productManufacturer.Manufacturer.Name);
							}
						}





						// Per-item prices follow the same pairing as the order totals: a formatted
						// price with the includes-tax flag, plus a ...WithoutSuffix variant.
						decimal unitPriceInclTaxInCustomerCurrency = _currencyService.ConvertCurrency(orderItem.UnitPriceInclTax, order.CurrencyRate);
						strProducts = strProducts.Replace("{UnitPriceInclTax}", _priceFormatter.FormatPrice(unitPriceInclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, true));
						strProducts = strProducts.Replace("{UnitPriceInclTaxWithoutSuffix}", formatPriceString(unitPriceInclTaxInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));

						decimal unitPriceExclTaxInCustomerCurrency = _currencyService.ConvertCurrency(orderItem.UnitPriceExclTax, order.CurrencyRate);
						strProducts = strProducts.Replace("{UnitPriceExclTax}", _priceFormatter.FormatPrice(unitPriceExclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, false));
						strProducts = strProducts.Replace("{UnitPriceExclTaxWithoutSuffix}", formatPriceString(unitPriceExclTaxInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));

						decimal priceInclTaxInCustomerCurrency = _currencyService.ConvertCurrency(orderItem.PriceInclTax, order.CurrencyRate);
						strProducts = strProducts.Replace("{PriceInclTax}", _priceFormatter.FormatPrice(priceInclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, true));
						strProducts = strProducts.Replace("{PriceInclTaxWithoutSuffix}", formatPriceString(priceInclTaxInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));

						decimal priceExclTaxInCustomerCurrency = _currencyService.ConvertCurrency(orderItem.PriceExclTax, order.CurrencyRate);
						strProducts = strProducts.Replace("{PriceExclTax}", _priceFormatter.FormatPrice(priceExclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, false));
						strProducts = strProducts.Replace("{PriceExclTaxWithoutSuffix}", formatPriceString(priceExclTaxInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));

						// {Quantity} is the ordered quantity of this item.
						strProducts = strProducts.Replace("{Quantity}", orderItem.Quantity.ToString());

						// {Vat} is the implied rate rounded to two decimals: excl 100 and incl 121
						// give (121 - 100) / 100 * 100 = 21.00. With a zero excl price the
						// division is skipped, and the next line clears the placeholder.
						if (orderItem.UnitPriceExclTax > decimal.Zero)
						{
							var vat = Math.Round((((orderItem.UnitPriceInclTax - orderItem.UnitPriceExclTax) / orderItem.UnitPriceExclTax) * 100), 2).ToString();
							strProducts = strProducts.Replace("{Vat}", vat);
						}
						strProducts = strProducts.Replace("{Vat}","");
						// {VatAmount} is the line tax, PriceInclTax - PriceExclTax, converted and
						// rounded to two decimals. {UnitVatAmount} divides it by Quantity; for
						// example, 42.00 over 2 units gives 21.00.
						decimal vatAmountInCustomerCurrency = Math.Round(_currencyService.ConvertCurrency(orderItem.PriceInclTax - orderItem.PriceExclTax, order.CurrencyRate),2);
						strProducts = strProducts.Replace("{VatAmount}", _priceFormatter.FormatPrice(vatAmountInCustomerCurrency, true, order.CustomerCurrencyCode, lang, false));
						strProducts = strProducts.Replace("{VatAmountWithoutSuffix}", formatPriceString(vatAmountInCustomerCurrency, _htmlpdfSettings.ShowCurrency, currency));
						strProducts = strProducts.Replace("{UnitVatAmount}", _priceFormatter.FormatPrice(vatAmountInCustomerCurrency / orderItem.Quantity, true, order.CustomerCurrencyCode, lang, false));

						// The script's InvoiceProductAfter hook receives the finished row and
						// returns the text to keep. It runs only when this order's store enables
						// UseScript, which also guarantees scriptClass was loaded above.
						if (myHtmlpdfSettings.UseScript == true)
						{ 
							strProducts = scriptClass.InvoiceProductAfter(strProducts, product, orderItem);
						}
						productsT += strProducts;
					}
					#endregion
					#region Order notes
					// Only notes flagged DisplayToCustomer are rendered, each through the Notes
					// template. {NoteDate} and {NoteShortDate} both use CustomDateFormatString
					// after conversion to user time.
					string notesT = "";

					foreach (var orderNote in order.OrderNotes.Where(on => on.DisplayToCustomer))
					{
						string notesS = myHtmlpdfSettings.Notes;
						notesS = notesS.Replace("{NoteDate}", _dateTimeHelper.ConvertToUserTime(orderNote.CreatedOnUtc, DateTimeKind.Utc).ToString(myHtmlpdfSettings.CustomDateFormatString));
						notesS = notesS.Replace("{NoteShortDate}", _dateTimeHelper.ConvertToUserTime(orderNote.CreatedOnUtc, DateTimeKind.Utc).ToString(myHtmlpdfSettings.CustomDateFormatString));
						notesS = notesS.Replace("{Note}", orderNote.Note);
						notesT += notesS;
					}
					#endregion

					// Rows are inserted only now, after the order-level replacements, so those
					// replacements do not reprocess them.
					strHeader = strHeader.Replace("{Products}", productsT);
					strHeader = strHeader.Replace("{Notes}", notesT);
					// This replacement comes after insertion, so {CheckoutAttributeDescription}
					// also works inside product and note rows.
					strHeader = strHeader.Replace("{CheckoutAttributeDescription}", order.CheckoutAttributeDescription);


					// Redeemed reward points show as negative points and a negative amount. Any
					// remaining reward placeholders, which is all of them when nothing was
					// redeemed, become "<p>&nbsp;</p>". The next line turns those, together with
					// every "<p>&nbsp;</p>" already in the template, into "<br/>".
					if (order.RedeemedRewardPointsEntry != null)
					{
						strHeader = strHeader.Replace("{RewardPoints}", string.Format(_localizationService.GetResource("PDFInvoice.RewardPoints", lang.Id, true, "", false), -order.RedeemedRewardPointsEntry.Points));
						strHeader = strHeader.Replace("{RewardPointsAmount}", _priceFormatter.FormatPrice(-_currencyService.ConvertCurrency(order.RedeemedRewardPointsEntry.UsedAmount, order.CurrencyRate), true, order.CustomerCurrencyCode, false, lang));
					}

					strHeader = strHeader.Replace("{RewardPoints}", "<p>&nbsp;</p>");
					strHeader = strHeader.Replace("{RewardPointsAmount}", "<p>&nbsp;</p>");
					strHeader = strHeader.Replace("<p>&nbsp;</p>", "<br/>");
					
					strHeader = strHeader + "<br/> TRIAL VERSION peldera - TRIAL VERSION peldera - TRIAL VERSION peldera - TRIAL VERSION peldera - TRIAL VERSION peldera";

					//fill-in customer custom attributes
					var customerAttributesXmlAttribute = (_genericAttributeService.GetAttributesForEntity(order.CustomerId, "Customer")
						.Where(x => x.Key == "CustomCustomerAttributes")).FirstOrDefault();
					// Customer attribute values stored as XML under CustomCustomerAttributes fill
					// {htmlPDF.<AttributeName>}. The list of all defined attributes is kept so
					// unfilled placeholders can be cleared later.
					var customerAttributes = _customerAttributeService.GetAllCustomerAttributes();
					if (customerAttributesXmlAttribute != null)
					{
						var attributes = _customerAttributeParser.ParseCustomerAttributes(customerAttributesXmlAttribute.Value);
						foreach (var customerAttribute in attributes)
						{
							// Text box values are joined with no separator.
							if (customerAttribute.AttributeControlType == AttributeControlType.TextBox || customerAttribute.AttributeControlType == AttributeControlType.MultilineTextbox)
							{
								var values = _customerAttributeParser.ParseValues(customerAttributesXmlAttribute.Value, customerAttribute.Id);
								string valuesText = string.Join(string.Empty, values.ToArray());
								strHeader = strHeader.Replace("{htmlPDF." + customerAttribute.Name + "}", valuesText);
							}
							// Checkbox, dropdown and radio values are attribute value ids mapped
							// to value names, each prefixed with a space, so Red and Blue give "
							// Red Blue".
							if (customerAttribute.AttributeControlType == AttributeControlType.Checkboxes || customerAttribute.AttributeControlType == AttributeControlType.DropdownList || customerAttribute.AttributeControlType == AttributeControlType.RadioList)
							{
								var values = _customerAttributeParser.ParseValues(customerAttributesXmlAttribute.Value, customerAttribute.Id);
								string valuesText = "";
								foreach (var value in values)
								{
									valuesText = valuesText + " " + customerAttribute.CustomerAttributeValues.Where(x => x.Id == Convert.ToInt32(value)).FirstOrDefault().Name;
								}
								strHeader = strHeader.Replace("{htmlPDF." + customerAttribute.Name + "}", valuesText);
							}
						}
					}
					//fill in resource string
					pattern = @"@T\((.*?)\)";
					// @T(key) markers anywhere in the assembled page, including rows and inserted
					// values, are resolved here with the chosen language.
					matchesH = Regex.Matches(strHeader, pattern);
					foreach (Match match in matchesH)
					{
						strHeader = strHeader.Replace("@T(" + match.Groups[1].ToString() + ")", _localizationService.GetResource(match.Groups[1].ToString(), lang.Id, true, "", false));

					}
					if (string.IsNullOrEmpty(strHeader))
						strHeader = "Empty document!";
					// Placeholders of defined attributes the customer has no value for are
					// removed. This happens after the @T pass.
					foreach (var customerAttribute in customerAttributes)
					{
						strHeader = strHeader.Replace("{htmlPDF." + customerAttribute.Name + "}", "");
					}
					// HTMLWorker turns the HTML into iTextSharp elements. If parsing throws, the
					// page shows an error note with the exception message and source instead of
					// passing that exception on.
					List<IElement> htmlarraylist = null;
					try
					{
						TextReader sr = new StringReader(strHeader);
						htmlarraylist = HTMLWorker.ParseToList(sr, null);
					}
					catch (Exception ex)
					{
						string strEx = "<b>Error occurred: <br/> Library iTextSharp could not process from HTML to PDF. Probably used HTML Tags are not possible to process. Please change code HTML </b>";
						strEx = strEx + "<br />" + ex.Message + ex.Source;
						htmlarraylist = HTMLWorker.ParseToList(new StringReader(strEx), null);
					}
					// Each parsed element is post-processed and then added to the document in
					// order.
					for (int k = 0; k < htmlarraylist.Count; k++)
					{
						// With diacriticalMarks on, each chunk font from the parser is replaced by
						// a fresh GetFont() font, keeping the parsed style, size and colour, so
						// the text draws with the embedded Unicode font. This reaches top-level
						// chunks, table cell phrases, their composite elements and one nested
						// table level; tables nested deeper keep the parser's fonts.
						if (myHtmlpdfSettings.diacriticalMarks == true)
						{
							for (int j = 0; j <= (htmlarraylist[k].Chunks.Count - 1); j++)
							{
								Font xf = this.GetFont();
								var xo = htmlarraylist[k].Chunks[j].Font;
								xf.SetStyle(xo.Style);
								xf.Size = xo.Size;
								xf.Color = xo.Color;
								if (xo.Color != null)
									xf.SetColor(xo.Color.R, xo.Color.G, xo.Color.B);

								htmlarraylist[k].Chunks[j].Font = xf;
							}
							// Table cells carry their own phrase and composite elements, so they
							// are walked here separately from the element's chunk list.
							if (htmlarraylist[k] is PdfPTable)
							{
								PdfPTable vT = (PdfPTable)htmlarraylist[k];
								foreach (PdfPRow pdfPRow in vT.Rows)
								{
									// GetCells can contain null entries for cells covered by
									// spans, hence the null checks.
									PdfPCell[] cells = pdfPRow.GetCells();
									foreach (PdfPCell cell in cells)
									{
										if (cell != null)
										{
											if (cell.Phrase != null)
											{
												Font xf = this.GetFont();
												var xo = cell.Phrase.Font;
												xf.SetStyle(xo.Style);
												xf.Size = xo.Size;
												xf.Color = xo.Color;
												if (xo.Color != null)
													xf.SetColor(xo.Color.R, xo.Color.G, xo.Color.B);
												cell.Phrase.Font = xf;
											}
											if (cell.CompositeElements != null)
											{
												foreach (IElement xv in cell.CompositeElements)
												{
													for (int j = 0; j <= (xv.Chunks.Count - 1); j++)
													{
														Font xf = this.GetFont();
														var xo = xv.Chunks[j].Font;
														xf.SetStyle(xo.Style);
														xf.Size = xo.Size;
														xf.Color = xo.Color;
														if (xo.Color != null)
															xf.SetColor(xo.Color.R, xo.Color.G, xo.Color.B);
														xv.Chunks[j].Font = xf;
													}
													// A table nested inside a cell gets the same font
													// copy for its cell phrases and composite elements,
													// but tables below that level are not visited.
													if (xv is PdfPTable)
													{
														PdfPTable innerTable = (PdfPTable)xv;
														foreach (PdfPRow innerRow in innerTable.Rows)
														{
															PdfPCell[] innerCells = innerRow.GetCells();
															foreach (PdfPCell innerCell in innerCells)
															{
																if (innerCell != null)
																{
																	if (innerCell.Phrase != null)
																	{
																		Font xf = this.GetFont();
																		var xo = innerCell.Phrase.Font;
																		xf.SetStyle(xo.Style);
																		xf.Size = xo.Size;
																		xf.Color = xo.Color;
																		if (xo.Color != null)
																			xf.SetColor(xo.Color.R, xo.Color.G, xo.Color.B);
																		innerCell.Phrase.Font = xf;
																	}
																	foreach (IElement xe in innerCell.CompositeElements)
																	{
																		for (int l = 0; l <= (xe.Chunks.Count - 1); l++)
																		{
																			Font xf = this.GetFont();
																			var xo = xe.Chunks[l].Font;
																			xf.SetStyle(xo.Style);
																			xf.Size = xo.Size;
																			xf.Color = xo.Color;
																			if (xo.Color != null)
																				xf.SetColor(xo.Color.R, xo.Color.G, xo.Color.B);

																			xe.Chunks[l].Font = xf;
																		}
																	}
																}
															}
														}
													} // end xv
												} // end foreach
											} // end acell.CompositeElements
										} // end if cell
									} // end foreach cell
								}
							} //end htmlarray
						} // end myHtmlpdfSettings.diacriticalMarks == true

						// With UseDirectionRtl, every top-level table in the list, not only the
						// current element, gets right-to-left run direction and wrapping on in
						// each cell, and tables nested in cells are handled recursively. This
						// block sits inside the per-element loop, so the flags are set again on
						// each pass with the same result. Non-table elements are left unchanged.
						if (myHtmlpdfSettings.UseDirectionRtl == true)
						{
						
							foreach (var element in htmlarraylist)
							{
								if (element is PdfPTable)
								{
									// PrintTable marks the table and all its nested tables
									// right-to-left. The lines that follow also turn wrapping on
									// and pass cell contents to SetRunDirectionRtl.
									PrintTable(element as PdfPTable);
									PdfPTable vT = (PdfPTable)element;
									vT.RunDirection = PdfWriter.RUN_DIRECTION_RTL;
									vT.DefaultCell.NoWrap = false;
									foreach (PdfPRow pdfPRow in vT.Rows)
									{
										foreach (PdfPCell cell in pdfPRow.GetCells())
										{
											if (cell == null)
												continue;
											cell.RunDirection = PdfWriter.RUN_DIRECTION_RTL;
											cell.NoWrap = false;
											if (cell.CompositeElements != null)
											{
												foreach (IElement xv in cell.CompositeElements)
												{
													SetRunDirectionRtl(xv);
												}
											}
										}
									}
								}
							}
						}
						// The element is added after both adjustments, so the fonts and directions
						// set above are what gets written.
						doc.Add(htmlarraylist[k]);
					}
					// Each copy ends with a page break, so the next copy or order starts on a
					// fresh page using the size and margins set for it.
					doc.NewPage();
				}
			}
			// A single close after all orders finishes the PDF.
			doc.Close();
		}
		/// <summary>
		/// Recursive helper: an element that is not a table is ignored. A table gets right-to-left
		/// run direction and wrapping on for its default cell and every non-null cell. Each cell's
		/// composite elements go through the same method, so tables nested at any depth are
		/// covered.
		/// </summary>
		private static void SetRunDirectionRtl(IElement element)
		{
			if (!(element is PdfPTable))
				return;
			PdfPTable table = (PdfPTable)element;
			table.RunDirection = PdfWriter.RUN_DIRECTION_RTL;
			table.DefaultCell.NoWrap = false;

			for (int k = 0; k < table.Rows.Count; k++)
			{
				PdfPRow pdfPRow = table.Rows[k];
				foreach (PdfPCell pdfPCell in pdfPRow.GetCells())
				{
					if (pdfPCell == null)
						continue;
					pdfPCell.RunDirection = PdfWriter.RUN_DIRECTION_RTL;
					pdfPCell.NoWrap = false;
					if (pdfPCell.CompositeElements != null)
					{
						foreach (IElement child in pdfPCell.CompositeElements)
						{
							SetRunDirectionRtl(child);
						}
					}
				}
			}
		}
		/// <summary>
		/// Puts string with format value based on ShowCurrency setting
		/// </summary>
		/// <param name="item">Decimal price</param>
		/// <param name="showCurrency">ShowCurrency setting</param>
		/// <param name="currency">Currency</param>
		private string formatPriceString(decimal item, bool showCurrency, Currency currency)
		{
			// Formats the ...WithoutSuffix values without the price formatter.
			// Currency.CustomFormatting wins, used as a .NET numeric format string. Otherwise
			// DisplayLocale gives the "C" format in that culture. With neither, the result is
			// item.ToString("N") plus " (CODE)" and returns at once, so ShowCurrency only matters
			// for the first two branches. Example: CustomFormatting "0.00", item 12.5,
			// ShowCurrency on and code EUR give "12.50 (EUR)" under a culture that uses '.'.
			if (currency == null)
				throw new ArgumentNullException("targetCurrency");
			string strReturn = "";
			if (!string.IsNullOrEmpty(currency.CustomFormatting))
			{
				strReturn = item.ToString(currency.CustomFormatting);
			}
			else
			{
				if (!string.IsNullOrEmpty(currency.DisplayLocale))
				{
					strReturn = item.ToString("C", new CultureInfo(currency.DisplayLocale));
				}
				else
				{
					// This fallback always shows the code; for example, 1234.5 with code USD gives
					// "1,234.50 (USD)" under an en-US current culture.
					strReturn = string.Format("{0} ({1})", item.ToString("N"), currency.CurrencyCode);
					return strReturn;
				}
			}
			// ShowCurrency appends the ISO code after the culture or custom text, so a locale
			// symbol and the code can both appear.
			if (showCurrency)
				strReturn = string.Format("{0} ({1})", strReturn, currency.CurrencyCode);
			return strReturn;
		}
		/// <summary>
		/// Prints a table and its subtables in right-to-left (RTL) direction.
		/// </summary>
		/// <param name="table">A table to be printed in RTL.</param>
		private static void PrintTable(PdfPTable table)
		{
			// Unlike SetRunDirectionRtl, this only sets run direction and leaves NoWrap as it is.
			// Recursion covers nested tables at any depth.
			table.RunDirection = PdfWriter.RUN_DIRECTION_RTL;
			// print every row
			foreach (PdfPRow row in table.Rows)
			{
				// print every cell in the row
				foreach (PdfPCell cell in row.GetCells())
				{
					if (cell == null)
						continue;
					// print a cell in RTL
					cell.RunDirection = PdfWriter.RUN_DIRECTION_RTL;
					// if the cell contains a subtable, call the PrintTable() method recursively
					if (cell.CompositeElements != null)
					{
						foreach (IElement element in cell.CompositeElements)
						{
							if (element is PdfPTable)
							{
								PrintTable((PdfPTable)element);
							}
						}
					}
				}
			}
		}
		private static string removeDiacritics(string strUnicodeNormalized)
		{
			return new string(strUnicodeNormalized.Normalize(NormalizationForm.FormD)
					.Where(ch => !CharUnicodeInfo.GetUnicodeCategory(ch).Equals(UnicodeCategory.NonSpacingMark))
					.ToArray()).Normalize(NormalizationForm.FormC);
		}

		/// <summary>
		/// Builds a barcode image for an order, or for a shipment when one is given, and returns
		/// the image's local file path. It reads the injected settings, not the per-store copy
		/// loaded in the print methods. BarCodeFormat 0 means QR code; other values are cast to
		/// ZXing's BarcodeFormat. Text comes from BarCodeTextOrder or BarCodeTextShipment, with
		/// tokens {N} order id, {D} order date in user time, {E} billing email, {A} OrderTotal as
		/// N2 without currency conversion, and, for shipments only, {T} tracking number and {C}
		/// admin comment.
		/// </summary>
		private string BarCodeOrderShipment(Order order, Shipment shipment = null)
		{
			int formatBarCode = _htmlpdfSettings.BarCodeFormat;
			if (formatBarCode == 0)
				formatBarCode = (int)BarcodeFormat.QR_CODE;
			BarcodeWriter writer = new BarcodeWriter { Format = (BarcodeFormat)formatBarCode };
			string r = _htmlpdfSettings.BarCodeTextOrder;
			if (shipment != null)
				r = _htmlpdfSettings.BarCodeTextShipment;
			if (r.Contains("{N}"))
				r = r.Replace("{N}", order.Id.ToString());
			if (r.Contains("{D}"))
				r = r.Replace("{D}", _dateTimeHelper.ConvertToUserTime(order.CreatedOnUtc, DateTimeKind.Utc).ToString(_htmlpdfSettings.CustomDateFormatString));
			if (r.Contains("{E}"))
				r = r.Replace("{E}", order.BillingAddress != null ? order.BillingAddress.Email : "");
			if (r.Contains("{A}"))
				r = r.Replace("{A}", order.OrderTotal.ToString("N2"));
			if (r.Contains("{T}") && shipment != null)
				r = r.Replace("{T}", shipment.TrackingNumber);
			if (r.Contains("{C}") && shipment != null)
				r = r.Replace("{C}", shipment.AdminComment);

			// Text that is empty after the token replacements falls back to the store URL, so the
			// writer always gets content to encode.
			if (string.IsNullOrEmpty(r))
				r = _webHelper.GetStoreLocation();
			var barcodeBitmap = writer.Write(r);
			// storing barcode image
			string newFileSpec = CommonHelper.MapPath("~/content/images/thumbs/") + string.Format("br_{0}_{1}.jpg", order.Id, shipment != null ? shipment.Id : 0);
			// The JPEG goes to content/images/thumbs as br_<orderId>_<shipmentId or 0>.jpg, so
			// order 15's invoice barcode is br_15_0.jpg. FileMode.Create overwrites an earlier
			// file with the same name, and the bitmap is disposed once it is saved.
			using (var fs = new FileStream(newFileSpec, FileMode.Create, FileAccess.ReadWrite))
			{
				barcodeBitmap.Save(fs, System.Drawing.Imaging.ImageFormat.Jpeg);
			}
			barcodeBitmap.Dispose();
			return newFileSpec;
		}

		/// <summary>
		/// Builds a path inside the same thumbs folder the barcode files are written to.
		/// </summary>
		protected string GetPictureLocalPath(string fileName)
		{
			return Path.Combine(CommonHelper.MapPath("~/content/images/thumbs/"), fileName);
		}

		/// <summary>
		/// Writes one packing-slip PDF for the given shipments, each rendered SlipPrintCopy times
		/// with the Shipment_* templates; null arguments throw ArgumentNullException. Rows come
		/// from the shipment's items with their shipped quantities, and order data is reached
		/// through shipment.Order. The structure mirrors PrintOrdersToPdf, with shipment
		/// placeholders added and some invoice-only ones left out.
		/// </summary>
		public override void PrintPackagingSlipsToPdf(Stream stream, IList<Shipment> shipments, int languageId = 0)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			if (shipments == null)
				throw new ArgumentNullException("shipments");

			// The method-level language comes from languageId; when that id gives no published
			// language, the working language is used. When languageId is 0, each shipment later
			// switches to its own order's customer language.
			var lang = _languageService.GetLanguageById(languageId);
			if (lang == null || !lang.Published)
				lang = _workContext.WorkingLanguage;

			Rectangle orientation = PageSize.A4;
			if (_pdfSettings.LetterPageSizeEnabled)
			{
				orientation = PageSize.LETTER;
			}
			var doc = new Document(orientation);
			var pdfWriter = PdfWriter.GetInstance(doc, stream);
			var pdfFooter = new PdfFooter();
			pdfWriter.PageEvent = pdfFooter;
			//fonts
			var titleFont = GetFont();
			titleFont.SetStyle(Font.BOLD);
			titleFont.Color = BaseColor.BLACK;
			var attributesFont = GetFont();
			var attributesFont2 = GetFont();
			attributesFont2.SetStyle(Font.ITALIC);

			// The copy counter and carry-over rule are the same as in the invoice method, driven
			// by SlipPrintCopy.
			var ordCount = 0;
			var numberOfPagesPerOrder = 1;

			foreach (var shipment in shipments)
			{

				var order = shipment.Order;
				// Settings are loaded for each shipment's order store, through a local variable
				// that shadows the field.
				ISettingService _settingContext = EngineContext.Current.Resolve<ISettingService>();

				HtmlPdfSettings myHtmlpdfSettings = _settingContext.LoadSetting<HtmlPdfSettings>(order.StoreId);

				
				// UseInShipment decides whether the invoice's running header, footer and paging
				// label also appear on slips. When it is off, they are blanked, positions reset to
				// 0 and the paging font size set to 10. The @T markers here resolve with the
				// language in effect before the per-order switch below, which for the first
				// shipment is the method-level language.
				if (myHtmlpdfSettings.UseInShipment)
				{
					string pattern = @"@T\((.*?)\)";
					string myConstHeader = myHtmlpdfSettings.ConstHeader;
					if (string.IsNullOrEmpty(myConstHeader)) myConstHeader = "";

					string myConstFooter = myHtmlpdfSettings.ConstFooter;
					if (string.IsNullOrEmpty(myConstFooter)) myConstFooter = "";
					//set pdf document
					MatchCollection matchesH = Regex.Matches(myConstHeader, pattern);
					foreach (Match match in matchesH)
					{
						myConstHeader = myConstHeader.Replace("@T(" + match.Groups[1].ToString() + ")", _localizationService.GetResource(match.Groups[1].ToString(), lang.Id, true, "", false));

					}
					matchesH = Regex.Matches(myConstFooter, pattern);
					foreach (Match match in matchesH)
					{
						myConstFooter = myConstFooter.Replace("@T(" + match.Groups[1].ToString() + ")", _localizationService.GetResource(match.Groups[1].ToString(), lang.Id, true, "", false));

					}

					pdfWriter.PageEvent = pdfFooter;

					pdfFooter.Header = myConstHeader;
					pdfFooter.Footer = myConstFooter;
					pdfFooter.ShowPagingFooter = myHtmlpdfSettings.ShowPagingFooter;
					pdfFooter.DiacriticalMarks = myHtmlpdfSettings.diacriticalMarks;

					pdfFooter.FooterFloatX = myHtmlpdfSettings.ConstFooterFloatX;
					pdfFooter.FooterFloatY = myHtmlpdfSettings.ConstFooterFloatY;
					pdfFooter.HeaderFloatY = myHtmlpdfSettings.ConstHeaderFloatY;
					pdfFooter.HeaderFloatX = myHtmlpdfSettings.ConstHeaderFloatX;
					pdfFooter.FooterPagingFontSize = myHtmlpdfSettings.FooterPagingFontSize;
					pdfFooter.FooterPagingFloatX = myHtmlpdfSettings.FooterPagingFloatX;
					pdfFooter.FooterPagingFloatY = myHtmlpdfSettings.FooterPagingFloatY;
					pdfFooter.FooterPagingText = _localizationService.GetResource("Plugins.Misc.Pdf.PagingText", lang.Id, true, "", false);

				


				}
				else
				{
					pdfWriter.PageEvent = pdfFooter;
					pdfFooter.Header = "";
					pdfFooter.Footer = "";
					pdfFooter.ShowPagingFooter = false;
					pdfFooter.DiacriticalMarks = myHtmlpdfSettings.diacriticalMarks;

					pdfFooter.FooterFloatX = 0;
					pdfFooter.FooterFloatY = 0;
					pdfFooter.HeaderFloatY = 0;
					pdfFooter.HeaderFloatX = 0;
					pdfFooter.FooterPagingFontSize = 10;
					pdfFooter.FooterPagingFloatX = 0;
					pdfFooter.FooterPagingFloatY = 0;
					pdfFooter.FooterPagingText = "";
				}
				

				// With no explicit language, each shipment uses its order's customer language,
				// falling back to the working language.
				if (languageId == 0)
				{
					
						lang = _languageService.GetLanguageById(order.CustomerLanguageId);
						if (lang == null || !lang.Published)
							lang = _workContext.WorkingLanguage;
					
				}
				// The same per-language key overrides as in the invoice method, including the
				// Shipment_* template parts and the Slip margins used here.
				if (myHtmlpdfSettings.UseLanguage)
				{
					if (myHtmlpdfSettings.UseLanguageWorkContext)
						lang = _workContext.WorkingLanguage;

					string settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Header." + lang.Id.ToString(), "", order.StoreId, false);

					myHtmlpdfSettings.Header = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.HeaderExt." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.HeaderExt = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Description." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Description = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Products." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Products = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Footer." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Footer = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Notes." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Notes = settingKeyEx.ToString();

					bool settingKey = _settingContext.GetSettingByKey<bool>("htmlpdfsettings.DiacriticalMarks." + lang.Id.ToString(), false, order.StoreId, false);
					myHtmlpdfSettings.diacriticalMarks = settingKey;
					settingKey = _settingContext.GetSettingByKey<bool>("htmlpdfsettings.HorizontalOrientation." + lang.Id.ToString(), false, order.StoreId, false);
					myHtmlpdfSettings.HorizontalOrientation = settingKey;
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.CustomDateFormatString." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.CustomDateFormatString = settingKeyEx.ToString();

					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Shipment_Description." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Shipment_Description = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Shipment_Footer." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Shipment_Footer = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Shipment_Header." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Shipment_Header = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Shipment_HeaderExt." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Shipment_HeaderExt = settingKeyEx.ToString();
					settingKeyEx = _settingContext.GetSettingByKey<string>("htmlpdfsettings.Shipment_Products." + lang.Id.ToString(), "", order.StoreId, false);
					myHtmlpdfSettings.Shipment_Products = settingKeyEx.ToString();

					int settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.InvoiceMarginTop." + lang.Id.ToString(), 10, order.StoreId, false);
					myHtmlpdfSettings.InvoiceMarginTop = settingKeyI;
					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.InvoiceMarginRight." + lang.Id.ToString(), 10, order.StoreId, false);
					myHtmlpdfSettings.InvoiceMarginRight = settingKeyI;
					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.InvoiceMarginBottom." + lang.Id.ToString(), 10, order.StoreId, false);
					myHtmlpdfSettings.InvoiceMarginBottom = settingKeyI;
					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.InvoiceMarginLeft." + lang.Id.ToString(), 10, order.StoreId, false);
					myHtmlpdfSettings.InvoiceMarginLeft = settingKeyI;
					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.InvoicePrintCopy." + lang.Id.ToString(), 1, order.StoreId, false);
					myHtmlpdfSettings.InvoicePrintCopy = settingKeyI;

					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.SlipMarginTop." + lang.Id.ToString(), 10, order.StoreId, false);
					myHtmlpdfSettings.SlipMarginTop = settingKeyI;
					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.SlipMarginRight." + lang.Id.ToString(), 10, order.StoreId, false);
					myHtmlpdfSettings.SlipMarginRight = settingKeyI;
					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.SlipMarginBottom." + lang.Id.ToString(), 10, order.StoreId, false);
					myHtmlpdfSettings.SlipMarginBottom = settingKeyI;
					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.SlipMarginLeft." + lang.Id.ToString(), 10, order.StoreId, false);
					myHtmlpdfSettings.SlipMarginLeft = settingKeyI;
					settingKeyI = _settingContext.GetSettingByKey<Int32>("htmlpdfsettings.SlipPrintCopy." + lang.Id.ToString(), 1, order.StoreId, false);
					myHtmlpdfSettings.SlipPrintCopy = settingKeyI;
				}


				// Slip copies and Slip margins drive this document; the Invoice values loaded
				// above are not read here.
				numberOfPagesPerOrder = myHtmlpdfSettings.SlipPrintCopy > 0 ? myHtmlpdfSettings.SlipPrintCopy : numberOfPagesPerOrder;

				doc.SetPageSize(myHtmlpdfSettings.HorizontalOrientation ? orientation.Rotate() : orientation);
				doc.SetMargins(myHtmlpdfSettings.SlipMarginLeft, myHtmlpdfSettings.SlipMarginRight, myHtmlpdfSettings.SlipMarginTop, myHtmlpdfSettings.SlipMarginBottom);

				for (int i = 0; i < numberOfPagesPerOrder; i++)
				{
					if (ordCount == 0)
						doc.Open();
					ordCount++;
					

					// The slip body is Shipment_Header + Shipment_HeaderExt + Shipment_Description
					// + Shipment_Footer; shipment item rows replace {Products}.
					var strHeader = myHtmlpdfSettings.Shipment_Header + myHtmlpdfSettings.Shipment_HeaderExt + myHtmlpdfSettings.Shipment_Description + myHtmlpdfSettings.Shipment_Footer;

					string nopUrl = "src=\"" + _webHelper.GetStoreLocation();
					nopUrl = nopUrl.Replace("https", "http");
					strHeader = strHeader.Replace("src=\"/Content", nopUrl + "Content/");

					// Order-level placeholders mirror the invoice method, but there are no gift
					// card, coupon, discount name, tax-rate, note, card or ...WithoutSuffix values
					// on slips.
					strHeader = strHeader.Replace("{OrderId}", order.Id.ToString());
					strHeader = strHeader.Replace("{CustomOrderNumber}", order.CustomOrderNumber);
					strHeader = strHeader.Replace("{VatNumber}", order.VatNumber);

					var customerVatNumber = order.Customer.GetAttribute<string>("VatNumber");
					strHeader = strHeader.Replace("{CustomerVatNumber}", customerVatNumber);
					var customerFirstName = order.Customer.GetAttribute<string>("FirstName");
					strHeader = strHeader.Replace("{CustomerFirstName}", customerFirstName);
					var customerLastName = order.Customer.GetAttribute<string>("LastName");
					strHeader = strHeader.Replace("{CustomerLastName}", customerLastName);
					var customerGender = order.Customer.GetAttribute<string>("Gender");
					strHeader = strHeader.Replace("{CustomerGender}", customerGender);
					var customerCompanyName = order.Customer.GetAttribute<string>("CompanyName");
					strHeader = strHeader.Replace("{CustomerCompanyName}", customerCompanyName);
					var customerDoB = order.Customer.GetAttribute<string>("DateOfBirth");
					strHeader = strHeader.Replace("{CustomerDateOfBirth}", customerDoB);
					strHeader = strHeader.Replace("{OrderStatusId}", order.OrderStatusId.ToString());
					strHeader = strHeader.Replace("{PaymentStatusId}", order.PaymentStatusId.ToString());
					strHeader = strHeader.Replace("{ShippingStatusId}", order.ShippingStatusId.ToString());
					strHeader = strHeader.Replace("{StoreId}", order.StoreId.ToString());
					strHeader = strHeader.Replace("{LanguageId}", order.CustomerLanguageId.ToString());
					strHeader = strHeader.Replace("{LanguageId}", order.CustomerLanguageId.ToString());
					strHeader = strHeader.Replace("{CustomerTaxDisplayTypeId}", order.CustomerTaxDisplayTypeId.ToString());
					strHeader = strHeader.Replace("{CustomerEmail}", order.Customer.Email);
					strHeader = strHeader.Replace("{Today}", DateTime.Now.ToString(myHtmlpdfSettings.CustomDateFormatString));
					strHeader = strHeader.Replace("{CustomerId}", order.CustomerId.ToString());
					string customerStatus = order.Customer.IsGuest() ? "Guest" : "Registered";
					strHeader = strHeader.Replace("{CustomerStatus}", customerStatus);
					strHeader = strHeader.Replace("{OrderStatus}", order.OrderStatus.GetLocalizedEnum(_localizationService, lang.Id));
					strHeader = strHeader.Replace("{PaymentStatus}", order.PaymentStatus.GetLocalizedEnum(_localizationService, lang.Id));
					strHeader = strHeader.Replace("{ShippingStatus}", order.ShippingStatus.GetLocalizedEnum(_localizationService, lang.Id));
					strHeader = strHeader.Replace("{MaskedCreditCardNumber}", string.IsNullOrEmpty(order.MaskedCreditCardNumber) ? "" : _encryptionService.DecryptText(order.MaskedCreditCardNumber, ""));
					strHeader = strHeader.Replace("{OrderDate}", _dateTimeHelper.ConvertToUserTime(order.CreatedOnUtc, DateTimeKind.Utc).ToString(myHtmlpdfSettings.CustomDateFormatString));
					strHeader = strHeader.Replace("{OrderDate_Year}", _dateTimeHelper.ConvertToUserTime(order.CreatedOnUtc, DateTimeKind.Utc).ToString("yyyy"));
					strHeader = strHeader.Replace("{OrderDate_Month}", _dateTimeHelper.ConvertToUserTime(order.CreatedOnUtc, DateTimeKind.Utc).ToString("MM"));
					strHeader = strHeader.Replace("{OrderDate_Day}", _dateTimeHelper.ConvertToUserTime(order.CreatedOnUtc, DateTimeKind.Utc).ToString("dd"));
					// BillingAddress is again read without a null check, so every shipment's order
					// needs one.
					strHeader = strHeader.Replace("{BillingAddress.Email}", order.BillingAddress.Email);
					strHeader = strHeader.Replace("{BillingAddress.Company}", order.BillingAddress.Company);
					strHeader = strHeader.Replace("{BillingAddress.FirstName}", order.BillingAddress.FirstName);
					strHeader = strHeader.Replace("{BillingAddress.LastName}", order.BillingAddress.LastName);
					strHeader = strHeader.Replace("{BillingAddress.PhoneNumber}", order.BillingAddress.PhoneNumber);
					strHeader = strHeader.Replace("{BillingAddress.FaxNumber}", order.BillingAddress.FaxNumber);
					strHeader = strHeader.Replace("{BillingAddress.Address1}", order.BillingAddress.Address1);
					strHeader = strHeader.Replace("{BillingAddress.Address2}", order.BillingAddress.Address2);
					strHeader = strHeader.Replace("{BillingAddress.City}", order.BillingAddress.City);
					strHeader = strHeader.Replace("{BillingAddress.StateProvince}", order.BillingAddress.StateProvince != null ? order.BillingAddress.StateProvince.GetLocalized(x => x.Name, lang.Id, true) : "");
					strHeader = strHeader.Replace("{BillingAddress.Country}", order.BillingAddress.Country != null ? order.BillingAddress.Country.GetLocalized(x => x.Name, lang.Id, true) : "");
					strHeader = strHeader.Replace("{BillingAddress.ZipPostalCode}", order.BillingAddress.ZipPostalCode);

					var paymentMethod = _paymentService.LoadPaymentMethodBySystemName(order.PaymentMethodSystemName);
					string paymentMethodStr = paymentMethod != null ? paymentMethod.GetLocalizedFriendlyName(_localizationService, lang.Id, true) : order.PaymentMethodSystemName;
					strHeader = strHeader.Replace("{PaymentMethodSystemName}", paymentMethodStr);
					
					// RCTI
					if (strHeader.Contains("{ReverseCharge}"))
					{
						// Slip reverse-charge text is empty by default. It becomes ReverseCharge
						// only when the billing country is subject to VAT and at least one item
						// has equal unit prices including and excluding tax; there is no
						// ReverseCharge2 case.
						var reverseCharge = "";
						if (order.BillingAddress != null)
							if (order.BillingAddress.Country != null)
								if (order.BillingAddress.Country.SubjectToVat)
								{
									if (order.OrderItems.Where(x => x.UnitPriceExclTax == x.UnitPriceInclTax).Count().ToString() != "0")
									{
										reverseCharge = _localizationService.GetResource("HtmlPDFInvoice.ReverseCharge", lang.Id, true, "", false);
									}
								}

						strHeader = strHeader.Replace("{ReverseCharge}", reverseCharge);
					}

					string customValuesS = "";
					if (order.DeserializeCustomValues() != null)
					{
						if (order.DeserializeCustomValues().Count > 0)
						{
							foreach (KeyValuePair<string, object> pair in order.DeserializeCustomValues())
							{
								string retValue = _localizationService.GetResource(pair.Key, lang.Id, true, "", false);
								if (retValue.ToUpper() == pair.Key.ToUpper())
									retValue = pair.Key;

								customValuesS = customValuesS + retValue + ": " + pair.Value + " <br />";
								strHeader = strHeader.Replace("{" + pair.Key + "}", pair.Value.ToString());

							}
							// Drops the last six characters, the "<br />" after the final entry,
							// as in the invoice method.
							customValuesS = customValuesS.Substring(0, customValuesS.Length - 6);
						}
					}
					strHeader = strHeader.Replace("{CustomValues}", customValuesS);

					if (strHeader.Contains("{BarCode}"))
					{
						// The shipment barcode uses the shipment text template and the file name
						// br_<orderId>_<shipmentId>.jpg.
						strHeader = strHeader.Replace("{BarCode}", BarCodeOrderShipment(order, shipment));
					}
					if (order.ShippingAddress != null)
					{
						strHeader = strHeader.Replace("{ShippingAddress.Email}", order.ShippingAddress.Email);
						strHeader = strHeader.Replace("{ShippingAddress.Company}", order.ShippingAddress.Company);
						strHeader = strHeader.Replace("{ShippingAddress.FirstName}", order.ShippingAddress.FirstName);
						strHeader = strHeader.Replace("{ShippingAddress.LastName}", order.ShippingAddress.LastName);
						strHeader = strHeader.Replace("{ShippingAddress.PhoneNumber}", order.ShippingAddress.PhoneNumber);
						strHeader = strHeader.Replace("{ShippingAddress.FaxNumber}", order.ShippingAddress.FaxNumber);
						strHeader = strHeader.Replace("{ShippingAddress.Address1}", order.ShippingAddress.Address1);
						strHeader = strHeader.Replace("{ShippingAddress.Address2}", order.ShippingAddress.Address2);
						strHeader = strHeader.Replace("{ShippingAddress.City}", order.ShippingAddress.City);
						strHeader = strHeader.Replace("{ShippingAddress.StateProvince}", order.ShippingAddress.StateProvince != null ? order.ShippingAddress.StateProvince.GetLocalized(x => x.Name, lang.Id, true) : "");
						strHeader = strHeader.Replace("{ShippingAddress.ZipPostalCode}", order.ShippingAddress.ZipPostalCode);
						strHeader = strHeader.Replace("{ShippingAddress.Country}", order.ShippingAddress.Country != null ? order.ShippingAddress.Country.GetLocalized(x => x.Name, lang.Id, true) : "");
					}
					else
					{
						strHeader = strHeader.Replace("{ShippingAddress.Email}", "");
						strHeader = strHeader.Replace("{ShippingAddress.Company}", "");
						strHeader = strHeader.Replace("{ShippingAddress.FirstName}", "");
						strHeader = strHeader.Replace("{ShippingAddress.LastName}", "");
						strHeader = strHeader.Replace("{ShippingAddress.PhoneNumber}", "");
						strHeader = strHeader.Replace("{ShippingAddress.FaxNumber}", "");
						strHeader = strHeader.Replace("{ShippingAddress.Address1}", "");
						strHeader = strHeader.Replace("{ShippingAddress.Address2}", "");
						strHeader = strHeader.Replace("{ShippingAddress.City}", "");
						strHeader = strHeader.Replace("{ShippingAddress.StateProvince}", "");
						strHeader = strHeader.Replace("{ShippingAddress.ZipPostalCode}", "");
						strHeader = strHeader.Replace("{ShippingAddress.Country}", "");
					}
					// The shipping method and pickup placeholders follow the same fill-or-clear
					// rules as the invoice.
					strHeader = strHeader.Replace("{ShippingMethod}", order.ShippingMethod);
					if (order.PickupAddress != null)
					{
						strHeader = strHeader.Replace("{PickupAddress.Address1}", order.PickupAddress.Address1);
						strHeader = strHeader.Replace("{PickupAddress.Address2}", order.PickupAddress.Address2);
						strHeader = strHeader.Replace("{PickupAddress.City}", order.PickupAddress.City);
						strHeader = strHeader.Replace("{PickupAddress.Company}", order.PickupAddress.Company);
						strHeader = strHeader.Replace("{PickupAddress.Email}", order.PickupAddress.Email);
						strHeader = strHeader.Replace("{PickupAddress.ZipPostalCode}", order.PickupAddress.ZipPostalCode);
						strHeader = strHeader.Replace("{PickupAddress.Country}", order.PickupAddress.Country.Name);
					}
					else
					{
						strHeader = strHeader.Replace("{PickupAddress.Address1}", "");
						strHeader = strHeader.Replace("{PickupAddress.Address2}", "");
						strHeader = strHeader.Replace("{PickupAddress.City}", "");
						strHeader = strHeader.Replace("{PickupAddress.Company}", "");
						strHeader = strHeader.Replace("{PickupAddress.Email}", "");
						strHeader = strHeader.Replace("{PickupAddress.ZipPostalCode}", "");
						strHeader = strHeader.Replace("{PickupAddress.Country}", "");
					}





					// Order totals are converted into customer currency the same way as on the
					// invoice, but only the FormatPrice form is offered.
					decimal orderSubtotalInclTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderSubtotalInclTax, order.CurrencyRate);
					strHeader = strHeader.Replace("{OrderSubtotalInclTax}", _priceFormatter.FormatPrice(orderSubtotalInclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, true));

					decimal orderSubtotalExclTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderSubtotalExclTax, order.CurrencyRate);
					strHeader = strHeader.Replace("{OrderSubtotalExclTax}", _priceFormatter.FormatPrice(orderSubtotalExclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, false));

					decimal orderSubTotalDiscountExclTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderSubTotalDiscountExclTax, order.CurrencyRate);
					strHeader = strHeader.Replace("{OrderSubTotalDiscountExclTax}", _priceFormatter.FormatPrice(-orderSubTotalDiscountExclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, false));

					decimal orderSubTotalDiscountInclTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderSubTotalDiscountInclTax, order.CurrencyRate);
					strHeader = strHeader.Replace("{OrderSubTotalDiscountIncTax}", _priceFormatter.FormatPrice(-orderSubTotalDiscountInclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, true));

					decimal orderDiscountInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderDiscount, order.CurrencyRate);
					strHeader = strHeader.Replace("{OrderDiscount}", _priceFormatter.FormatPrice(-orderDiscountInCustomerCurrency, true, order.CustomerCurrencyCode, false, lang));

					decimal orderShippingInclTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderShippingInclTax, order.CurrencyRate);
					strHeader = strHeader.Replace("{OrderShippingInclTax}", _priceFormatter.FormatShippingPrice(orderShippingInclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, true));

					decimal orderShippingExclTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderShippingExclTax, order.CurrencyRate);
					strHeader = strHeader.Replace("{OrderShippingExclTax}", _priceFormatter.FormatShippingPrice(orderShippingExclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, false));

					decimal paymentMethodAdditionalFeeInclTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.PaymentMethodAdditionalFeeInclTax, order.CurrencyRate);
					strHeader = strHeader.Replace("{PaymentMethodAdditionalFeeInclTax}", _priceFormatter.FormatPaymentMethodAdditionalFee(paymentMethodAdditionalFeeInclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, true));

					decimal paymentMethodAdditionalFeeExclTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.PaymentMethodAdditionalFeeExclTax, order.CurrencyRate);
					strHeader = strHeader.Replace("{PaymentMethodAdditionalFeeExclTax}", _priceFormatter.FormatPaymentMethodAdditionalFee(paymentMethodAdditionalFeeExclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, false));

					decimal orderTaxInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderTax, order.CurrencyRate);
					strHeader = strHeader.Replace("{OrderTax}", _priceFormatter.FormatPrice(orderTaxInCustomerCurrency, true, order.CustomerCurrencyCode, false, lang));

					decimal orderTotalInCustomerCurrency = _currencyService.ConvertCurrency(order.OrderTotal, order.CurrencyRate);
					strHeader = strHeader.Replace("{OrderTotal}", _priceFormatter.FormatPrice(orderTotalInCustomerCurrency, true, order.CustomerCurrencyCode, false, lang));

					decimal orderNetInCustomerCurrency = orderTotalInCustomerCurrency - orderTaxInCustomerCurrency;
					strHeader = strHeader.Replace("{OrderNet}", _priceFormatter.FormatPrice(orderNetInCustomerCurrency, true, order.CustomerCurrencyCode, false, lang));

					// Base weight and dimension names label the weight and size placeholders; a
					// measure that cannot be found gives an empty label.
					var weight = _measureService.GetMeasureWeightById(_measureSettings.BaseWeightId);
					var baseWeight = weight != null ? weight.Name : "";
					var dimension = _measureService.GetMeasureDimensionById(_measureSettings.BaseDimensionId);
					var baseDimension = dimension != null ? dimension.Name : "";

					// {ShipmentCreateDate} and the ...Utc variants are formatted without time-zone
					// conversion. {ShipmentShippedDate} and {ShipmentDeliveryDate} are converted
					// to user time and show a NotYet resource when unset. Total weight prints with
					// two decimals and the base unit, so 2.5 with a unit named kg gives "2.50
					// [kg]".
					strHeader = strHeader.Replace("{ShipmentTrackingNumber}", string.IsNullOrEmpty(shipment.TrackingNumber) ? "" : shipment.TrackingNumber);
					strHeader = strHeader.Replace("{ShipmentAdminComment}", string.IsNullOrEmpty(shipment.AdminComment) ? "" : shipment.AdminComment);
					strHeader = strHeader.Replace("{ShipmentId}", shipment.Id.ToString());
					strHeader = strHeader.Replace("{ShipmentCreateDate}", shipment.CreatedOnUtc.ToString(myHtmlpdfSettings.CustomDateFormatString));
					strHeader = strHeader.Replace("{ShipmentTotalWeight}", shipment.TotalWeight.HasValue ? string.Format("{0:F2} [{1}]", shipment.TotalWeight.Value, baseWeight) : "");
					strHeader = strHeader.Replace("{ShipmentShippedDate}", (!shipment.ShippedDateUtc.HasValue) ? _localizationService.GetResource("Admin.Orders.Shipments.ShippedDate.NotYet") : _dateTimeHelper.ConvertToUserTime(shipment.ShippedDateUtc.Value, DateTimeKind.Utc).ToString(myHtmlpdfSettings.CustomDateFormatString));
					strHeader = strHeader.Replace("{ShipmentShippedDateUtc}", (!shipment.ShippedDateUtc.HasValue) ? "" : shipment.ShippedDateUtc.Value.ToString(myHtmlpdfSettings.CustomDateFormatString));
					strHeader = strHeader.Replace("{ShipmentDeliveryDate}", (!shipment.DeliveryDateUtc.HasValue) ? _localizationService.GetResource("Admin.Orders.Shipments.DeliveryDate.NotYet") : _dateTimeHelper.ConvertToUserTime(shipment.DeliveryDateUtc.Value, DateTimeKind.Utc).ToString(myHtmlpdfSettings.CustomDateFormatString));
					strHeader = strHeader.Replace("{ShipmentDeliveryDateUtc}", (!shipment.DeliveryDateUtc.HasValue) ? "" : shipment.DeliveryDateUtc.Value.ToString(myHtmlpdfSettings.CustomDateFormatString));


					// An empty body is replaced by a short message so the parser gets some
					// content.
					if (string.IsNullOrEmpty(strHeader))
						strHeader = "Empty document!";

					// Orders not picked up in store need a shipping address. Without one, the
					// whole call stops with a NopException naming the order id, even though
					// earlier copies were already written into the document.
					if (!order.PickUpInStore)
					{
						if (order.ShippingAddress == null)
							throw new NopException(string.Format("Shipping is required, but address is not available. Order ID = {0}", order.Id));
					}

					

					string productsS = "";

					// One row per shipment item, with the order item reloaded by id; an id that
					// finds nothing produces no row.
					foreach (var si in shipment.ShipmentItems)
					{
						var orderItem = _orderService.GetOrderItemById(si.OrderItemId);
						if (orderItem == null)
							continue;
						string strProducts = myHtmlpdfSettings.Shipment_Products;

						var product = orderItem.Product;
						string pName = product.GetLocalized(x => x.Name, lang.Id, true);
						// {AttributeDescription} and {rentalInfo} are filled when there is a value
						// and then cleared, so slip rows never show these raw tokens.
						if (!string.IsNullOrEmpty(orderItem.AttributeDescription))
						{
							strProducts = strProducts.Replace("{AttributeDescription}", orderItem.AttributeDescription);
						}
						strProducts = strProducts.Replace("{AttributeDescription}", "");

						//Rental
						if (orderItem.Product.IsRental)
						{
							var rentalStartDate = orderItem.RentalStartDateUtc.HasValue ? orderItem.RentalStartDateUtc.Value.ToString(myHtmlpdfSettings.CustomDateFormatString) : "";
							var rentalEndDate = orderItem.RentalEndDateUtc.HasValue ? orderItem.RentalEndDateUtc.Value.ToString(myHtmlpdfSettings.CustomDateFormatString) : "";

							string rentalInfo = string.Format(_localizationService.GetResource("Order.Rental.FormattedDate"), rentalStartDate, rentalEndDate);
							strProducts = strProducts.Replace("{rentalInfo}", rentalInfo);
						}
						strProducts = strProducts.Replace("{rentalInfo}", "");

						string skuA = product.FormatSku(orderItem.AttributesXml, _productAttributeParser);
						strProducts = strProducts.Replace("{AttributeSku}", skuA);

						strProducts = strProducts.Replace("{SKU}", product.Sku);
						strProducts = strProducts.Replace("{AdminComment}", product.AdminComment);

						strProducts = strProducts.Replace("{ProductName}", pName);
						strProducts = strProducts.Replace("{Mpn}", product.ManufacturerPartNumber);
						strProducts = strProducts.Replace("{EAN}", product.Gtin);



						decimal unitPriceInclTaxInCustomerCurrency = _currencyService.ConvertCurrency(orderItem.UnitPriceInclTax, order.CurrencyRate);
						strProducts = strProducts.Replace("{UnitPriceInclTax}", _priceFormatter.FormatPrice(unitPriceInclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, true));


						decimal unitPriceExclTaxInCustomerCurrency = _currencyService.ConvertCurrency(orderItem.UnitPriceExclTax, order.CurrencyRate);
						strProducts = strProducts.Replace("{UnitPriceExclTax}", _priceFormatter.FormatPrice(unitPriceExclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, false));


						decimal priceInclTaxInCustomerCurrency = _currencyService.ConvertCurrency(orderItem.PriceInclTax, order.CurrencyRate);
						strProducts = strProducts.Replace("{PriceInclTax}", _priceFormatter.FormatPrice(priceInclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, true));


						decimal priceExclTaxInCustomerCurrency = _currencyService.ConvertCurrency(orderItem.PriceExclTax, order.CurrencyRate);
						strProducts = strProducts.Replace("{PriceExclTax}", _priceFormatter.FormatPrice(priceExclTaxInCustomerCurrency, true, order.CustomerCurrencyCode, lang, false));


						strProducts = strProducts.Replace("{Quantity}", orderItem.Quantity.ToString());
						// {Quantity} is the ordered amount and {ShipmentQuantity} the amount in
						// this shipment. Item weight uses the base weight unit, or a single space
						// when unset. Dimensions print as length x width x height with two
						// decimals, so 10, 5, 2 with a unit named inch give "10.00 x 5.00 x 2.00
						// [inch]".
						strProducts = strProducts.Replace("{ShipmentQuantity}", si.Quantity.ToString());
						strProducts = strProducts.Replace("{ShipmentItemWeight}", orderItem.ItemWeight.HasValue ? string.Format("{0:F2} [{1}]", orderItem.ItemWeight.Value, baseWeight) : " ");
						strProducts = strProducts.Replace("{ShipmentItemDimensions}", string.Format("{0:F2} x {1:F2} x {2:F2} [{3}]", orderItem.Product.Length, orderItem.Product.Width, orderItem.Product.Height, baseDimension));

						// The picture placeholder works as in invoice rows: the first product
						// picture or the default entity picture, at PictureSize.
						if (strProducts.IndexOf("{ProductPicture}") >= 0)
						{
							string pathPicture = "";
							var picture = _pictureService.GetPicturesByProductId(product.Id, 1).FirstOrDefault();
							if (picture != null)
                                pathPicture = _pictureService.GetPictureUrl(picture, myHtmlpdfSettings.PictureSize, true);
							else
                                pathPicture = _pictureService.GetDefaultPictureUrl(myHtmlpdfSettings.PictureSize, PictureType.Entity);
							pathPicture = pathPicture.Replace("https", "http");
							strProducts = strProducts.Replace("{ProductPicture}", pathPicture);
						}
						// {Vat} and {VatAmount} follow the invoice rules; slip rows have no
						// {UnitVatAmount} or ...WithoutSuffix variants.
						if (orderItem.UnitPriceExclTax > decimal.Zero)
						{
							var vat = Math.Round((((orderItem.UnitPriceInclTax - orderItem.UnitPriceExclTax) / orderItem.UnitPriceExclTax) * 100), 2).ToString();
							strProducts = strProducts.Replace("{Vat}", vat);
						}
						strProducts = strProducts.Replace("{Vat}", "");
						decimal vatAmountInCustomerCurrency = Math.Round(_currencyService.ConvertCurrency(orderItem.PriceInclTax - orderItem.PriceExclTax, order.CurrencyRate),2);
						strProducts = strProducts.Replace("{VatAmount}", _priceFormatter.FormatPrice(vatAmountInCustomerCurrency, true, order.CustomerCurrencyCode, lang, false));
						productsS += strProducts;
					}
					
					// Rows are inserted after the order-level replacements, so those replacements
					// do not touch them.
					strHeader = strHeader.Replace("{Products}", productsS);

					strHeader = strHeader.Replace("{CheckoutAttributeDescription}", order.CheckoutAttributeDescription);

					// Reward points are shown as on the invoice, but leftover reward placeholders
					// are cleared to empty text rather than turned into line breaks. Existing
					// "<p>&nbsp;</p>" markup still becomes "<br/>".
					if (order.RedeemedRewardPointsEntry != null)
					{
						strHeader = strHeader.Replace("{RewardPoints}", string.Format(_localizationService.GetResource("PDFInvoice.RewardPoints", lang.Id, true, "", false), -order.RedeemedRewardPointsEntry.Points));
						strHeader = strHeader.Replace("{RewardPointsAmount}", _priceFormatter.FormatPrice(-_currencyService.ConvertCurrency(order.RedeemedRewardPointsEntry.UsedAmount, order.CurrencyRate), true, order.CustomerCurrencyCode, false, lang));
					}

					strHeader = strHeader.Replace("{RewardPoints}", "");
					strHeader = strHeader.Replace("{RewardPointsAmount}", "");
					
					strHeader = strHeader.Replace("<p>&nbsp;</p>", "<br/>");
					strHeader = strHeader + "<br/> TRIAL VERSION peldera - TRIAL VERSION peldera - TRIAL VERSION peldera - TRIAL VERSION peldera - TRIAL VERSION peldera";

					//fill-in customer custom attributes
					var customerAttributesXmlAttribute = (_genericAttributeService.GetAttributesForEntity(order.CustomerId, "Customer")
						.Where(x => x.Key == "CustomCustomerAttributes")).FirstOrDefault();
					// Customer attributes fill {htmlPDF.<AttributeName>} as on the invoice. Here
					// the clearing of unfilled attribute placeholders runs before the @T pass, the
					// opposite order from the invoice.
					var customerAttributes = _customerAttributeService.GetAllCustomerAttributes();
					if (customerAttributesXmlAttribute != null)
					{
						var attributes = _customerAttributeParser.ParseCustomerAttributes(customerAttributesXmlAttribute.Value);
						foreach (var customerAttribute in attributes)
						{
							if (customerAttribute.AttributeControlType == AttributeControlType.TextBox || customerAttribute.AttributeControlType == AttributeControlType.MultilineTextbox)
							{
								var values = _customerAttributeParser.ParseValues(customerAttributesXmlAttribute.Value, customerAttribute.Id);
								string valuesText = string.Join(string.Empty, values.ToArray());
								strHeader = strHeader.Replace("{htmlPDF." + customerAttribute.Name + "}", valuesText);
							}
							if (customerAttribute.AttributeControlType == AttributeControlType.Checkboxes || customerAttribute.AttributeControlType == AttributeControlType.DropdownList || customerAttribute.AttributeControlType == AttributeControlType.RadioList)
							{
								var values = _customerAttributeParser.ParseValues(customerAttributesXmlAttribute.Value, customerAttribute.Id);
								string valuesText = "";
								foreach (var value in values)
								{
									valuesText = valuesText + " " + customerAttribute.CustomerAttributeValues.Where(x => x.Id == Convert.ToInt32(value)).FirstOrDefault().Name;
								}
								strHeader = strHeader.Replace("{htmlPDF." + customerAttribute.Name + "}", valuesText);
							}
						}
					}
					foreach (var customerAttribute in customerAttributes)
					{
						strHeader = strHeader.Replace("{htmlPDF." + customerAttribute.Name + "}", "");
					}


					//fill in resource string
					string pattern = @"@T\((.*?)\)";
					// @T(key) markers anywhere in the final slip, including rows, resolve with the
					// chosen language.
					MatchCollection matchesH = Regex.Matches(strHeader, pattern);
					foreach (Match match in matchesH)
					{
						strHeader = strHeader.Replace("@T(" + match.Groups[1].ToString() + ")", _localizationService.GetResource(match.Groups[1].ToString(), lang.Id, true, "", false));

					}
					// Parsing and its error fallback match the invoice method.
					List<IElement> htmlarraylist = null;
					try
					{
						TextReader sr = new StringReader(strHeader);
						htmlarraylist = HTMLWorker.ParseToList(sr, null);
					}
					catch (Exception ex)
					{
						string strEx = "<b>Error occurred: <br/> Library iTextSharp could not process from HTML to PDF. Probably used HTML Tags are not possible to process. Please change code HTML </b>";
						strEx = strEx + "<br />" + ex.Message + ex.Source;
						htmlarraylist = HTMLWorker.ParseToList(new StringReader(strEx), null);
					}
					for (int k = 0; k < htmlarraylist.Count; k++)
					{
						if (myHtmlpdfSettings.diacriticalMarks == true)
						{
							// Replaces each chunk font with a fresh GetFont() font, keeping the
							// parsed style, size and colour. Table cells and one nested table
							// level are handled below, as on the invoice.
							for (int j = 0; j <= (htmlarraylist[k].Chunks.Count - 1); j++)
							{

								Font xf = this.GetFont();
								var xo = htmlarraylist[k].Chunks[j].Font;
								xf.SetStyle(xo.Style);
								xf.Size = xo.Size;
								xf.Color = xo.Color;
								if (xo.Color != null)
									xf.SetColor(xo.Color.R, xo.Color.G, xo.Color.B);

								htmlarraylist[k].Chunks[j].Font = xf;
							}
							if (htmlarraylist[k] is PdfPTable)
							{
								PdfPTable vT = (PdfPTable)htmlarraylist[k];
								foreach (PdfPRow pdfPRow in vT.Rows)
								{
									PdfPCell[] cells = pdfPRow.GetCells();
									foreach (PdfPCell cell in cells)
									{
										if (cell != null)
										{
											if (cell.Phrase != null)
											{
												Font xf = this.GetFont();
												var xo = cell.Phrase.Font;
												xf.SetStyle(xo.Style);
												xf.Size = xo.Size;
												xf.Color = xo.Color;
												if (xo.Color != null)
													xf.SetColor(xo.Color.R, xo.Color.G, xo.Color.B);

												cell.Phrase.Font = xf;
											}

											if (cell.CompositeElements != null)
											{
												foreach (IElement xv in cell.CompositeElements)
												{
													for (int j = 0; j <= (xv.Chunks.Count - 1); j++)
													{
														Font xf = this.GetFont();
														var xo = xv.Chunks[j].Font;
														xf.SetStyle(xo.Style);
														xf.Size = xo.Size;
														xf.Color = xo.Color;
														if (xo.Color != null)
															xf.SetColor(xo.Color.R, xo.Color.G, xo.Color.B);

														xv.Chunks[j].Font = xf;
													}
													if (xv is PdfPTable)
													{
														PdfPTable innerTable = (PdfPTable)xv;
														foreach (PdfPRow innerRow in innerTable.Rows)
														{
															PdfPCell[] innerCells = innerRow.GetCells();
															foreach (PdfPCell innerCell in innerCells)
															{
																if (innerCell != null)
																{
																	if (innerCell.Phrase != null)
																	{
																		Font xf = this.GetFont();
																		var xo = innerCell.Phrase.Font;
																		xf.SetStyle(xo.Style);
																		xf.Size = xo.Size;
																		xf.Color = xo.Color;
																		if (xo.Color != null)
																			xf.SetColor(xo.Color.R, xo.Color.G, xo.Color.B);
																		innerCell.Phrase.Font = xf;
																	}
																	foreach (IElement xe in innerCell.CompositeElements)
																	{
																		for (int l = 0; l <= (xe.Chunks.Count - 1); l++)
																		{
																			Font xf = this.GetFont();
																			var xo = xe.Chunks[l].Font;
																			xf.SetStyle(xo.Style);
																			xf.Size = xo.Size;
																			xf.Color = xo.Color;
																			if (xo.Color != null)
																				xf.SetColor(xo.Color.R, xo.Color.G, xo.Color.B);

																			xe.Chunks[l].Font = xf;
																		}
																	}
																}
															}
														}
													} // end xv
												} // end foreach
											} // end cell.CompositeElements
										} // end if cell

									} // end foreach cell

								}
							} //end htmlarray
						} // end myHtmlpdfSettings.diacriticalMarks == true

						// The right-to-left pass over all top-level tables repeats on each element
						// pass, as in the invoice method.
						if (myHtmlpdfSettings.UseDirectionRtl == true)
						{
							foreach (var element in htmlarraylist)
							{
								if (element is PdfPTable)
								{
									PrintTable(element as PdfPTable);
									PdfPTable vT = (PdfPTable)element;
									vT.RunDirection = PdfWriter.RUN_DIRECTION_RTL;
									vT.DefaultCell.NoWrap = false;
									foreach (PdfPRow pdfPRow in vT.Rows)
									{
										foreach (PdfPCell cell in pdfPRow.GetCells())
										{
											if (cell == null)
												continue;
											cell.RunDirection = PdfWriter.RUN_DIRECTION_RTL;
											cell.NoWrap = false;
											if (cell.CompositeElements != null)
											{
												foreach (IElement xv in cell.CompositeElements)
												{
													SetRunDirectionRtl(xv);
												}
											}
										}
									}
								}
							}
						}
						// Adds the adjusted element to the current page.
						doc.Add(htmlarraylist[k]);

					}

					// Page break after each copy, so every copy and shipment starts on a new page
					// with the Slip size and margins.
					doc.NewPage();
				}
				
				
			}
			// A single close after all shipments finishes the PDF.
			doc.Close();
		}
	}
}
