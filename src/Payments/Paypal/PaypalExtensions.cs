/*
 * Builds a PayPal v1 ItemList from a sales order. It adds one line per order item, plus extra
 * negative-priced lines for each item discount and for any order-level discount. It also sets an
 * optional shipping address, and a shipping method and phone taken from the order. All amounts are
 * written as invariant-culture strings, so the output does not depend on the server's culture.
 * Phone numbers are passed on only when PhoneNumberUtil deems them viable, and then in normalised
 * form.
 */
using System.Globalization;
using PayPal.v1.Payments;
using PhoneNumbers;
using TorroZo.Common.Addresses;
using TorroZo.Common.Sales;

namespace TorroZo.Core.Payments.Paypal;

public static class PaypalExtensions
{
    public static ItemList? ToPaypalItemList(this SalesOrder orderWithItems, Address? shippingAddress)
    {
        var itemList = new ItemList();
        // A null order, or one with Id ≤ 0, yields an empty ItemList rather than null, with no
        // items, address, shipping method or phone.
        if (orderWithItems is { Id: > 0 })
        {
            // Items stays unset when OrderItems is null or empty, because the null-conditional
            // count is then null or zero and the comparison is false.
            if (orderWithItems.OrderItems?.Count() > 0)
            {
                itemList.Items = new List<PayPal.v1.Payments.Item>();
                foreach (var item in orderWithItems.OrderItems)
                {
                    // Price and tax use "0.00", so 12.5 becomes "12.50"; quantity uses "0", so 3
                    // becomes "3". The variant SKU wins, and ProductSku is used only when the
                    // variant SKU is null or empty.
                    var product = new PayPal.v1.Payments.Item()
                    {
                        Currency = orderWithItems.CurrencyThreeLetterCode,
                        Name = item.ItemName,
                        Price = item.UnitPriceExclTax.ToString(format: "0.00", CultureInfo.InvariantCulture),
                        Quantity = item.Quantity.ToString(format: "0", CultureInfo.InvariantCulture),
                        Tax = item.UnitPriceTax.ToString(format: "0.00", CultureInfo.InvariantCulture),
                        Sku = item.ProductVariantSku.IsNotNullOrEmpty() ? item.ProductVariantSku : item.ProductSku,
                    };
                    itemList.Items.Add(item: product);
                    // A positive Discount adds a second line with the negated amount, e.g. 2.5
                    // gives price "-2.50". That line keeps the item's quantity, tax and SKU.
                    if (item.Discount > 0)
                    {
                        itemList.Items.Add(item: new PayPal.v1.Payments.Item()
                        {
                            Currency = orderWithItems.CurrencyThreeLetterCode,
                            Name = item.ItemName + " Discount",
                            Price = (item.Discount * -1).ToString("0.00", CultureInfo.InvariantCulture),
                            Quantity = item.Quantity.ToString(format: "0", CultureInfo.InvariantCulture),
                            Tax = item.UnitPriceTax.ToString(format: "0.00", CultureInfo.InvariantCulture),
                            Sku = item.ProductVariantSku.IsNotNullOrEmpty() ? item.ProductVariantSku : item.ProductSku
                        });
                    }
                }

                // The order-level discount is a single line of quantity 1, with both price and tax
                // negated and no SKU.
                if (orderWithItems.OrderLevelDiscountExclTax > 0)
                {
                    itemList.Items.Add(item: new PayPal.v1.Payments.Item()
                    {
                        Currency = orderWithItems.CurrencyThreeLetterCode,
                        Name = "Order Discount",
                        Price = (-1 * orderWithItems.OrderLevelDiscountExclTax).ToString(format: "0.00", CultureInfo.InvariantCulture),
                        Quantity = "1",
                        Tax = ((-1) * orderWithItems.OrderLevelDiscountTax).ToString("0.00", CultureInfo.InvariantCulture),
                    });
                }
            }

            if (shippingAddress is not null)
            {
                // The recipient's phone becomes null when it is empty or not viable, instead of
                // being sent unchecked.
                itemList.ShippingAddress = new ShippingAddress()
                {
                    City = shippingAddress.TownCity,
                    Line1 = shippingAddress.AddressLine1,
                    Line2 = shippingAddress.AddressLine2,
                    Phone = shippingAddress.ContactPhoneNumber.IsNotNullOrEmpty()
                        ? PhoneNumberUtil.IsViablePhoneNumber(shippingAddress.ContactPhoneNumber)
                            ? PhoneNumberUtil.Normalize(shippingAddress.ContactPhoneNumber)
                            : null
                        : null,
                    State = shippingAddress.StateProvince,
                    CountryCode = shippingAddress.CountryTwoLetterCode,
                    PostalCode = shippingAddress.ZipPostcode,
                    RecipientName = shippingAddress.ContactFullName
                };
            }


            itemList.ShippingMethod = orderWithItems.ShippingMethodName;
            // CustomerPhoneNumber is preferred, and the mobile number is used only when it is null
            // or empty; a non-viable result leaves ShippingPhoneNumber unset.
            var phone = orderWithItems.CustomerPhoneNumber.IsNotNullOrEmpty()
                ? orderWithItems.CustomerPhoneNumber
                : orderWithItems.CustomerContactMobileNumber;
            if (phone.IsNotNullOrEmpty())
            {
                if (PhoneNumberUtil.IsViablePhoneNumber(phone))
                {
                    itemList.ShippingPhoneNumber =
                        PhoneNumberUtil.Normalize(phone);
                }
            }
        }

        return itemList;
    }
}
