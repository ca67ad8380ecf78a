/*
 * Declares lookups of CurrencyInfo by id or by name, a list of all entries, a settable default
 * currency, and a static Instance with a protected setter.
 */
using Studio.DataModel.Info;
using System.Collections.Generic;

namespace Studio.Application.Services.Backend
{
	public interface ICurrencyInfoService
	{
		public static ICurrencyInfoService Instance { get; protected set; }

		CurrencyInfo DefaultCurrency { get; set; }

		CurrencyInfo GetCurrencyInfoById(int id);

		CurrencyInfo GetCurrencyInfoByName(string name);

		ICollection<CurrencyInfo> GetCurrencyInfos();
	}
}
