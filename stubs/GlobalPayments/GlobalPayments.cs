// Replacement of GlobalPayments.Api (the hosted payment page part): only the members src/ uses.
// Serialize builds the HPP request JSON locally, with its SHA-1 hash; no network call is made.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using GlobalPayments.Api.Builders;
using GlobalPayments.Api.Entities;
using Newtonsoft.Json;

namespace GlobalPayments.Api
{
    public class HostedPaymentConfig
    {
        public string Version { get; set; }
        public string ResponseUrl { get; set; }
    }

    public class GpEcomConfig
    {
        public string MerchantId { get; set; }
        public string AccountId { get; set; }
        public string SharedSecret { get; set; }
        public string ServiceUrl { get; set; }
        public HostedPaymentConfig HostedPaymentConfig { get; set; }
    }
}

namespace GlobalPayments.Api.Entities
{
    public enum AddressType { Billing, Shipping }

    public class Address
    {
        public string StreetAddress1 { get; set; }
        public string StreetAddress2 { get; set; }
        public string StreetAddress3 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
    }

    public class HostedPaymentData
    {
        public string CustomerEmail { get; set; }
        public string CustomerPhoneMobile { get; set; }
        public bool? AddressesMatch { get; set; }
    }
}

namespace GlobalPayments.Api.Builders
{
    public class AuthorizationBuilder(GpEcomConfig config, decimal amount)
    {
        private string _currency;
        private HostedPaymentData _data;
        private readonly Dictionary<AddressType, Address> _addresses = new();

        public AuthorizationBuilder WithCurrency(string currency) { _currency = currency; return this; }
        public AuthorizationBuilder WithHostedPaymentData(HostedPaymentData data) { _data = data; return this; }
        public AuthorizationBuilder WithAddress(Address address, AddressType type) { _addresses[type] = address; return this; }

        public string Serialize()
        {
            if (string.IsNullOrEmpty(config.MerchantId) || string.IsNullOrEmpty(config.SharedSecret))
                throw new InvalidOperationException("MerchantId and SharedSecret are required.");
            var timestamp = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
            var orderId = Guid.NewGuid().ToString("N");
            var minor = ((long)Math.Round(amount * 100)).ToString(CultureInfo.InvariantCulture);
            var request = new Dictionary<string, string>
            {
                ["MERCHANT_ID"] = config.MerchantId, ["ACCOUNT"] = config.AccountId, ["ORDER_ID"] = orderId,
                ["AMOUNT"] = minor, ["CURRENCY"] = _currency, ["TIMESTAMP"] = timestamp, ["AUTO_SETTLE_FLAG"] = "1",
                ["HPP_VERSION"] = config.HostedPaymentConfig?.Version, ["MERCHANT_RESPONSE_URL"] = config.HostedPaymentConfig?.ResponseUrl,
                ["HPP_CUSTOMER_EMAIL"] = _data?.CustomerEmail, ["HPP_CUSTOMER_PHONENUMBER_MOBILE"] = _data?.CustomerPhoneMobile,
                ["HPP_ADDRESS_MATCH_INDICATOR"] = _data?.AddressesMatch == null ? null : _data.AddressesMatch.Value ? "TRUE" : "FALSE"
            };
            foreach (var (type, address) in _addresses)
            {
                var prefix = type == AddressType.Billing ? "HPP_BILLING_" : "HPP_SHIPPING_";
                request[prefix + "STREET1"] = address.StreetAddress1;
                request[prefix + "STREET2"] = address.StreetAddress2;
                request[prefix + "STREET3"] = address.StreetAddress3;
                request[prefix + "CITY"] = address.City;
                request[prefix + "STATE"] = address.State;
                request[prefix + "POSTALCODE"] = address.PostalCode;
                request[prefix + "COUNTRY"] = address.Country;
            }

            request["SHA1HASH"] = Sha1(Sha1($"{timestamp}.{config.MerchantId}.{orderId}.{minor}.{_currency}") + "." + config.SharedSecret);
            return JsonConvert.SerializeObject(request.Where(p => p.Value != null).ToDictionary());
        }

        private static string Sha1(string text) =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }
}

namespace GlobalPayments.Api.Services
{
    public class HostedService(GpEcomConfig config)
    {
        public AuthorizationBuilder Charge(decimal amount) => new(config, amount);
    }
}
