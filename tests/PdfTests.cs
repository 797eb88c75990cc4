/*
 * Checks the invoices and packaging slips the plugin prints by reading the PDFs back with PdfPig:
 * page text, page sizes, font names and sizes, word positions and images. Most tests start from
 * StartWithoutLogo, change a few HtmlPdfSettings or order fields, print through the host, and
 * assert on the joined page text. A setting written with SetSetting shows up in the next print.
 * Several tests print twice around a setting change to compare the two outputs. The letter page
 * size is the exception: it is followed by a host Restart.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using UglyToad.PdfPig;
using Xunit;

namespace Nop.Plugin.Misc.Pdf.Tests
{
    public class PdfTests
    {
        /// <summary>
        /// The plugin installed with its default templates, less the logo that can't be loaded here
        /// </summary>
        public static TestHost StartWithoutLogo()
        {
            var host = TestHost.Start();
            var settingService = host.Resolve<ISettingService>();
            // Every img tag is stripped from the invoice and slip headers.
            // Images_the_barcode_and_one_that_cannot_be_loaded shows that the default header
            // otherwise prints 'Error occurred' instead of the order's content.
            foreach (var key in new[] { "HtmlPdfSettings.Header", "HtmlPdfSettings.Shipment_Header" })
                host.SetSetting(key, Regex.Replace(settingService.GetSettingByKey<string>(key), "<img[^>]*>", ""));
            return host;
        }

        private static int Count(string text, string part)
        {
            // Escape makes the part match literally, so characters such as '(' or '$' are not read
            // as regex syntax.
            return Regex.Matches(text, Regex.Escape(part)).Count;
        }

        [Fact]
        public void Invoices_show_each_orders_data_in_the_default_templates()
        {
            var host = StartWithoutLogo();

            var pages = TestHost.Pages(host.PrintInvoices(new[] { host.Order(1), host.Order(2) }));

            // Each invoice is located by the first page that holds its id line. Order 1 must come
            // first.
            var first = Array.FindIndex(pages, p => p.Contains("Order ID: 1 (Processing)"));
            var second = Array.FindIndex(pages, p => p.Contains("Order ID: 2 (Processing)"));
            Assert.True(first >= 0 && second > first);
            // Everything before order 2's first page is taken as order 1's invoice.
            var firstInvoice = string.Join(" ", pages.Take(second));
            // The amounts add up: line amounts 24.20 and 6.05 make the sub-total 30.25, and adding
            // shipping 4.75 gives the total 35.00. The trial watermark text must appear as well.
            foreach (var text in new[] { "Blue Shirt", "SHIRT-1", "$12.10", "$24.20", "Red Mug", "$6.05", "Sub-total $30.25", "Shipping $4.75",
                "Tax $5.25", "Total $35.00", "Payment method: Payments.CheckMoneyOrder", "Jane Doe", "Berlin", "Please ring twice",
                "Thank you for your purchase!", "TRIAL VERSION peldera" })
                Assert.Contains(text, firstInvoice);
            Assert.DoesNotContain("Internal remark", firstInvoice);
            // $18.15 is only looked for on order 2's pages.
            Assert.Contains("$18.15", string.Join(" ", pages.Skip(second)));
        }

        [Fact]
        public void Copies_and_orientation_follow_the_settings()
        {
            var host = StartWithoutLogo();
            host.SetSetting("HtmlPdfSettings.InvoicePrintCopy", 2);
            host.SetSetting("HtmlPdfSettings.HorizontalOrientation", true);

            var pdf = host.PrintInvoices(new[] { host.Order(1) });

            // Two copies put the id line in twice. The trailing space keeps 'Order ID: 1' from
            // also matching longer ids such as 10.
            Assert.Equal(2, Count(string.Join(" ", TestHost.Pages(pdf)), "Order ID: 1 "));
            // Every page must be wider than it is high.
            using (var document = PdfDocument.Open(pdf))
                Assert.All(document.GetPages(), p => Assert.True(p.Width > p.Height));

            // a store that prints upright, after one that prints across, on letter paper
            host.SetSetting("pdfsettings.letterpagesizeenabled", true);
            // The host is restarted after the letter-size setting. Then store 2 alone is set to
            // print upright, while the all-stores setting stays landscape.
            host.Restart();
            host.SetSetting("HtmlPdfSettings.HorizontalOrientation", false, 2);
            var upright = host.Order(2);
            upright.StoreId = 2;
            using (var document = PdfDocument.Open(host.PrintInvoices(new[] { host.Order(1), upright })))
            {
                // Letter paper is 612 by 792 points. The first page (order 1, default store) is
                // 792 wide by 612 high, and the last (order 2, moved to store 2) is 612 by 792, so
                // orientation follows each order's store.
                Assert.Equal(new[] { 792.0, 612.0 }, new[] { document.GetPage(1).Width, document.GetPage(1).Height });
                Assert.Equal(new[] { 612.0, 792.0 }, new[] { document.GetPage(document.NumberOfPages).Width, document.GetPage(document.NumberOfPages).Height });
            }
        }

        [Fact]
        public void Constant_header_footer_and_paging_are_on_every_page()
        {
            var host = StartWithoutLogo();
            host.SetSetting("HtmlPdfSettings.ShowPagingFooter", true);
            // A paging font size of 0 still yields 8-point paging text, as the PointSize check
            // below shows.
            host.SetSetting("HtmlPdfSettings.FooterPagingFontSize", 0);
            host.SetSetting("HtmlPdfSettings.ConstHeader", "<p>ACME constant header</p>");
            // @T(HtmlPDFInvoice.Company) is replaced by that resource's text, which prints as
            // 'Company'.
            host.SetSetting("HtmlPdfSettings.ConstFooter", "<p>@T(HtmlPDFInvoice.Company) constant footer</p>");

            var pdf = host.PrintInvoices(new[] { host.Order(1), host.Order(2) });
            var pages = TestHost.Pages(pdf);

            Assert.True(pages.Length >= 2);
            using (var document = PdfDocument.Open(pdf))
                Assert.Equal(8.0, Math.Round(document.GetPage(1).GetWords().First(w => w.Text == "Page").Letters[0].PointSize, 1));
            for (int i = 0; i < pages.Length; i++)
            {
                Assert.Contains("ACME constant header", pages[i]);
                Assert.Contains("Company constant footer", pages[i]);
                // The paging text counts pages across the whole document rather than per invoice:
                // page i + 1 of the total page count.
                Assert.Contains(string.Format("Page {0} of {1}", i + 1, pages.Length), pages[i]);
            }
        }

        [Fact]
        public void Card_tokens_print_the_masked_number_and_never_the_security_code()
        {
            var host = StartWithoutLogo();
            // The brackets make an empty token visible in the text.
            host.SetSetting("HtmlPdfSettings.Footer", "<p>Card [{CardNumber}] code [{CardCvv2}]</p>");
            var order = host.Order(1);
            order.CardNumber = "4111111111111111";
            order.MaskedCreditCardNumber = "************1111";
            order.CardCvv2 = "737";

            var text = string.Join(" ", TestHost.Pages(host.PrintInvoices(new[] { order })));

            // {CardNumber} prints the masked number and {CardCvv2} prints nothing. The full number
            // set on the order appears nowhere.
            Assert.Contains("Card [************1111] code []", text);
            Assert.DoesNotContain("4111111111111111", text);
        }

        [Fact]
        public void Tax_sums_and_amounts_are_line_totals_in_the_customers_currency()
        {
            var host = StartWithoutLogo();
            // The four placeholders take the rate, its tax, the net sum and the gross sum.
            host.Plugin.AddOrUpdatePluginLocaleResource("HtmlPDFInvoice.TaxRates", "{0}: {1} net {2} gross {3}");
            host.SetSetting("HtmlPdfSettings.Footer", "<p>{TaxRates}</p>");
            host.SetSetting("HtmlPdfSettings.Products", "<p>{ProductName} VAT {VatAmount}</p>");
            host.SetSetting("HtmlPdfSettings.Shipment_Products", "<p>{ProductName} VAT {VatAmount}</p>");
            var order = host.Order(1);
            order.TaxRates = "21:5.25;";
            // CurrencyRate 2 doubles every amount. Tax is 5.25 × 2 = 10.50, net is 25.00 × 2 =
            // 50.00, and gross is 50.00 + 10.50 = 60.50.
            order.CurrencyRate = 2;

            var text = string.Join(" ", TestHost.Pages(host.PrintInvoices(new[] { order })));

            Assert.Contains("Rate 21: $10.50 net $50.00 gross $60.50", text);
            // VatAmount is the tax of the whole line. The shirt's 24.20 at 21% is 20.00 net plus
            // 4.20 tax, doubled to 8.40.
            Assert.Contains("Blue Shirt VAT $8.40", text);
            Assert.Contains("Blue Shirt VAT $8.40", string.Join(" ", TestHost.Pages(host.PrintSlips(new[] { order.Shipments[0] }))));

            // rounded unit prices: 12.60 and 14.99 are 19% items, though they work out at 18.97%
            var second = host.Order(2);
            second.TaxRates = "19:7.17;";
            var mugs = second.OrderItems.First();
            // Three units give 3 × 12.60 = 37.80 net and 3 × 14.99 = 44.97 gross. Their
            // difference, 7.17, must still be filed under the 19 rate taken from TaxRates.
            mugs.UnitPriceExclTax = 12.60m; mugs.UnitPriceInclTax = 14.99m; mugs.PriceExclTax = 37.80m; mugs.PriceInclTax = 44.97m;
            Assert.Contains("Rate 19: $7.17 net $37.80 gross $44.97", string.Join(" ", TestHost.Pages(host.PrintInvoices(new[] { second }))));
        }

        [Fact]
        public void Discounts_are_negative_a_leading_token_is_filled_and_a_missing_currency_prints()
        {
            var host = StartWithoutLogo();
            // {CouponCode} sits before the first tag, which tests a token at the very start of a
            // template.
            host.SetSetting("HtmlPdfSettings.Header", "{CouponCode}<p>Order {OrderId}</p>");
            host.SetSetting("HtmlPdfSettings.Footer", "<p>D[{OrderDiscount}] W[{OrderDiscountWithoutSuffix}] T[{OrderTotalWithoutSuffix}]</p>");
            var order = host.Order(1);
            order.OrderDiscount = 2.5m;

            var text = string.Join(" ", TestHost.Pages(host.PrintInvoices(new[] { order })));

            Assert.DoesNotContain("{CouponCode}", text);
            // A discount of 2.5 prints in parentheses, as ($2.50), in both the plain and the
            // WithoutSuffix form.
            Assert.Contains("D[($2.50)] W[($2.50)]", text);
            order.CustomerCurrencyCode = "EUR";
            // With a currency code the host can't format, the total prints as the number followed
            // by the code in parentheses instead of failing.
            Assert.Contains("T[35.00 (EUR)]", string.Join(" ", TestHost.Pages(host.PrintInvoices(new[] { order }))));
        }

        [Fact]
        public void A_vendor_sees_only_its_own_products()
        {
            var host = StartWithoutLogo();

            // vendorId 2 limits the items to that vendor's: the mug stays and the shirt goes.
            var text = string.Join(" ", TestHost.Pages(host.PrintInvoices(new[] { host.Order(1) }, vendorId: 2)));

            Assert.Contains("Red Mug", text);
            Assert.DoesNotContain("Blue Shirt", text);
        }

        [Fact]
        public void Diacritical_marks_switch_the_text_to_the_embedded_font()
        {
            var host = StartWithoutLogo();
            // Each call prints a fresh invoice, so it reflects the current setting. The first
            // 'TRIAL' word belongs to the watermark.
            Func<string> fontOfWatermark = () =>
            {
                using (var document = PdfDocument.Open(host.PrintInvoices(new[] { host.Order(2) })))
                    return document.GetPages().SelectMany(p => p.GetWords()).First(w => w.Text == "TRIAL").Letters[0].FontName;
            };

            Assert.Contains("FreeSans", fontOfWatermark());
            host.SetSetting("HtmlPdfSettings.diacriticalMarks", true);
            Assert.Contains("FreeSerif", fontOfWatermark());
        }

        [Fact]
        public void Right_to_left_lays_table_cells_from_the_right()
        {
            var host = StartWithoutLogo();
            Func<bool> nameRightOfTotal = () =>
            {
                using (var document = PdfDocument.Open(host.PrintInvoices(new[] { host.Order(2) })))
                {
                    var words = document.GetPages().SelectMany(p => p.GetWords()).ToList();
                    // Compares the left edges of the item name 'Mug' and its line total.
                    return words.First(w => w.Text == "Mug").BoundingBox.Left > words.First(w => w.Text == "$18.15").BoundingBox.Left;
                }
            };

            Assert.False(nameRightOfTotal());
            host.SetSetting("HtmlPdfSettings.UseDirectionRtl", true);
            // With UseDirectionRtl, cells are laid from the right, so the name moves to the right
            // of the total.
            Assert.True(nameRightOfTotal());
        }

        [Fact]
        public void Right_to_left_takes_cells_that_span_columns()
        {
            var host = StartWithoutLogo();
            // An outer row spanning two columns, and a nested table with its own spanning row.
            // AddCell leaves a null place after each spanning cell, which right-to-left layout
            // must pass over. The test passes when both spanned texts print.
            var table = "<table><tr><td colspan=\"2\">Spanned</td></tr><tr><td><table><tr><td colspan=\"2\">Inner</td></tr><tr><td>x</td><td>y</td></tr></table></td><td>b</td></tr></table>";
            host.SetSetting("HtmlPdfSettings.Footer", table);
            host.SetSetting("HtmlPdfSettings.Shipment_Footer", table);
            host.SetSetting("HtmlPdfSettings.UseDirectionRtl", true);

            Assert.Contains("Spanned", string.Join(" ", TestHost.Pages(host.PrintInvoices(new[] { host.Order(1) }))));
            Assert.Contains("Inner", string.Join(" ", TestHost.Pages(host.PrintSlips(new[] { host.Order(1).Shipments[0] }))));
        }

        [Fact]
        public void Images_the_barcode_and_one_that_cannot_be_loaded()
        {
            // Started with the logo left in, the invoice prints an error text instead of its
            // items.
            var host = TestHost.Start();
            var text = string.Join(" ", TestHost.Pages(host.PrintInvoices(new[] { host.Order(1) })));
            Assert.Contains("Error occurred", text);
            Assert.DoesNotContain("Blue Shirt", text);

            // The header's only image is the barcode, so page one holds exactly one image.
            host.SetSetting("HtmlPdfSettings.Header", "<p>Order {OrderId}</p><img src=\"{BarCode}\" width=\"80\" height=\"80\" />");
            host.SetSetting("HtmlPdfSettings.BarCodeTextOrder", "Order {N}");
            using (var document = PdfDocument.Open(host.PrintInvoices(new[] { host.Order(1) })))
                Assert.Single(document.GetPage(1).GetImages());
            // Barcode images for order 1 are saved as br_1_*.jpg in the thumbs folder. Printing
            // again must not add files, so the count stays the same.
            var barcodes = Directory.GetFiles(CommonHelper.MapPath("~/content/images/thumbs/"), "br_1_*.jpg").Length;
            Assert.NotEqual(0, barcodes);
            host.PrintInvoices(new[] { host.Order(1) });
            Assert.Equal(barcodes, Directory.GetFiles(CommonHelper.MapPath("~/content/images/thumbs/"), "br_1_*.jpg").Length);
        }

        [Fact]
        public void ReverseCharge_prints_the_text_of_the_billing_country_and_the_items_tax()
        {
            var host = StartWithoutLogo();
            host.SetSetting("HtmlPdfSettings.Footer", "<p>RC[{ReverseCharge}]</p>");
            var untaxed = host.Order(2);
            untaxed.OrderItems[0].UnitPriceInclTax = untaxed.OrderItems[0].UnitPriceExclTax;
            // Pulls the text between RC[ and ]. Each call prints the order fetched by id, and the
            // edits made to untaxed show up in reverseCharge(2).
            Func<int, string> reverseCharge = id => Regex.Match(string.Join(" ", TestHost.Pages(host.PrintInvoices(new[] { host.Order(id) }))), @"RC\[([^\]]*)\]").Groups[1].Value;

            // Order 1 is charged VAT. Order 2, whose item's unit prices with and without tax are
            // made equal, carries no tax and gives the reverse-charge text.
            Assert.Equal("VAT charged: no reverse charge", reverseCharge(1));
            Assert.Equal("Reverse charge: VAT to be accounted for by the recipient", reverseCharge(2));
            untaxed.BillingAddress.Country.SubjectToVat = false;
            // Once the billing country is not subject to VAT, the untaxed order gives the export
            // text instead.
            Assert.Equal("Export outside the EU: exempt from VAT", reverseCharge(2));
        }

        [Fact]
        public void Packaging_slips_show_the_shipment_and_its_items()
        {
            var host = StartWithoutLogo();
            host.SetSetting("HtmlPdfSettings.ConstHeader", "<p>ACME constant header</p>");
            var shipment = host.Order(1).Shipments[0];

            var text = string.Join(" ", TestHost.Pages(host.PrintSlips(new[] { shipment })));
            foreach (var part in new[] { "Shipment Id: 7", "Tracking number: TRACK-0042", "Order ID: 1", "Blue Shirt", "SHIRT-1", "0.40 [kg]",
                "30.00 x 20.00 x 2.00 [cm]", "Total wight: 1.10 [kg]", "TRIAL VERSION peldera" })
                Assert.Contains(part, text);
            // Only the shipment's items print, so the mug, which is not in shipment 7, is missing.
            Assert.DoesNotContain("Red Mug", text);
            // Slips leave out the constant header until UseInShipment is turned on.
            Assert.DoesNotContain("ACME constant header", text);

            host.SetSetting("HtmlPdfSettings.UseInShipment", true);
            Assert.Contains("ACME constant header", string.Join(" ", TestHost.Pages(host.PrintSlips(new[] { shipment }))));
        }

        [Fact]
        public void Packaging_slips_follow_the_margin_and_orientation_settings()
        {
            var host = StartWithoutLogo();
            host.SetSetting("HtmlPdfSettings.HorizontalOrientation", true);
            host.SetSetting("HtmlPdfSettings.SlipMarginLeft", 200);

            using (var document = PdfDocument.Open(host.PrintSlips(new[] { host.Order(1).Shipments[0] })))
                Assert.All(document.GetPages(), p =>
                {
                    Assert.True(p.Width > p.Height);
                    // With SlipMarginLeft 200, no word on any landscape page starts left of x =
                    // 200.
                    Assert.True(p.GetWords().Min(w => w.BoundingBox.Left) >= 200);
                });
        }

        [Fact]
        public void A_slip_needs_a_shipping_address_unless_picked_up_in_store()
        {
            var host = StartWithoutLogo();
            var shipment = host.Order(1).Shipments[0];
            shipment.Order.ShippingAddress = null;

            // A slip for an order without a shipping address throws NopException.
            Assert.Throws<NopException>(() => host.PrintSlips(new[] { shipment }));

            // A pick-up-in-store order needs no shipping address, so the same slip then prints.
            shipment.Order.PickUpInStore = true;
            Assert.Contains("TRACK-0042", string.Join(" ", TestHost.Pages(host.PrintSlips(new[] { shipment }))));
        }

        [Fact]
        public void The_script_rewrites_the_invoice_when_UseScript_is_on()
        {
            var host = StartWithoutLogo();
            // The script file sits in the plugin folder under the test run's base directory. The
            // finally block writes its text back, so later tests find it unchanged.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", "Misc.PDF", "ScriptPDFPlugin.txt");
            var original = File.ReadAllText(path);
            try
            {
                File.Delete(path);
                // With the file deleted, invoices still print from the templates.
                Assert.Contains("Order ID: 1", string.Join(" ", TestHost.Pages(host.PrintInvoices(new[] { host.Order(1) }))));

                File.WriteAllText(path, original.Replace("return header;", "return \"<p>Scripted for \" + order.Customer.Email + \"</p>\" + header;"));
                // The edited script is not used while UseScript is off.
                Assert.DoesNotContain("Scripted for", string.Join(" ", TestHost.Pages(host.PrintInvoices(new[] { host.Order(1) }))));

                host.SetSetting("HtmlPdfSettings.UseScript", true);
                // With UseScript on, the script's header function runs and prefixes the customer's
                // email.
                Assert.Contains("Scripted for jane@shop.test", string.Join(" ", TestHost.Pages(host.PrintInvoices(new[] { host.Order(1) }))));
            }
            finally
            {
                File.WriteAllText(path, original);
            }
        }
    }
}
