// nopCommerce 3.90 stand-in: Nop.Services - the services the plugin calls, working on the in-memory MemoryDatabase.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Data;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Core.Plugins;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Stores;
using Nop.Services.Configuration;

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Setting GetSetting(string key, int storeId = 0, bool loadSharedValueIfNotFound = false);
        T GetSettingByKey<T>(string key, T defaultValue = default(T), int storeId = 0, bool loadSharedValueIfNotFound = false);
        void SetSetting<T>(string key, T value, int storeId = 0, bool clearCache = true);
        void DeleteSetting(Setting setting);
        T LoadSetting<T>(int storeId = 0) where T : ISettings, new();
        void SaveSetting<T>(T settings, int storeId = 0) where T : ISettings, new();
    }

    /// <summary>Settings under "typename.property" keys, per store (0: all stores); keys are case-insensitive</summary>
    public class SettingService : ISettingService
    {
        private readonly MemoryDatabase _database;

        public SettingService(MemoryDatabase database)
        {
            this._database = database;
        }

        public Setting GetSetting(string key, int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            // A null key throws here; nopCommerce returns null for an empty key, and
            // GetSettingByKey then gives the default.
            key = key.Trim();
            var setting = _database.Settings.FirstOrDefault(s => s.StoreId == storeId && key.Equals(s.Name, StringComparison.OrdinalIgnoreCase));
            if (setting == null && storeId > 0 && loadSharedValueIfNotFound)
                setting = _database.Settings.FirstOrDefault(s => s.StoreId == 0 && key.Equals(s.Name, StringComparison.OrdinalIgnoreCase));
            return setting;
        }

        public T GetSettingByKey<T>(string key, T defaultValue = default(T), int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            var setting = GetSetting(key, storeId, loadSharedValueIfNotFound);
            return setting == null ? defaultValue : (T)CommonHelper.To(setting.Value, typeof(T));
        }

        public void SetSetting<T>(string key, T value, int storeId = 0, bool clearCache = true)
        {
            // clearCache is ignored because this stub keeps no settings cache; nopCommerce clears
            // its cache only when the flag is true.
            SetSetting(key, TypeDescriptor.GetConverter(value == null ? typeof(T) : value.GetType()).ConvertToInvariantString(value), storeId);
        }

        private void SetSetting(string key, string value, int storeId)
        {
            var setting = GetSetting(key, storeId);
            if (setting == null)
                _database.Settings.Add(new Setting { Name = key.Trim().ToLowerInvariant(), Value = value, StoreId = storeId });
            else
                setting.Value = value;
        }

        public void DeleteSetting(Setting setting)
        {
            _database.Settings.Remove(setting);
        }

        public T LoadSetting<T>(int storeId = 0) where T : ISettings, new()
        {
            var settings = new T();
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                var setting = GetSetting(typeof(T).Name + "." + property.Name, storeId, true);
                var converter = TypeDescriptor.GetConverter(property.PropertyType);
                if (setting != null && converter.IsValid(setting.Value))
                    property.SetValue(settings, converter.ConvertFromInvariantString(setting.Value), null);
            }
            return settings;
        }

        public void SaveSetting<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
                SetSetting(typeof(T).Name + "." + property.Name,
                    TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(property.GetValue(settings, null)), storeId);
        }
    }
}

namespace Nop.Services.Localization
{
    public interface ILanguageService
    {
        Language GetLanguageById(int languageId);
        IList<Language> GetAllLanguages(bool showHidden = false);
    }

    public class LanguageService : ILanguageService
    {
        private readonly MemoryDatabase _database;

        public LanguageService(MemoryDatabase database)
        {
            this._database = database;
        }

        public Language GetLanguageById(int languageId)
        {
            return _database.Languages.FirstOrDefault(l => l.Id == languageId);
        }

        public IList<Language> GetAllLanguages(bool showHidden = false)
        {
            return _database.Languages.Where(l => showHidden || l.Published).OrderBy(l => l.DisplayOrder).ToList();
        }
    }

    public interface ILocalizationService
    {
        string GetResource(string resourceKey);
        string GetResource(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false);
        LocaleStringResource GetLocaleStringResourceByName(string resourceName, int languageId, bool logIfNotFound = true);
        void InsertLocaleStringResource(LocaleStringResource localeStringResource);
    }

