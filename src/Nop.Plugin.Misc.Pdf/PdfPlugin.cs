/*
 * Registers a nopCommerce plugin that produces PDF invoices and packaging slips, and wires it into
 * the admin area. Installation first writes the English locale resources, then saves a default
 * HtmlPdfSettings object. That object holds the HTML templates, margins, copy counts, paging and
 * barcode options. The templates mix @T(key) placeholders, which name the installed resources,
 * with {Token} placeholders for order and shipment data. At runtime the host asks this class for
 * its widget zones and their route, the admin menu entries, the configuration route and an access
 * check. All of these point at a controller named "Pdf".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Routing;
using Nop.Core.Domain.Customers;
using Nop.Core.Plugins;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Tasks;
using Nop.Web.Framework.Menu;
using Nop.Core;


namespace Nop.Plugin.Misc.Pdf
{
    /// <summary>
    /// Takes part in nopCommerce as a misc plugin, an admin menu plugin and a widget plugin at
    /// once, so the platform calls its install, menu, widget and configuration members separately.
    /// </summary>
    public class PdfPlugin : BasePlugin, IMiscPlugin, IAdminMenuPlugin, IWidgetPlugin
    {
        /// <summary>
        /// Settings instance supplied by the container; Install builds and saves its own fresh
        /// HtmlPdfSettings instead of writing through this one.
        /// </summary>
        private readonly HtmlPdfSettings _htmlpdfSettings;
        private readonly ISettingService _settingService;
        private readonly ILocalizationService _localizationService;
        private readonly IWorkContext _workContext;
        private readonly IPermissionService _permissionService;

        /// <summary>
        /// Every dependency comes from the container and is stored unchanged; nothing is resolved
        /// lazily, so all five must be registered for the plugin to be built.
        /// </summary>
        public PdfPlugin(HtmlPdfSettings htmlpdfSettings, ISettingService settingService, ILocalizationService localizationService, IWorkContext workContext, IPermissionService permissionService)
        {
            this._htmlpdfSettings = htmlpdfSettings;
            this._settingService = settingService;
            this._localizationService = localizationService;
            this._workContext = workContext;
            this._permissionService = permissionService;
        }
        
        /// <summary>
        /// Public so it can be called apart from Install. Each key is written with an add-or-update
        /// call, so running it again resets these keys to the English texts below.
        /// </summary>
        public void InstallStringResources()
        {
            // Keys with the HtmlPDFInvoice / htmlpdfinvoice prefix supply the labels the templates
            // print through @T(...). For example @T(HtmlPDFInvoice.OrderId) in the default header
            // matches "htmlpdfinvoice.orderid" here, differing only in letter case.
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.PdfPlugin", "Configuration");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.PdfPlugin.hint", "PDF Plugin Configuration");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.Company", "Company");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.billinginformation", "Billing information");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.orderdate", "Date");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.orderid", "Order ID");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.ordertotal", "Total");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.vatnumber", "VAT Number");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.paymentmethod", "Payment method");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.productname", "Product name");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.productprice", "Price");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.productquantity", "Qty");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.producttotal", "Total");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.shipping", "Shipping");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.shippinginformation", "Shipping information");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.shippingmethod", "Shipping method");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.sku", "SKU");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.sub-total", "Sub-total");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.tax", "Tax");
            // Keys under Plugins.Misc.Pdf come in pairs, a label and a ".hint" key that repeats
            // the same text. The "(max 2000 characters)" wording describes the template fields the
            // configuration form edits.
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.Header", "Header (max 2000 characters)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.Header.hint", "Header (max 2000 characters)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.HeaderExt", "Header ext");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.HeaderExt.hint", "Header ext");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.Description", "Description (max 2000 characters)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.Description.hint", "Description (max 2000 characters)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.Products", "Product Line(max 2000 characters)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.Products.hint", "Product Line(max 2000 characters)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.Footer", "Footer (max 2000 characters)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.Footer.hint", "Footer (max 2000 characters)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.Notes", "Order notes");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.Notes.hint", "Order notes");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.DiacriticalMarks", "My language has diacritical marks");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.DiacriticalMarks.hint", "My language has diacritical marks");
            // Ten free-text slots for shop-specific sentences. Only myText1 is used by the default
            // footers; the rest start as the literal "-empty-" until an admin edits them.
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.myText1", "Thank you for your purchase!");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.myText2", "-empty-");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.myText3", "-empty-");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.myText4", "-empty-");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.myText5", "-empty-");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.myText6", "-empty-");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.myText7", "-empty-");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.myText8", "-empty-");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.myText9", "-empty-");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.myText10", "-empty-");
            // Section titles for the configuration page, one per invoice template and one per
            // packaging-slip template.
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.Info", "Info");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.Header", "Invoice Header");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.Description", "Invoice Description");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.Products", "Invoice Products");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.Notes", "Invoice Notes");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.Footer", "Invoice Footer");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.ShipmentHeader", "Packaging slip header");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.ShipmentDescription", "Packaging slip desc.");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.ShipmentProducts", "Packaging slip products");
            this.AddOrUpdatePluginLocaleResource("htmlpdfinvoice.ShipmentFooter", "Packaging slip footer");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.HorizontalOrientation", "Horizontal Orientation");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.HorizontalOrientation.hint", "Horizontal Orientation");
            // Labels for shipment data printed on the packaging slip; the default Shipment_*
            // templates refer to these through @T(...).
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.ShipmentId", "Shipment Id");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.ShipmentCreateDate", "Create date shipment");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.ShipmentShippedDate", "Date shipped");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.ShipmentDeliveredDate", "Date delivered");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.ShipmentTotalWeight", "Total wight");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.ShipmentTrackingNumber", "Tracking number");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.ShipmentAdminComments", "Admin comments");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.ShipmentItemWeight", "Item weight");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.ShipmentItemDimensions", "Item dimensions");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.ShipmentQuantityShipped", "Qty shipped");


            // Label for the date format setting, plus a ".link" key whose value is a reference
            // address rather than display text.
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.CustomDateFormatString", "Custom date format string");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.CustomDateFormatString.link", "https://msdn.microsoft.com/en-us/library/8kb3ddd4(v=vs.110).aspx");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.CustomDateFormatString.hint", "Custom date format string");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ShipmentFooter", "Packaging slip footer (max 2000 characters)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ShipmentFooter.hint", "Packaging slip footer (max 2000 characters)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ShipmentProducts", "Packaging slip products (max 2000 characters)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ShipmentProducts.hint", "Packaging slip products (max 2000 characters)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ShipmentDescription", "Packaging slip description (max 2000 characters)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ShipmentDescription.hint", "Packaging slip description (max 2000 characters)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ShipmentHeaderExt", "Packaging slip hearder ext. (max 2000 characters)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ShipmentHeaderExt.hint", "Packaging slip hearder ext. (max 2000 characters)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ShipmentHeader", "Packaging slip hearder (max 2000 characters)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ShipmentHeader.hint", "Packaging slip hearder (max 2000 characters)");
            
            // Margin labels: only Top carries the "PdfInvoice:" prefix, and Right, Bottom and Left
            // are bare words. The four therefore read as one group when shown side by side.
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.InvoiceMarginTop", "PdfInvoice: Margin Top");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.InvoiceMarginRight", "Right");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.InvoiceMarginBottom", "Bottom");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.InvoiceMarginLeft", "Left");
            // Label for the setting that says how many copies of each invoice are printed; Install
            // defaults it to 1.
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.InvoicePrintCopy", "PdfInvoice - copy");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.InvoicePrintCopy.hint", "PdfInvoice - copy");

            // Same label layout as the invoice margins, for the packaging-slip margins and copy
            // count.
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.SlipMarginTop", "Pdf Packaging slip: Margin Top");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.SlipMarginRight", "Right");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.SlipMarginBottom", "Bottom");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.SlipMarginLeft", "Left");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.SlipPrintCopy", "Pdf Packaging slip - copy");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.SlipPrintCopy.hint", "Pdf Packaging slip - copy");

            // Labels for the resource-install action, right-to-left text direction and product
            // picture size.
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.InstallStringResources", "Install String Resources");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.UseDirectionRtl", "Use Direction Rtl");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.UseDirectionRtl.hint", "Use Direction Rtl");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.PictureSize", "Picture size for product");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.PictureSize.hint", "Picture size for product");

            // Constant header and footer texts; the hint added further down states that tokens are
            // not replaced in them but translations are.
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ConstHeader", "Constant header value");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ConstHeader.hint", "Constant header value");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ConstFooter", "Constant footer value");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ConstFooter.hint", "Constant footer value");

            // Position labels for the constant footer; the default settings place it at X 10 and Y
            // 30.
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ConstFooterFloatX", "Footer xPos");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ConstFooterFloatX.hint", "Footer xPos");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ConstFooterFloatY", "Footer yPos");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ConstFooterFloatY.hint", "Footer yPos");

            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ConstHeaderFloatX", "Header xPos");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ConstHeaderFloatX.hint", "Header xPos");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ConstHeaderFloatY", "Header yPos");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ConstHeaderFloatY.hint", "Header yPos");

            // Paging footer labels. The X position is described as measured from the right side,
            // so larger values move the page number further left.
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ShowPagingFooter", "Show paging on footer");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ShowPagingFooter.hint", "Show paging on footer");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.FooterPagingFontSize", "Paging font size");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.FooterPagingFontSize.hint", "Paging font size");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.FooterPagingFloatX", "Paging xPos (from right side)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.FooterPagingFloatX.hint", "Paging xPos (from right side)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.FooterPagingFloatY", "Paging yPos");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.FooterPagingFloatY.hint", "Paging yPos");

            // Composite format string: {0} receives the current page number and the text ends at
            // "of", so the total page count is expected to follow it.
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.PagingText", "Page {0} of");

            // Heading and hint for the constant header/footer section of the configuration page.
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ContantHeaderFooter", "Header/Footer");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.ContantHeaderFooter.hint", "In this section you can't use any token - It does not appear. Translations are supported.");

            // Button captions for the two widget zones returned by GetWidgetZones: bulk printing
            // from the order list and printing from a single order's edit page.
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.PrintButtonOrderList", "Print Invoices and PackingSlip (selected)");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.PrintButtonOrderEdit", "PDF Invoice and PackingSlips");

            // Barcode text labels exist separately for orders and shipments, with a flag for
            // whether the barcode also goes on the shipping PDF.
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.BarCodeTextOrder", "Barcode text");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.BarCodeTextOrder.hint", "Barcode text");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.BarCodeTextShipment", "Barcode text");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.BarCodeTextShipment.hint", "Barcode text");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.UseInShipment", "Use in the shipping pdf");
            this.AddOrUpdatePluginLocaleResource("Plugins.Misc.Pdf.UseInShipment.hint", "Use in the shipping pdf");

            // TaxRate takes a single rate in {0}, TaxRates takes a name and value pair in {0} and
            // {1}; the next three keys are fixed VAT notices for the reverse-charge cases.
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.TaxRate", "Rate {0}");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.TaxRates", "{0} : {1}");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.NoReverseCharge", "VAT charged: no reverse charge");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.ReverseCharge", "Reverse charge: VAT to be accounted for by the recipient");
            this.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.ReverseCharge2", "Export outside the EU: exempt from VAT");
            
        }
        
        /// <summary>
        /// Order matters: resources are written first, then settings are saved, then the base class
        /// install runs last.
        /// </summary>
        public override void Install()
        {
            // Writes the label texts before the templates are saved, so the @T(...) placeholders
            // in the templates below have resources to name.
            InstallStringResources();

            // A new object rather than the injected one, so every property not set below keeps its
            // type default when saved.
            var settings = new HtmlPdfSettings();
            // Invoice header: company block, a logo image, then order id, status, date, payment
            // method and shipping method. {OrderId}-style tokens are data fields, and @T(...)
            // names resources such as HtmlPDFInvoice.PaymentMethod.
            settings.Header = "<table width=\"100%\"><tbody><tr><td style=\"text-align: left;\"><h3><strong>My Company Name</strong></h3><span style=\"font-family: verdana, geneva; font-size: 12pt;\">My Address,</span><br /><span style=\"font-family: verdana, geneva; font-size: 12pt;\">Street 1, 0090 PostCode</span><br /><span style=\"font-family: verdana, geneva; font-size:12pt;\">USA</span></td><td style=\"text-align: right;\" align=\"right\" width=\"50%\"><p><img style=\"float: right;\" src=\"http://vendor.example/Themes/default/Content/images/logo.png\" alt=\"\" width=\"176\" height=\"53\" /></p><p>&nbsp;</p><p>&nbsp;</p></td></tr></tbody></table><p>&nbsp;</p><p>&nbsp;</p><table width=\"100%\"><tbody><tr><td width=\"50%\"><h2><strong>@T(HtmlPDFInvoice.OrderId):</strong> &nbsp;{OrderId} ({OrderStatus})</h2></td><td style=\"text-align: right;\" width=\"50%\"><h3><strong>@T(HtmlPDFInvoice.OrderDate):</strong> &nbsp;{OrderDate}&nbsp;</h3></td></tr><tr><td width=\"50%\"><span style=\"font-family: verdana, geneva; font-size: 10pt;\"><strong>@T(HtmlPDFInvoice.PaymentMethod):</strong> {PaymentMethodSystemName} ({PaymentStatus})</span></td><td width=\"50%\"><span style=\"font-family: verdana, geneva; font-size: 10pt;\">&nbsp;</span></td></tr><tr><td width=\"50%\"><span style=\"font-family: verdana, geneva; font-size: 10pt;\"><strong>@T(HtmlPDFInvoice.ShippingMethod)</strong>:&nbsp;{ShippingMethod} ({ShippingStatus})</span></td><td width=\"50%\"><span style=\"font-family: verdana, geneva; font-size: 10pt;\">&nbsp;</span></td></tr></tbody></table><p>&nbsp;</p>";
            // Invoice body: billing and shipping address tables, a column-heading row, then
            // {Products}, {CheckoutAttributeDescription} and {Notes} slots. These are where the
            // per-line and per-note templates below get inserted.
            settings.Description = "<table border=\"1\" width=\"100%\"><tbody><tr><td width=\"50%\"><strong>@T(HtmlPDFInvoice.BillingInformation):<br /></strong>{BillingAddress.Company}<br />{BillingAddress.FirstName}&nbsp;{BillingAddress.LastName}<br />{BillingAddress.Address1}&nbsp;{BillingAddress.Address2}<br />{BillingAddress.ZipPostalCode}&nbsp;{BillingAddress.City}<br />{BillingAddress.StateProvince} <br />{BillingAddress.Country}<strong><br /></strong></td><td width=\"50%\"><strong>@T(HtmlPDFInvoice.ShippingInformation):</strong><br />{ShippingAddress.Company}<br />{ShippingAddress.FirstName}&nbsp;{ShippingAddress.LastName}<br />{ShippingAddress.Address1}&nbsp;{ShippingAddress.Address2}<br />{ShippingAddress.ZipPostalCode}&nbsp;{ShippingAddress.City}<br />{ShippingAddress.StateProvince}&nbsp;<br />{ShippingAddress.Country}&nbsp;</td></tr></tbody></table><p>&nbsp;</p><p>&nbsp;</p><table border=\"1\" width=\"100%\"><tbody><tr><td width=\"55%\"><p><em><strong>@T(HtmlPDFInvoice.ProductName)</strong></em><br /><em><strong>@T(HtmlPDFInvoice.SKU)</strong></em></p></td><td style=\"text-align: right;\" width=\"15%\"><em><strong>@T(HtmlPDFInvoice.ProductPrice)&nbsp;</strong></em></td><td style=\"text-align: center;\" width=\"10%\"><em><strong>@T(HtmlPDFInvoice.ProductQuantity)</strong></em></td><td style=\"text-align: center;\" width=\"20%\"><em><strong>@T(HtmlPDFInvoice.ProductTotal)</strong></em></td></tr></tbody></table><p>{Products}</p><p style=\"text-align: right;\">{CheckoutAttributeDescription}</p><p>{Notes}</p>";
            // One instance of this table per order line fills {Products}. Its column widths
            // 55/15/10/20 match the heading row in Description, so the columns line up.
            settings.Products = "<table border=\"1\" width=\"100%\"><tbody><tr><td width=\"55%\"><em>{ProductName} {AttributeDescription}</em><br /><em>{SKU}</em></td><td style=\"text-align: right;\" width=\"15%\">{UnitPriceInclTax}</td><td style=\"text-align: center;\" width=\"10%\">{Quantity}</td><td style=\"text-align: right;\" width=\"20%\"><strong>{PriceInclTax}</strong></td></tr></tbody></table>";
            // Repeated per order note to fill the {Notes} slot, showing date and text side by
            // side.
            settings.Notes = "<table border=\"1\" width=\"80%\"><tbody><tr><td width=\"40%\">{NoteDate}</td><td width=\"60%\">{Note}</td></tr></tbody></table>";
            // Totals block with subtotal, shipping, tax and total, all taken from order tokens,
            // followed by the myText1 line.
            settings.Footer = "<p>&nbsp;</p><p style=\"text-align: center;\">______________________________________________________________________________</p><table width=\"40%\" align=\"right\"><tbody><tr><td style=\"text-align: right;\"><em><strong>@T(HtmlPDFInvoice.Sub-Total)&nbsp;</strong></em></td><td style=\"text-align: right;\"><em><strong>{OrderSubtotalInclTax}&nbsp;</strong></em></td></tr><tr><td style=\"text-align: right;\"><em><strong>@T(HtmlPDFInvoice.Shipping)</strong></em></td><td style=\"text-align: right;\"><em><strong>{OrderShippingInclTax}</strong></em></td></tr><tr><td style=\"text-align: right;\"><em><strong>@T(HtmlPDFInvoice.Tax)</strong></em></td><td style=\"text-align: right;\"><em><strong>{OrderTax}</strong></em></td></tr><tr><td style=\"text-align: right;\"><em><strong>@T(HtmlPDFInvoice.OrderTotal)</strong></em></td><td style=\"text-align: right;\"><em><strong>{OrderTotal}</strong></em></td></tr></tbody></table><p>&nbsp;</p><p>&nbsp;</p><p style=\"text-align: center;\">______________________________________________________________________________</p><p style=\"text-align: center;\">@T(HtmlPDFInvoice.myText1)</p>";
            // Portrait is the default page orientation.
            settings.HorizontalOrientation = false;
            // Used as a .NET custom date format: four-digit year, two-digit month and two-digit
            // day, separated by hyphens and zero-padded.
            settings.CustomDateFormatString = "yyyy-MM-dd";

            // Packaging-slip header: same company block as the invoice, but with shipment id,
            // creation date, tracking number and shipped date next to the order id and order date.
            settings.Shipment_Header = "<table width=\"100%\"><tbody><tr><td><h3>My Company Name</h3>My Address,<br />Street 1, 0090 PostCode<br />USA</td><td align=\"right\" width=\"50%\"><p><img src=\"http://vendor.example/Themes/default/Content/images/logo.png\" alt=\"\" width=\"176\" height=\"53\" /></p><p>&nbsp;</p><p>&nbsp;</p></td></tr></tbody></table><p>&nbsp;</p><table width=\"100%\"><tbody><tr><td width=\"50%\"><h2><strong>@T(HtmlPDFInvoice.ShipmentId):</strong>&nbsp;&nbsp;{ShipmentId}&nbsp;</h2></td><td width=\"50%\"><h3><strong>@T(HtmlPDFInvoice.ShipmentCreateDate):</strong>&nbsp;&nbsp;{ShipmentCreateDate}&nbsp;</h3></td></tr><tr><td width=\"50%\"><strong>@T(HtmlPDFInvoice.ShipmentTrackingNumber):</strong>&nbsp;{ShipmentTrackingNumber}&nbsp;</td><td  width=\"50%\"><strong>@T(HtmlPDFInvoice.OrderId):&nbsp;</strong>{OrderId}</td></tr><tr><td  width=\"50%\"><strong>@T(HtmlPDFInvoice.ShipmentShippedDate)</strong>:&nbsp;{ShipmentShippedDate}</td><td  width=\"50%\"><strong>@T(HtmlPDFInvoice.OrderDate):&nbsp;</strong>{OrderDate}</td></tr></tbody></table><p>&nbsp;</p>";
            // Set explicitly to empty, so the extension header adds nothing by default.
            settings.Shipment_HeaderExt = "";
            // Slip body mirrors the invoice Description but has no prices. Its headings are
            // product name, quantity shipped, item weight and item dimensions, and it also has a
            // {Products} slot.
            settings.Shipment_Description = "<table border=\"1\" width=\"100%\"><tbody><tr><td width=\"50%\"><strong>@T(HtmlPDFInvoice.BillingInformation):<br /></strong>{BillingAddress.Company}<br />{BillingAddress.FirstName}&nbsp;{BillingAddress.LastName}<br />{BillingAddress.Address1}&nbsp;{BillingAddress.Address2}<br />{BillingAddress.ZipPostalCode}&nbsp;{BillingAddress.City}<br />{BillingAddress.StateProvince}&nbsp;<br />{BillingAddress.Country}<strong><br /></strong></td><td width=\"50%\"><strong>@T(HtmlPDFInvoice.ShippingInformation):</strong><br />{ShippingAddress.Company}<br />{ShippingAddress.FirstName}&nbsp;{ShippingAddress.LastName}<br />{ShippingAddress.Address1}&nbsp;{ShippingAddress.Address2}<br />{ShippingAddress.ZipPostalCode}&nbsp;{ShippingAddress.City}<br />{ShippingAddress.StateProvince}&nbsp;<br />{ShippingAddress.Country}&nbsp;</td></tr></tbody></table><p>&nbsp;</p><p>&nbsp;</p><table border=\"1\" width=\"100%\"><tbody><tr><td width=\"55%\"><p><em><strong>@T(HtmlPDFInvoice.ProductName)</strong></em></p></td><td width=\"15%\"><em><strong><em><strong>@T(HtmlPDFInvoice.ShipmentQuantityShipped)</strong></em></strong></em></td><td width=\"10%\"><em><strong>@T(HtmlPDFInvoice.ShipmentItemWeight)</strong></em></td><td width=\"20%\"><em><strong>@T(HtmlPDFInvoice.ShipmentItemDimensions)</strong></em></td></tr></tbody></table><p>{Products}</p>";
            // Per-item row for the slip, with 55/15/10/20 widths matching the slip's heading row.
            settings.Shipment_Products = "<table border=\"1\" width=\"100%\"><tbody><tr><td width=\"55%\"><p><em>{ProductName} </em></p><p><em>{AttributeDescription}</em><br /><em>{SKU}</em></p></td><td width=\"15%\">{ShipmentQuantity}</td><td width=\"10%\">{ShipmentItemWeight}</td><td width=\"20%\">{ShipmentItemDimensions}</td></tr></tbody></table>";
            // Slip footer: the shipment admin comment, total weight and the same myText1 closing
            // line as the invoice.
            settings.Shipment_Footer = "<p style=\"text-align: center;\">&nbsp;{ShipmentAdminComment}</p><p style=\"text-align: center;\">_____________________________________________________________________________</p><p style=\"text-align:center;\"><em><strong>@T(HtmlPDFInvoice.ShipmentTotalWeight):</strong></em> <em><strong>{ShipmentTotalWeight}&nbsp;</strong></em></p><p>&nbsp;</p><p style=\"text-align: center;\">______________________________________________________________________________</p><p style=\"text-align: center;\">@T(HtmlPDFInvoice.myText1)</p>";

            // Invoice margins are all 10; the units are whatever the rendering code applies to
            // these integers.
            settings.InvoiceMarginBottom = 10;
            settings.InvoiceMarginLeft = 10;
            settings.InvoiceMarginRight = 10;
            settings.InvoiceMarginTop = 10;
            // One copy of each invoice per print by default.
            settings.InvoicePrintCopy = 1;

            // Packaging-slip margins and copy count use the same defaults as the invoice.
            settings.SlipMarginBottom = 10;
            settings.SlipMarginLeft = 10;
            settings.SlipMarginRight = 10;
            settings.SlipMarginTop = 10;
            settings.SlipPrintCopy = 1;

            // Default product picture size of 20, as set through the PictureSize setting.
            settings.PictureSize = 20;

            // Paging text at font size 8, placed 60 from the right and 10 vertically;
            // ShowPagingFooter below starts it switched off.
            settings.FooterPagingFontSize = 8;
            settings.FooterPagingFloatX = 60;
            settings.FooterPagingFloatY = 10;

            // Constant footer position defaults; there is no default text, so the footer stays
            // empty until configured.
            settings.ConstFooterFloatX = 10;
            settings.ConstFooterFloatY = 30;
            settings.ShowPagingFooter = false;

            // Constant header position defaults, with no default text either.
            settings.ConstHeaderFloatX = 10;
            settings.ConstHeaderFloatY = 10;

            // The barcode format is kept as the integer value of a ZXing BarcodeFormat enum
            // member, here QR code.
            settings.BarCodeFormat = (int)ZXing.BarcodeFormat.QR_CODE;

            // Saves every property of the settings object, including the unset ones at their
            // defaults.
            _settingService.SaveSetting(settings);

            // The base install runs only after resources and settings are in place.
            base.Install();
        }

        /// <summary>
        /// Only the base uninstall runs; the resources and settings written by Install are not
        /// removed here.
        /// </summary>
        public override void Uninstall()
        {
            base.Uninstall();
        }

        /// <summary>
        /// The two zone names the plugin renders into; hosting views must render widgets under
        /// exactly these names for the print buttons to appear.
        /// </summary>
        public IList<string> GetWidgetZones()
        {
            return new List<string> { "PdfPluginOrderList", "PdfPluginOrderEdit" };
        }

        /// <summary>
        /// Both zones resolve to the same Pdf/OrderList action. The zone name goes along as the
        /// "widgetZone" route value, so that action must branch on it to tell the list page from
        /// the edit page.
        /// </summary>
        public void GetDisplayWidgetRoute(string widgetZone, out string actionName, out string controllerName, out RouteValueDictionary routeValues)
        {
            controllerName = "Pdf";
            actionName = "OrderList";
            // "Namespaces" narrows controller lookup to the plugin's controllers, and a null
            // "area" keeps the route from inheriting the admin area of the page that renders the
            // widget.
            routeValues = new RouteValueDictionary()
            {
                {"Namespaces", "Nop.Plugin.Misc.Pdf.Controllers"},
                {"area", null},
                { "widgetZone", widgetZone }
            };
        }

        /// <summary>
        /// Access check for the plugin: administrators pass immediately, and anyone else needs the
        /// ManagePlugins permission.
        /// </summary>
        public bool Authenticate()
        {
            Customer customer = _workContext.CurrentCustomer;

            // The admin shortcut skips the permission service entirely for administrators.
            if (customer.IsAdmin())
                return true;

            // For non-admins the result is simply the ManagePlugins authorization, with false
            // returned on denial.
            if (!_permissionService.Authorize(StandardPermissionProvider.ManagePlugins))
                return false;

            return true;
        }

        /// <summary>
        /// Adds the plugin's entries to the admin menu under a shared parent node that is found by
        /// system name or created.
        /// </summary>
        public void ManageSiteMap(SiteMapNode rootNode)
        {
            // The parent node is looked up by system name, so other plugins using the same name
            // share one menu group instead of each creating their own.
            var pluginNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "peldera");
            if (pluginNode == null)
            {
                // When no parent exists it is created with an icon and visible flag, but without a
                // controller or action, so it only acts as a group heading.
                rootNode.ChildNodes.Add(new SiteMapNode
                {
                    SystemName = "peldera",
                    Title = "Vendor",
                    Visible = true,
                    IconClass = "fa-plug",
                });
                // Finds the just-added parent again, which makes pluginNode non-null for the final
                // Add below.
                pluginNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "peldera");
            }

            // Intermediate group node for this plugin; it has no SystemName or route and only
            // holds the configuration link.
            var menuItem = new SiteMapNode()
            {
                Title = "Pdf plugin",
                Visible = true,
                IconClass = "fa-file-pdf-o",
            };

            // The link title comes from the "HtmlPDFInvoice.PdfPlugin" resource, which
            // InstallStringResources sets to "Configuration". It targets Pdf/Configure with a null
            // area so it resolves outside the admin area.
            menuItem.ChildNodes.Add(new SiteMapNode()
            {
                Title = _localizationService.GetResource("HtmlPDFInvoice.PdfPlugin"),
                ControllerName = "Pdf",
                ActionName = "Configure",
                Visible = true,
                SystemName = "PdfPlugin",
                RouteValues = new RouteValueDictionary() { { "area", null } }
            });

            // The parent lookup avoids duplicate groups, but a new "Pdf plugin" item is appended
            // on every call, so calling this twice on the same root adds two items.
            pluginNode.ChildNodes.Add(menuItem);
        }

        /// <summary>
        /// Route the plugin list's configure link follows. It goes to Pdf/ConfigureMenu, a
        /// different action from the Configure action used by the menu link above.
        /// </summary>
        public void GetConfigurationRoute(out string actionName, out string controllerName, out RouteValueDictionary routeValues)
        {
            actionName = "ConfigureMenu";
            controllerName = "Pdf";
            routeValues = new RouteValueDictionary() { { "Namespaces", "Nop.Plugin.Misc.PDF.Controllers" }, { "area", null } };
        }


    }
}
