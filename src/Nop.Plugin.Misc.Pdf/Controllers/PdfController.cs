/*
 * Admin actions of the PDF plugin: a settings page editing HtmlPdfSettings per store scope and
 * optionally per language, an order widget, a string-resource installer and one download joining
 * invoices and packaging slips. Loading and saving pair each ConfigurationModel property with the
 * HtmlPdfSettings property of the same name through reflection, so a field present in both classes
 * takes the general path with no further code. A LanguageFields field edited with a valid language
 * chosen is kept instead under its own per-language key, for the stores LanguageStoreIds gives.
 * Every action first checks Plugin.Authenticate and answers 401 when it fails; ConfigureMenu only
 * delegates to Configure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Nop.Core;
using Nop.Core.Plugins;
using Nop.Plugin.Misc.Pdf.Models;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Stores;
using Nop.Web.Framework.Controllers;

namespace Nop.Plugin.Misc.Pdf.Controllers
{
    public class PdfController : BasePluginController
    {
        private const string ConfigureView = "~/Plugins/Misc.PDF/Views/Configure.cshtml";

        /// <summary>
        /// The fields HtmlPdfService reads per language, under the keys htmlpdfsettings.[Field].[languageId]
        /// </summary>
        private static readonly string[] LanguageFields = { "Header", "HeaderExt", "Description", "Products", "Footer", "Notes",
            "DiacriticalMarks", "HorizontalOrientation", "CustomDateFormatString", "Shipment_Header", "Shipment_HeaderExt",
            "Shipment_Description", "Shipment_Products", "Shipment_Footer", "InvoiceMarginTop", "InvoiceMarginRight",
            "InvoiceMarginBottom", "InvoiceMarginLeft", "InvoicePrintCopy", "SlipMarginTop", "SlipMarginRight",
            "SlipMarginBottom", "SlipMarginLeft", "SlipPrintCopy" };

        private readonly ISettingService _settingService;
        private readonly IStoreService _storeService;
        private readonly IWorkContext _workContext;
        private readonly ILanguageService _languageService;
        private readonly IOrderService _orderService;
        private readonly IPdfService _pdfService;

        public PdfController(ISettingService settingService, IStoreService storeService, IWorkContext workContext,
            ILanguageService languageService, IOrderService orderService, IPdfService pdfService)
        {
            this._settingService = settingService;
            this._storeService = storeService;
            this._workContext = workContext;
            this._languageService = languageService;
            this._orderService = orderService;
            this._pdfService = pdfService;
        }

        /// <summary>
        /// Looked up on each use; InstallStringResources keeps one instance for both its calls.
        /// </summary>
        private PdfPlugin Plugin
        {
            get { return new PluginFinder().GetPluginDescriptorBySystemName("Misc.PDF", LoadPluginsMode.All).Instance<PdfPlugin>(); }
        }

        /// <summary>
        /// The model's fields kept in HtmlPdfSettings, each with its settings property
        /// </summary>
        private static IEnumerable<KeyValuePair<PropertyInfo, PropertyInfo>> SettingFields()
        {
            foreach (var property in typeof(ConfigurationModel).GetProperties())
            {
                // Matching ignores case, so model Header pairs with settings header; model
                // properties without a settings partner are never loaded or saved here.
                var settingProperty = typeof(HtmlPdfSettings).GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (settingProperty != null)
                    yield return new KeyValuePair<PropertyInfo, PropertyInfo>(property, settingProperty);
            }
        }

        private int GetLanguageId(string language)
        {
            int languageId;
            // Null, non-numeric or unknown ids give 0, e.g. "abc", or "99" with no language 99; 0
            // means the shared values are edited.
            return int.TryParse(language, out languageId) && _languageService.GetLanguageById(languageId) != null ? languageId : 0;
        }

        /// <summary>
        /// The stores a language's values are kept for: HtmlPdfService reads them for the order's store only
        /// </summary>
        private IEnumerable<int> LanguageStoreIds(int storeScope)
        {
            // All stores (0) writes store 0 and every store, e.g. stores 1 and 2 give 0, 1, 2, so
            // a read for any order's store finds the value; a chosen store is written alone.
            return storeScope > 0 ? new[] { storeScope } : new[] { 0 }.Concat(_storeService.GetAllStores().Select(s => s.Id));
        }

        private ConfigurationModel PrepareModel(string language)
        {
            var storeScope = this.GetActiveStoreScopeConfiguration(_storeService, _workContext);
            var languageId = GetLanguageId(language);
            var settings = _settingService.LoadSetting<HtmlPdfSettings>(storeScope);
            // Language is echoed only when valid, so an unknown choice shows the shared values
            // with none selected.
            var model = new ConfigurationModel { ActiveStoreScopeConfiguration = storeScope, Language = languageId > 0 ? language : null };
            foreach (var field in SettingFields())
            {
                var value = field.Value.GetValue(settings, null);
                // Per-language keys start with lower-case htmlpdfsettings and end with the
                // language id, e.g. htmlpdfsettings.Header.2, and are read for the current store
                // scope only; when absent the shared value stays.
                var languageSetting = languageId > 0 && LanguageFields.Contains(field.Key.Name)
                    ? _settingService.GetSetting("htmlpdfsettings." + field.Key.Name + "." + languageId, storeScope) : null;
                if (languageSetting != null)
                    value = TypeDescriptor.GetConverter(field.Key.PropertyType).ConvertFromInvariantString(languageSetting.Value);
                field.Key.SetValue(model, value, null);
                var overrideForStore = typeof(ConfigurationModel).GetProperty(field.Key.Name + "_OverrideForStore");
                // The checkbox shows whether the chosen store has its own value under the shared
                // key; with all stores (0) the flags keep their defaults.
                if (storeScope > 0 && overrideForStore != null)
                    overrideForStore.SetValue(model, _settingService.GetSetting("HtmlPdfSettings." + field.Value.Name, storeScope) != null, null);
            }
            // The option value is the id GetLanguageId parses back on the next request.
            foreach (var lang in _languageService.GetAllLanguages(true))
                model.AvailableLanguage.Add(new SelectListItem { Text = lang.Name, Value = lang.Id.ToString(), Selected = lang.Id == languageId });
            return model;
        }

        public ActionResult Configure(string language)
        {
            if (!Plugin.Authenticate())
                return new HttpUnauthorizedResult();

            return View(ConfigureView, PrepareModel(language));
        }

        public ActionResult ConfigureMenu(string language)
        {
            return Configure(language);
        }

        [HttpPost]
        public ActionResult Configure(ConfigurationModel model)
        {
            if (!Plugin.Authenticate())
                return new HttpUnauthorizedResult();

            var storeScope = this.GetActiveStoreScopeConfiguration(_storeService, _workContext);
            var languageId = GetLanguageId(model.Language);
            foreach (var field in SettingFields())
            {
                var value = field.Key.GetValue(model, null);
                // A language edit writes only the per-language key and skips the override
                // handling, leaving the shared value as it is.
                if (languageId > 0 && LanguageFields.Contains(field.Key.Name))
                {
                    foreach (var storeId in LanguageStoreIds(storeScope))
                        _settingService.SetSetting("htmlpdfsettings." + field.Key.Name + "." + languageId, value, storeId);
                    continue;
                }
                var key = "HtmlPdfSettings." + field.Value.Name;
                var overrideForStore = typeof(ConfigurationModel).GetProperty(field.Key.Name + "_OverrideForStore");
                // Written when editing all stores, when the field has no override flag, or when
                // its flag is ticked; otherwise the store's own value is deleted so the store no
                // longer has one of its own.
                if (storeScope == 0 || overrideForStore == null || (bool)overrideForStore.GetValue(model, null))
                    _settingService.SetSetting(key, value, storeScope);
                else
                {
                    var setting = _settingService.GetSetting(key, storeScope);
                    if (setting != null)
                        _settingService.DeleteSetting(setting);
                }
            }

            // Rebuilt from storage, not from the posted model, so the page shows what was saved.
            return View(ConfigureView, PrepareModel(model.Language));
        }

        public ActionResult InstallStringResources()
        {
            var plugin = Plugin;
            if (!plugin.Authenticate())
                return new HttpUnauthorizedResult();

            plugin.InstallStringResources();
            return View(ConfigureView, PrepareModel(null));
        }

        public ActionResult OrderList(string widgetZone, int? additionalData = null)
        {
            if (!Plugin.Authenticate())
                return new HttpUnauthorizedResult();

            // Only the PdfPluginOrderEdit zone carries an order id; any other zone, or a missing
            // id, gives 0.
            var model = new PdfOrderModel { OrderId = widgetZone == "PdfPluginOrderEdit" ? additionalData.GetValueOrDefault() : 0 };
            return PartialView("~/Plugins/Misc.PDF/Views/OrderList.cshtml", model);
        }

        public ActionResult PrintPackagingSlipsInvoicesToPdf(string selectedIds)
        {
            if (!Plugin.Authenticate())
                return new HttpUnauthorizedResult();

            // Each entry is trimmed and parsed, with unparsable ones as 0, e.g. "12, 15,x" gives
            // 12, 15, 0; null gives a single 0.
            var ids = (selectedIds ?? "").Split(',').Select(x => { int id; return int.TryParse(x.Trim(), out id) ? id : 0; }).ToArray();
            var orders = _orderService.GetOrdersByIds(ids);
            if (orders.Count == 0)
                return new HttpStatusCodeResult(400, "No order found for: " + selectedIds);

            var parts = new List<byte[]>();
            using (var stream = new MemoryStream())
            {
                _pdfService.PrintOrdersToPdf(stream, orders);
                parts.Add(stream.ToArray());
            }
            // With no shipments in any order the slip part is left out and the file holds only
            // invoices.
            var shipments = orders.SelectMany(o => o.Shipments).ToList();
            if (shipments.Count > 0)
                using (var stream = new MemoryStream())
                {
                    _pdfService.PrintPackagingSlipsToPdf(stream, shipments);
                    parts.Add(stream.ToArray());
                }

            using (var output = new MemoryStream())
            {
                var doc = new Document();
                // PdfCopy appends each part's pages in turn, so all invoices come before all
                // packaging slips; iTextSharp numbers pages from 1.
                var copy = new PdfCopy(doc, output);
                doc.Open();
                foreach (var part in parts)
                {
                    var reader = new PdfReader(part);
                    for (int i = 1; i <= reader.NumberOfPages; i++)
                        copy.AddPage(copy.GetImportedPage(reader, i));
                    reader.Close();
                }
                // Closing the document finishes the PDF and by default closes output too, which is
                // why ToArray, still valid on a closed MemoryStream, comes after it.
                doc.Close();
                return File(output.ToArray(), "application/pdf", "invoices_packagingslips.pdf");
            }
        }
    }
}