    /// <summary>String resources per language; names are case-insensitive</summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly MemoryDatabase _database;
        private readonly IWorkContext _workContext;

        public LocalizationService(MemoryDatabase database, IWorkContext workContext)
        {
            this._database = database;
            this._workContext = workContext;
        }

        public string GetResource(string resourceKey)
        {
            return GetResource(resourceKey, _workContext.WorkingLanguage.Id);
        }

        public string GetResource(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "", bool returnEmptyIfNotFound = false)
        {
            // logIfNotFound has no effect in this stub: a missing resource is never logged, while
            // nopCommerce writes a warning when it is true.
            var resource = GetLocaleStringResourceByName(resourceKey, languageId, logIfNotFound);
            if (resource != null)
                return resource.ResourceValue;
            if (!string.IsNullOrEmpty(defaultValue))
                return defaultValue;
            return returnEmptyIfNotFound ? "" : resourceKey;
        }

        public LocaleStringResource GetLocaleStringResourceByName(string resourceName, int languageId, bool logIfNotFound = true)
        {
            return _database.LocaleStringResources.FirstOrDefault(r => r.LanguageId == languageId
                && r.ResourceName.Equals(resourceName.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public void InsertLocaleStringResource(LocaleStringResource localeStringResource)
        {
            _database.LocaleStringResources.Add(localeStringResource);
        }
    }

    public static class LocalizationExtensions
    {
        public static void AddOrUpdatePluginLocaleResource(this BasePlugin plugin, string resourceName, string resourceValue, string languageCulture = null)
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            foreach (var language in EngineContext.Current.Resolve<ILanguageService>().GetAllLanguages(true)
                .Where(l => languageCulture == null || l.LanguageCulture == languageCulture))
            {
                var resource = localizationService.GetLocaleStringResourceByName(resourceName, language.Id, false);
                if (resource == null)
                    localizationService.InsertLocaleStringResource(new LocaleStringResource { LanguageId = language.Id, ResourceName = resourceName, ResourceValue = resourceValue });
                else
                    resource.ResourceValue = resourceValue;
            }
        }

        /// <summary>The resource "Enums.{type}.{value}", else the value's name in words</summary>
        public static string GetLocalizedEnum<T>(this T enumValue, ILocalizationService localizationService, int languageId) where T : struct
        {
            var result = localizationService.GetResource("Enums." + typeof(T) + "." + enumValue, languageId, false, "", true);
            // The stub only puts a space where a lowercase letter meets a capital, so
            // "PaymentPending" gives "Payment Pending" but "ABTest" stays whole; nopCommerce puts
            // a space before every capital but the first, giving "A B Test".
            return string.IsNullOrEmpty(result) ? Regex.Replace(enumValue.ToString(), "([a-z])([A-Z])", "$1 $2") : result;
        }

        /// <summary>The entity's property in that language where one is stored, else its own value</summary>
        public static string GetLocalized<T>(this T entity, Expression<Func<T, string>> keySelector, int languageId, bool returnDefaultValue = true)
            where T : BaseEntity, ILocalizedEntity
        {
            var key = ((MemberExpression)keySelector.Body).Member.Name;
            var localized = EngineContext.Current.Resolve<MemoryDatabase>().LocalizedProperties.FirstOrDefault(p => p.EntityId == entity.Id
                && p.LanguageId == languageId && p.LocaleKeyGroup == typeof(T).Name && p.LocaleKey == key);
            if (localized != null && !string.IsNullOrEmpty(localized.LocaleValue))
                return localized.LocaleValue;
            return returnDefaultValue ? keySelector.Compile()(entity) : "";
        }

        public static string GetLocalizedFriendlyName<T>(this T plugin, ILocalizationService localizationService, int languageId, bool returnDefaultValue = true)
            where T : IPlugin
        {
            var result = localizationService.GetResource("Plugins.FriendlyName." + plugin.PluginDescriptor.SystemName, languageId, false, "", true);
            return string.IsNullOrEmpty(result) && returnDefaultValue ? plugin.PluginDescriptor.FriendlyName : result;
        }
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        IList<Store> GetAllStores();
        Store GetStoreById(int storeId);
    }

    public class StoreService : IStoreService
    {
        private readonly MemoryDatabase _database;

        public StoreService(MemoryDatabase database)
        {
            this._database = database;
        }

        public IList<Store> GetAllStores()
        {
            // Stores come back in list order; nopCommerce orders them by DisplayOrder.
            return _database.Stores.ToList();
        }

        public Store GetStoreById(int storeId)
        {
            return _database.Stores.FirstOrDefault(s => s.Id == storeId);
        }
    }
}

namespace Nop.Services.Orders
{
    public interface IOrderService
    {
        Order GetOrderById(int orderId);
        IList<Order> GetOrdersByIds(int[] orderIds);
        OrderItem GetOrderItemById(int orderItemId);
    }

