using TorroZo.Common;
using TorroZo.Common.Taxes;
using TorroZo.Data.Taxes;

namespace TorroZo.Core.Taxes
{
	public class TaxManager
	{
		/// <summary>
		/// Get the account level tax rates. If the accountId <= 0, an empty collection will be returned.
		/// </summary>
		/// <param name="pageIndex"></param>
		/// <param name="pageSize"></param>
		/// <param name="accountId"></param>
		/// <param name="countryId"></param>
		/// <param name="taxCategoryId"></param>
		/// <param name="status"></param>
		/// <param name="includeSubCategories"></param>
		/// <param name="skipCache"></param>
		/// <returns></returns>
		public static Task<TaxRateCollection> GetTaxRatesAsync(int pageIndex, int pageSize
			, long accountId, long countryId = 0
			, long taxCategoryId = 0
			, EntityStatus? status = null
			, bool? includeSubCategories = null
			, bool skipCache = false)
		{
			// Non-positive account ids get an empty collection without reaching the data layer.
			if (accountId <= 0)
			{
				return Task.FromResult(new TaxRateCollection());
			}

			return TaxCommand.GetTaxRatesAsync(pageIndex, pageSize, accountId, countryId, taxCategoryId, status,
				includeSubCategories, skipCache);
		}

		public static Task<TaxRate> UpdateTaxRateAsync(TaxRate rate)
		{
			// An update needs the rate and all four ids to be positive. Otherwise null is returned
			// and nothing is written.
			if (rate != null
				&& rate.Id > 0
				&& rate.CountryId > 0
				&& rate.AccountId > 0
				&& rate.TaxCategoryId > 0)
			{
				return TaxCommand.UpdateTaxRateAsync(rate);
			}

			return Task.FromResult((TaxRate)null);
		}

		public static Task<TaxRate> CreateTaxRateAsync(TaxRate rate)
		{
			// Id is not checked on create. Country, account and category ids must all be positive.
			if (rate.CountryId> 0
				&& rate.AccountId > 0
				&& rate.TaxCategoryId > 0)
			{
				return TaxCommand.CreateTaxRateAsync(rate);
			}

			return Task.FromResult((TaxRate)null);
		}

		public static Task<bool> DeleteTaxRateAsync(long rateId)
		{
			if (rateId > 0)
			{
				return TaxCommand.DeleteTaxRateAsync(rateId);
			}
			return Task.FromResult(false);
		}
	}
}
