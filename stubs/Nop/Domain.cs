// nopCommerce 3.90 stand-in: the domain types, with the properties that the plugin and the example host read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Shipping;

namespace Nop.Core
{
    /// <summary>
    /// Without nopCommerce's Equals, == and GetHashCode overrides, entities here compare by
    /// reference, so two objects with the same Id are not equal.
    /// </summary>
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    public interface ILocalizedEntity { }

    public class Language : BaseEntity
    {
        public string Name { get; set; }
        public string LanguageCulture { get; set; }
        public bool Published { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class LocalizedProperty : BaseEntity
    {
        public int EntityId { get; set; }
        public int LanguageId { get; set; }
        public string LocaleKeyGroup { get; set; }
        public string LocaleKey { get; set; }
        public string LocaleValue { get; set; }
    }

    public class LocaleStringResource : BaseEntity
    {
        public int LanguageId { get; set; }
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}

namespace Nop.Core.Domain.Common
{
    public class Address : BaseEntity
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public Country Country { get; set; }
        public StateProvince StateProvince { get; set; }
        public string City { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string ZipPostalCode { get; set; }
        public string PhoneNumber { get; set; }
        public string FaxNumber { get; set; }
    }

    public class GenericAttribute : BaseEntity
    {
        public int EntityId { get; set; }
        public string KeyGroup { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }

    /// <summary>
    /// Only two of nopCommerce's PdfSettings properties; the logo picture, the order-notes flag and
    /// the invoice footer columns are missing here.
    /// </summary>
    public class PdfSettings : Nop.Core.Configuration.ISettings
    {
        public bool LetterPageSizeEnabled { get; set; }
        public string FontFileName { get; set; }
    }

    public class AddressSettings : Nop.Core.Configuration.ISettings { }
}

namespace Nop.Core.Domain.Directory
{
    public class Country : BaseEntity, ILocalizedEntity
    {
        public string Name { get; set; }
        public bool SubjectToVat { get; set; }
    }

    public class StateProvince : BaseEntity, ILocalizedEntity
    {
        public string Name { get; set; }
    }

    public class Currency : BaseEntity
    {
        public string Name { get; set; }
        public string CurrencyCode { get; set; }
        public string DisplayLocale { get; set; }
        public string CustomFormatting { get; set; }
    }

    public class MeasureWeight : BaseEntity
    {
        public string Name { get; set; }
    }

    public class MeasureDimension : BaseEntity
    {
        public string Name { get; set; }
    }

    public class MeasureSettings : Nop.Core.Configuration.ISettings
    {
        public int BaseWeightId { get; set; }
        public int BaseDimensionId { get; set; }
    }

    public class CurrencySettings : Nop.Core.Configuration.ISettings { }
}

namespace Nop.Core.Domain.Tax
{
    public class TaxSettings : Nop.Core.Configuration.ISettings { }
}

namespace Nop.Core.Domain.Security
{
    public class PermissionRecord : BaseEntity
    {
        public string SystemName { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public static class SystemCustomerRoleNames
    {
        public static string Administrators { get { return "Administrators"; } }
        public static string Guests { get { return "Guests"; } }
    }

    public static class SystemCustomerAttributeNames
    {
        public static string AdminAreaStoreScopeConfiguration { get { return "AdminAreaStoreScopeConfiguration"; } }
    }

    public class CustomerRole : BaseEntity
    {
        public string SystemName { get; set; }
        public bool Active { get; set; }
        public List<PermissionRecord> PermissionRecords { get; set; } = new List<PermissionRecord>();
    }

    public class Customer : BaseEntity
    {
        public string Email { get; set; }
        public List<CustomerRole> CustomerRoles { get; set; } = new List<CustomerRole>();
    }

    public static class CustomerExtensions
    {
        public static bool IsInCustomerRole(this Customer customer, string roleSystemName)
        {
            // Always counts only active roles, which nopCommerce does by default through an
            // optional flag this stub lacks; a null customer throws NullReferenceException here
            // instead of nopCommerce's ArgumentNullException.
            return customer.CustomerRoles.Any(r => r.Active && r.SystemName == roleSystemName);
        }

        public static bool IsAdmin(this Customer customer)
        {
            return customer.IsInCustomerRole(SystemCustomerRoleNames.Administrators);
        }

        public static bool IsGuest(this Customer customer)
        {
            return customer.IsInCustomerRole(SystemCustomerRoleNames.Guests);
        }
    }

    public class CustomerAttribute : BaseEntity
    {
        public string Name { get; set; }
        public AttributeControlType AttributeControlType { get; set; }
        public List<CustomerAttributeValue> CustomerAttributeValues { get; set; } = new List<CustomerAttributeValue>();
    }

    public class CustomerAttributeValue : BaseEntity
    {
        public string Name { get; set; }
    }

    public class RewardPointsHistory : BaseEntity
    {
        public int Points { get; set; }
        public decimal UsedAmount { get; set; }
    }
}

namespace Nop.Core.Domain.Vendors
{
    public class Vendor : BaseEntity
    {
        public string Name { get; set; }
    }
}

namespace Nop.Core.Domain.Media
{
    public enum PictureType
    {
        Entity = 1,
    }

    public class Picture : BaseEntity
    {
        public string SeoFilename { get; set; }
    }
}

namespace Nop.Core.Domain.Discounts
{
    public class Discount : BaseEntity
    {
        public string Name { get; set; }
        public string CouponCode { get; set; }
    }

    public class DiscountUsageHistory : BaseEntity
    {
        public Discount Discount { get; set; }
    }
}

namespace Nop.Core.Domain.Catalog
{
    /// <summary>
    /// Lacks nopCommerce's other controls (date picker, file upload, color and image squares,
    /// read-only checkboxes), so their stored ids cast to unnamed values here.
    /// </summary>
    public enum AttributeControlType
    {
        DropdownList = 1,
        RadioList = 2,
        Checkboxes = 3,
        TextBox = 4,
        MultilineTextbox = 10,
    }

    /// <summary>
    /// Empty here, unlike nopCommerce's class, which carries the catalog options; the same holds
    /// for the other empty settings classes in this file.
    /// </summary>
    public class CatalogSettings : Nop.Core.Configuration.ISettings { }

    public class Category : BaseEntity
    {
        public string Name { get; set; }
    }

    public class Manufacturer : BaseEntity
    {
        public string Name { get; set; }
    }

    public class ProductCategory : BaseEntity
    {
        public Category Category { get; set; }
    }

    public class ProductManufacturer : BaseEntity
    {
        public Manufacturer Manufacturer { get; set; }
    }

    public class ProductPicture : BaseEntity
    {
        public int DisplayOrder { get; set; }
        public Picture Picture { get; set; }
    }

    public class ProductAttributeCombination : BaseEntity
    {
        public string AttributesXml { get; set; }
        public string Sku { get; set; }
    }

    public class Product : BaseEntity, ILocalizedEntity
    {
        public string Name { get; set; }
        public string ShortDescription { get; set; }
        public string AdminComment { get; set; }
        public int VendorId { get; set; }
        public string Sku { get; set; }
        public string ManufacturerPartNumber { get; set; }
        public string Gtin { get; set; }
        public bool IsRental { get; set; }
        public decimal Length { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public List<ProductCategory> ProductCategories { get; set; } = new List<ProductCategory>();
        public List<ProductManufacturer> ProductManufacturers { get; set; } = new List<ProductManufacturer>();
        public List<ProductPicture> ProductPictures { get; set; } = new List<ProductPicture>();
        public List<ProductAttributeCombination> ProductAttributeCombinations { get; set; } = new List<ProductAttributeCombination>();
    }
}

namespace Nop.Core.Domain.Payments
{
    public enum PaymentStatus
    {
        Pending = 10,
        Authorized = 20,
        Paid = 30,
        PartiallyRefunded = 35,
        Refunded = 40,
        Voided = 50,
    }
}

namespace Nop.Core.Domain.Shipping
{
    public enum ShippingStatus
    {
        ShippingNotRequired = 10,
        NotYetShipped = 20,
        PartiallyShipped = 25,
        Shipped = 30,
        Delivered = 40,
    }

    public class Shipment : BaseEntity
    {
        public int OrderId { get; set; }
        public Order Order { get; set; }
        public string TrackingNumber { get; set; }
        public decimal? TotalWeight { get; set; }
        public string AdminComment { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime? ShippedDateUtc { get; set; }
        public DateTime? DeliveryDateUtc { get; set; }
        public List<ShipmentItem> ShipmentItems { get; set; } = new List<ShipmentItem>();
    }

    public class ShipmentItem : BaseEntity
    {
        public int OrderItemId { get; set; }
        public int Quantity { get; set; }
    }
}

namespace Nop.Core.Domain.Orders
{
    public enum OrderStatus
    {
        Pending = 10,
        Processing = 20,
        Complete = 30,
        Cancelled = 40,
    }

    public class OrderNote : BaseEntity
    {
        public string Note { get; set; }
        public bool DisplayToCustomer { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class GiftCard : BaseEntity
    {
        public string GiftCardCouponCode { get; set; }
    }

    public class GiftCardUsageHistory : BaseEntity
    {
        public GiftCard GiftCard { get; set; }
        public decimal UsedValue { get; set; }
    }

    public class OrderItem : BaseEntity
    {
        public int ProductId { get; set; }
        public Product Product { get; set; }
        public int Quantity { get; set; }
        public decimal UnitPriceInclTax { get; set; }
        public decimal UnitPriceExclTax { get; set; }
        public decimal PriceInclTax { get; set; }
        public decimal PriceExclTax { get; set; }
        public string AttributeDescription { get; set; }
        public string AttributesXml { get; set; }
        public decimal? ItemWeight { get; set; }
        public DateTime? RentalStartDateUtc { get; set; }
        public DateTime? RentalEndDateUtc { get; set; }
    }

    public class Order : BaseEntity
    {
        public string CustomOrderNumber { get; set; }
        public int StoreId { get; set; }
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        public Address BillingAddress { get; set; }
        public Address ShippingAddress { get; set; }
        public Address PickupAddress { get; set; }
        public bool PickUpInStore { get; set; }
        public int OrderStatusId { get; set; }
        public int ShippingStatusId { get; set; }
        public int PaymentStatusId { get; set; }
        public string PaymentMethodSystemName { get; set; }
        public string CustomerCurrencyCode { get; set; }
        public decimal CurrencyRate { get; set; }
        public int CustomerTaxDisplayTypeId { get; set; }
        public string VatNumber { get; set; }
        public decimal OrderSubtotalInclTax { get; set; }
        public decimal OrderSubtotalExclTax { get; set; }
        public decimal OrderSubTotalDiscountInclTax { get; set; }
        public decimal OrderSubTotalDiscountExclTax { get; set; }
        public decimal OrderShippingInclTax { get; set; }
        public decimal OrderShippingExclTax { get; set; }
        public decimal PaymentMethodAdditionalFeeInclTax { get; set; }
        public decimal PaymentMethodAdditionalFeeExclTax { get; set; }
        /// <summary>Tax rates as "rate:amount;rate:amount;"</summary>
        public string TaxRates { get; set; }
        public decimal OrderTax { get; set; }
        public decimal OrderDiscount { get; set; }
        public decimal OrderTotal { get; set; }
        public string CheckoutAttributeDescription { get; set; }
        public int CustomerLanguageId { get; set; }
        public string CardType { get; set; }
        public string CardName { get; set; }
        public string CardNumber { get; set; }
        public string MaskedCreditCardNumber { get; set; }
        public string CardCvv2 { get; set; }
        public string ShippingMethod { get; set; }
        public string CustomValuesXml { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public RewardPointsHistory RedeemedRewardPointsEntry { get; set; }
        public List<OrderItem> OrderItems { get; set; } = new List<OrderItem>();
        public List<OrderNote> OrderNotes { get; set; } = new List<OrderNote>();
        public List<Shipment> Shipments { get; set; } = new List<Shipment>();
        public List<DiscountUsageHistory> DiscountUsageHistory { get; set; } = new List<DiscountUsageHistory>();
        public List<GiftCardUsageHistory> GiftCardUsageHistory { get; set; } = new List<GiftCardUsageHistory>();

        public OrderStatus OrderStatus
        {
            get { return (OrderStatus)OrderStatusId; }
            set { OrderStatusId = (int)value; }
        }

        public PaymentStatus PaymentStatus
        {
            get { return (PaymentStatus)PaymentStatusId; }
            set { PaymentStatusId = (int)value; }
        }

        public ShippingStatus ShippingStatus
        {
            get { return (ShippingStatus)ShippingStatusId; }
            set { ShippingStatusId = (int)value; }
        }

        /// <summary>The tax rates parsed from TaxRates: rate to amount</summary>
        public SortedDictionary<decimal, decimal> TaxRatesDictionary
        {
            get
            {
                // An empty or unparsable TaxRates gives an empty dictionary here, where
                // nopCommerce adds a 0% rate with amount 0; a repeated rate keeps its last amount
                // here, while nopCommerce keeps the first, e.g. "5:1.00;5:2.00;" gives 5 to 2.00.
                var rates = new SortedDictionary<decimal, decimal>();
                foreach (var pair in (TaxRates ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = pair.Split(':');
                    decimal rate, amount;
                    if (parts.Length == 2
                        && decimal.TryParse(parts[0].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out rate)
                        && decimal.TryParse(parts[1].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out amount))
                        rates[rate] = amount;
                }
                return rates;
            }
        }
    }
}