    public class OrderService : IOrderService
    {
        private readonly MemoryDatabase _database;

        public OrderService(MemoryDatabase database)
        {
            this._database = database;
        }

        public Order GetOrderById(int orderId)
        {
            return _database.Orders.FirstOrDefault(o => o.Id == orderId);
        }

        public IList<Order> GetOrdersByIds(int[] orderIds)
        {
            // A null id array throws here; nopCommerce returns an empty list for null or empty
            // input. As there, orders follow the order of the ids and ids with no order are
            // dropped.
            return orderIds.Select(GetOrderById).Where(o => o != null).ToList();
        }

        public OrderItem GetOrderItemById(int orderItemId)
        {
            return _database.Orders.SelectMany(o => o.OrderItems).FirstOrDefault(i => i.Id == orderItemId);
        }
    }
}

namespace Nop.Services.Shipping
{
    public interface IShipmentService
    {
        Shipment GetShipmentById(int shipmentId);
    }

    public class ShipmentService : IShipmentService
    {
        private readonly MemoryDatabase _database;

        public ShipmentService(MemoryDatabase database)
        {
            this._database = database;
        }

        public Shipment GetShipmentById(int shipmentId)
        {
            return _database.Orders.SelectMany(o => o.Shipments).FirstOrDefault(s => s.Id == shipmentId);
        }
    }
}

namespace Nop.Services.Directory
{
    public interface ICurrencyService
    {
        decimal ConvertCurrency(decimal amount, decimal exchangeRate);
        Currency GetCurrencyByCode(string currencyCode);
    }

    public class CurrencyService : ICurrencyService
    {
        private readonly MemoryDatabase _database;

        public CurrencyService(MemoryDatabase database)
        {
            this._database = database;
        }

        public decimal ConvertCurrency(decimal amount, decimal exchangeRate)
        {
            return amount * exchangeRate;
        }

        public Currency GetCurrencyByCode(string currencyCode)
        {
            return _database.Currencies.FirstOrDefault(c => string.Equals(c.CurrencyCode, currencyCode, StringComparison.OrdinalIgnoreCase));
        }
    }

    public interface IMeasureService
    {
        MeasureWeight GetMeasureWeightById(int measureWeightId);
        MeasureDimension GetMeasureDimensionById(int measureDimensionId);
    }

    public class MeasureService : IMeasureService
    {
        private readonly MemoryDatabase _database;

        public MeasureService(MemoryDatabase database)
        {
            this._database = database;
        }

        public MeasureWeight GetMeasureWeightById(int measureWeightId)
        {
            return _database.MeasureWeights.FirstOrDefault(m => m.Id == measureWeightId);
        }

        public MeasureDimension GetMeasureDimensionById(int measureDimensionId)
        {
            return _database.MeasureDimensions.FirstOrDefault(m => m.Id == measureDimensionId);
        }
    }
}

namespace Nop.Services.Catalog
{
    public interface IPriceFormatter
    {
        string FormatPrice(decimal price, bool showCurrency, string currencyCode, bool showTax, Language language);
        string FormatPrice(decimal price, bool showCurrency, string currencyCode, Language language, bool priceIncludesTax);
        string FormatShippingPrice(decimal price, bool showCurrency, string currencyCode, Language language, bool priceIncludesTax);
        string FormatPaymentMethodAdditionalFee(decimal price, bool showCurrency, string currencyCode, Language language, bool priceIncludesTax);
        string FormatTaxRate(decimal taxRate);
    }

    /// <summary>Amounts in the currency's own format: its custom formatting, else its locale, else "amount (code)"; no tax suffix</summary>
    public class PriceFormatter : IPriceFormatter
    {
        private readonly ICurrencyService _currencyService;

        public PriceFormatter(ICurrencyService currencyService)
        {
            this._currencyService = currencyService;
        }

        public string FormatPrice(decimal price, bool showCurrency, string currencyCode, bool showTax, Language language)
        {
            var currency = _currencyService.GetCurrencyByCode(currencyCode);
            if (!showCurrency || currency == null)
                return price.ToString("N");
            if (!string.IsNullOrEmpty(currency.CustomFormatting))
                return price.ToString(currency.CustomFormatting);
            if (!string.IsNullOrEmpty(currency.DisplayLocale))
                return price.ToString("C", new CultureInfo(currency.DisplayLocale));
            return string.Format("{0} ({1})", price.ToString("N"), currency.CurrencyCode);
        }

        public string FormatPrice(decimal price, bool showCurrency, string currencyCode, Language language, bool priceIncludesTax)
        {
            return FormatPrice(price, showCurrency, currencyCode, false, language);
        }

        public string FormatShippingPrice(decimal price, bool showCurrency, string currencyCode, Language language, bool priceIncludesTax)
        {
            return FormatPrice(price, showCurrency, currencyCode, false, language);
        }

        public string FormatPaymentMethodAdditionalFee(decimal price, bool showCurrency, string currencyCode, Language language, bool priceIncludesTax)
        {
            return FormatPrice(price, showCurrency, currencyCode, false, language);
        }

        public string FormatTaxRate(decimal taxRate)
        {
            return taxRate.ToString("G29");
        }
    }

    /// <summary>The plugin only takes it in its constructor</summary>
    public interface IProductService { }

    public class ProductService : IProductService { }

    public interface IProductAttributeParser
    {
        ProductAttributeCombination FindProductAttributeCombination(Product product, string attributesXml);
    }

    public class ProductAttributeParser : IProductAttributeParser
    {
        public ProductAttributeCombination FindProductAttributeCombination(Product product, string attributesXml)
        {
            // Combinations match only on the exact XML string; nopCommerce compares the parsed
            // attributes and values, so the same choice written in another order or spacing finds
            // a combination there but not here.
            return string.IsNullOrEmpty(attributesXml) ? null : product.ProductAttributeCombinations.FirstOrDefault(c => c.AttributesXml == attributesXml);
        }
    }

    public static class ProductExtensions
    {
        /// <summary>The SKU of the product's attribute combination, else the product's own</summary>
        public static string FormatSku(this Product product, string attributesXml, IProductAttributeParser productAttributeParser)
        {
            var combination = productAttributeParser.FindProductAttributeCombination(product, attributesXml);
            return combination != null && !string.IsNullOrEmpty(combination.Sku) ? combination.Sku : product.Sku;
        }
    }
}

namespace Nop.Services.Helpers
{
    public interface IDateTimeHelper
    {
        DateTime ConvertToUserTime(DateTime dt, DateTimeKind sourceDateTimeKind);
    }

    /// <summary>User time is the machine's time zone</summary>
    public class DateTimeHelper : IDateTimeHelper
    {
        public DateTime ConvertToUserTime(DateTime dt, DateTimeKind sourceDateTimeKind)
        {
            dt = DateTime.SpecifyKind(dt, sourceDateTimeKind);
            return sourceDateTimeKind == DateTimeKind.Utc ? TimeZoneInfo.ConvertTimeFromUtc(dt, TimeZoneInfo.Local) : dt;
        }
    }
}

namespace Nop.Services.Common
{
    public interface IGenericAttributeService
    {
        IList<GenericAttribute> GetAttributesForEntity(int entityId, string keyGroup);
        void SaveAttribute<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0);
    }

    public class GenericAttributeService : IGenericAttributeService
    {
        private readonly MemoryDatabase _database;

        public GenericAttributeService(MemoryDatabase database)
        {
            this._database = database;
        }

        public IList<GenericAttribute> GetAttributesForEntity(int entityId, string keyGroup)
        {
            return _database.GenericAttributes.Where(a => a.EntityId == entityId && a.KeyGroup == keyGroup).ToList();
        }

        public void SaveAttribute<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
        {
            var keyGroup = entity.GetType().Name;
            var valueStr = TypeDescriptor.GetConverter(typeof(TPropType)).ConvertToInvariantString(value);
            var attribute = GetAttributesForEntity(entity.Id, keyGroup)
                .FirstOrDefault(a => a.StoreId == storeId && a.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
            if (attribute != null)
                _database.GenericAttributes.Remove(attribute);
            if (!string.IsNullOrWhiteSpace(valueStr))
                _database.GenericAttributes.Add(new GenericAttribute { EntityId = entity.Id, KeyGroup = keyGroup, Key = key, Value = valueStr, StoreId = storeId });
        }
    }

    public static class GenericAttributeExtensions
    {
        public static TPropType GetAttribute<TPropType>(this BaseEntity entity, string key, int storeId = 0)
        {
            var attribute = EngineContext.Current.Resolve<IGenericAttributeService>().GetAttributesForEntity(entity.Id, entity.GetType().Name)
                .FirstOrDefault(a => a.StoreId == storeId && a.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
            if (attribute == null || string.IsNullOrEmpty(attribute.Value))
                return default(TPropType);
            return (TPropType)CommonHelper.To(attribute.Value, typeof(TPropType));
        }
    }

    /// <summary>The plugin only takes it in its constructor</summary>
    public interface IAddressAttributeFormatter { }

    public class AddressAttributeFormatter : IAddressAttributeFormatter { }

    public interface IPdfService
    {
        void PrintOrdersToPdf(Stream stream, IList<Order> orders, int languageId = 0, int vendorId = 0);
        void PrintPackagingSlipsToPdf(Stream stream, IList<Shipment> shipments, int languageId = 0);
    }

    /// <summary>The host's own PDF service. nopCommerce's own PDF layout is not rebuilt in this stand-in: its print methods say so.</summary>
    public class PdfService : IPdfService
    {
        private readonly PdfSettings _pdfSettings;

        public PdfService(ILocalizationService localizationService, ILanguageService languageService, IWorkContext workContext,
            IOrderService orderService, IPaymentService paymentService, IDateTimeHelper dateTimeHelper, IPriceFormatter priceFormatter,
            ICurrencyService currencyService, IMeasureService measureService, IPictureService pictureService, IProductService productService,
            IProductAttributeParser productAttributeParser, IStoreService storeService, IStoreContext storeContext, ISettingService settingContext,
            IAddressAttributeFormatter addressAttributeFormatter, CatalogSettings catalogSettings, CurrencySettings currencySettings,
            MeasureSettings measureSettings, PdfSettings pdfSettings, TaxSettings taxSettings, AddressSettings addressSettings)
        {
            this._pdfSettings = pdfSettings;
        }

        protected virtual Font GetFont()
        {
            var fontPath = Path.Combine(CommonHelper.MapPath("~/App_Data/Pdf/"), _pdfSettings.FontFileName);
            return new Font(BaseFont.CreateFont(fontPath, BaseFont.IDENTITY_H, BaseFont.EMBEDDED), 10, Font.NORMAL);
        }

        public virtual void PrintOrdersToPdf(Stream stream, IList<Order> orders, int languageId = 0, int vendorId = 0)
        {
            throw new NotSupportedException("nopCommerce's own PDF invoice layout is not part of this stand-in; install the PDF Invoice plugin (Misc.PDF).");
        }

        public virtual void PrintPackagingSlipsToPdf(Stream stream, IList<Shipment> shipments, int languageId = 0)
        {
            throw new NotSupportedException("nopCommerce's own packaging slip layout is not part of this stand-in; install the PDF Invoice plugin (Misc.PDF).");
        }
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerAttributeService
    {
        IList<CustomerAttribute> GetAllCustomerAttributes();
    }

    public class CustomerAttributeService : ICustomerAttributeService
    {
        private readonly MemoryDatabase _database;

        public CustomerAttributeService(MemoryDatabase database)
        {
            this._database = database;
        }

        public IList<CustomerAttribute> GetAllCustomerAttributes()
        {
            // Returned in list order; nopCommerce sorts by DisplayOrder.
            return _database.CustomerAttributes.ToList();
        }
    }

    public interface ICustomerAttributeParser
    {
        IList<CustomerAttribute> ParseCustomerAttributes(string attributesXml);
        IList<string> ParseValues(string attributesXml, int customerAttributeId);
    }

    /// <summary>Reads &lt;Attributes&gt;&lt;CustomerAttribute ID="1"&gt;&lt;CustomerAttributeValue&gt;&lt;Value&gt;...</summary>
    public class CustomerAttributeParser : ICustomerAttributeParser
    {
        private readonly ICustomerAttributeService _customerAttributeService;

        public CustomerAttributeParser(ICustomerAttributeService customerAttributeService)
        {
            this._customerAttributeService = customerAttributeService;
        }

        private static IEnumerable<XElement> AttributeElements(string attributesXml)
        {
            // Malformed XML, or a CustomerAttribute element with a missing or non-numeric ID,
            // throws here; nopCommerce catches parse errors and skips IDs it cannot read,
            // returning what it did parse.
            return string.IsNullOrWhiteSpace(attributesXml) ? Enumerable.Empty<XElement>() : XDocument.Parse(attributesXml).Root.Elements("CustomerAttribute");
        }

        public IList<CustomerAttribute> ParseCustomerAttributes(string attributesXml)
        {
            var ids = AttributeElements(attributesXml).Select(e => (int)e.Attribute("ID")).ToList();
            return _customerAttributeService.GetAllCustomerAttributes().Where(a => ids.Contains(a.Id)).ToList();
        }

        public IList<string> ParseValues(string attributesXml, int customerAttributeId)
        {
            return AttributeElements(attributesXml).Where(e => (int)e.Attribute("ID") == customerAttributeId)
                .SelectMany(e => e.Elements("CustomerAttributeValue")).Select(v => (string)v.Element("Value")).ToList();
        }
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermissionProvider
    {
        public static readonly PermissionRecord ManagePlugins = new PermissionRecord { SystemName = "ManagePlugins" };
    }

    public interface IPermissionService
    {
        bool Authorize(PermissionRecord permission);
    }

    /// <summary>A customer is allowed what one of its active roles is allowed</summary>
    public class PermissionService : IPermissionService
    {
        private readonly IWorkContext _workContext;

        public PermissionService(IWorkContext workContext)
        {
            this._workContext = workContext;
        }

        public bool Authorize(PermissionRecord permission)
        {
            var customer = _workContext.CurrentCustomer;
            return permission != null && customer != null && customer.CustomerRoles.Where(r => r.Active)
                .Any(r => r.PermissionRecords.Any(p => p.SystemName.Equals(permission.SystemName, StringComparison.OrdinalIgnoreCase)));
        }
    }

    public interface IEncryptionService
    {
        string DecryptText(string cipherText, string encryptionPrivateKey = "");
    }

    /// <summary>The stand-in keeps card fields unencrypted: decrypting gives back what is stored</summary>
    public class EncryptionService : IEncryptionService
    {
        public string DecryptText(string cipherText, string encryptionPrivateKey = "")
        {
            // A null cipher text gives an empty string here; nopCommerce hands an empty or null
            // input back as it is, so null stays null.
            return cipherText ?? "";
        }
    }
}

namespace Nop.Services.Media
{
    public interface IPictureService
    {
        IList<Picture> GetPicturesByProductId(int productId, int recordsToReturn = 0);
        string GetPictureUrl(Picture picture, int targetSize = 0, bool showDefaultPicture = true);
        string GetDefaultPictureUrl(int targetSize = 0, PictureType defaultPictureType = PictureType.Entity);
    }

    /// <summary>Pictures of the products; their thumbs are addressed under the store's content/images/thumbs/</summary>
    public class PictureService : IPictureService
    {
        private readonly MemoryDatabase _database;
        private readonly IWebHelper _webHelper;

        public PictureService(MemoryDatabase database, IWebHelper webHelper)
        {
            this._database = database;
            this._webHelper = webHelper;
        }

        public IList<Picture> GetPicturesByProductId(int productId, int recordsToReturn = 0)
        {
            var pictures = _database.Products.Where(p => p.Id == productId).SelectMany(p => p.ProductPictures)
                .OrderBy(pp => pp.DisplayOrder).Select(pp => pp.Picture);
            return (recordsToReturn > 0 ? pictures.Take(recordsToReturn) : pictures).ToList();
        }

        public string GetPictureUrl(Picture picture, int targetSize = 0, bool showDefaultPicture = true)
        {
            // No thumbnail is made or checked: the URL is only formatted, always with the size and
            // a .jpeg ending, so picture 42 with SEO name red-shirt at size 0 gives
            // {store}content/images/thumbs/0000042_red-shirt_0.jpeg. A null picture throws, where
            // nopCommerce returns the default picture URL when showDefaultPicture is true.
            return string.Format("{0}content/images/thumbs/{1:0000000}_{2}_{3}.jpeg", _webHelper.GetStoreLocation(), picture.Id, picture.SeoFilename, targetSize);
        }

        public string GetDefaultPictureUrl(int targetSize = 0, PictureType defaultPictureType = PictureType.Entity)
        {
            return string.Format("{0}content/images/thumbs/default-image_{1}.png", _webHelper.GetStoreLocation(), targetSize);
        }
    }
}

namespace Nop.Services.Vendors
{
    public interface IVendorService
    {
        Vendor GetVendorById(int vendorId);
    }

    public class VendorService : IVendorService
    {
        private readonly MemoryDatabase _database;

        public VendorService(MemoryDatabase database)
        {
            this._database = database;
        }

        public Vendor GetVendorById(int vendorId)
        {
            return _database.Vendors.FirstOrDefault(v => v.Id == vendorId);
        }
    }
}

namespace Nop.Services.Payments
{
    public interface IPaymentMethod : IPlugin { }

    public interface IPaymentService
    {
        IPaymentMethod LoadPaymentMethodBySystemName(string systemName);
    }

    /// <summary>Finds a registered payment method; the stand-in host has no payment plugins</summary>
    public class PaymentService : IPaymentService
    {
        private readonly IEnumerable<IPaymentMethod> _paymentMethods;

        public PaymentService(IEnumerable<IPaymentMethod> paymentMethods)
        {
            this._paymentMethods = paymentMethods;
        }

        public IPaymentMethod LoadPaymentMethodBySystemName(string systemName)
        {
            return _paymentMethods.FirstOrDefault(p => p.PluginDescriptor.SystemName.Equals(systemName, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static class PaymentExtensions
    {
        /// <summary>The order's custom values from &lt;DictionarySerializer&gt;&lt;item&gt;&lt;key/&gt;&lt;value/&gt;&lt;/item&gt;...</summary>
        public static Dictionary<string, object> DeserializeCustomValues(this Order order)
        {
            var values = new Dictionary<string, object>();
            if (!string.IsNullOrWhiteSpace(order.CustomValuesXml))
                foreach (var item in XDocument.Parse(order.CustomValuesXml).Root.Elements("item"))
                    values[(string)item.Element("key")] = (string)item.Element("value");
            return values;
        }
    }
}

namespace Nop.Services.Logging
{
    /// <summary>The plugin only takes it in its constructor</summary>
    public interface ILogger { }

    public class Logger : ILogger { }
}

namespace Nop.Services.Seo
{
    public static class SeoExtensions
    {
        /// <summary>The product's search engine name: its name in lower-case words joined by "-"</summary>
        public static string GetSeName(this Product product)
        {
            // The stub derives the name from Product.Name; nopCommerce reads the slug stored for
            // the entity instead. Here "Red T-Shirt 2" gives "red-t-shirt-2", and any character
            // outside a-z and 0-9, an accented letter included, splits the name with a dash.
            return Regex.Replace((product.Name ?? "").ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
        }
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : IPlugin
    {
        IList<string> GetWidgetZones();
        void GetConfigurationRoute(out string actionName, out string controllerName, out System.Web.Routing.RouteValueDictionary routeValues);
        void GetDisplayWidgetRoute(string widgetZone, out string actionName, out string controllerName, out System.Web.Routing.RouteValueDictionary routeValues);
    }
}

namespace Nop.Services.Tasks
{
    /// <summary>A scheduled task; the plugin names this namespace and has none</summary>
    public interface ITask
    {
        void Execute();
    }
}
