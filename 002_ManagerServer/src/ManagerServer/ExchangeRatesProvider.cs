/*
 * Looks up exchange rates relative to a chosen base currency and caches the answers per currency
 * and date. The constructor gives each built-in currency a default rate at DateTime.MinValue,
 * divided by the base currency's own rate. It then appends the stored rates in ascending date
 * order, and Get relies on that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Manager.Model;
using Manager.Model.Master;

namespace ManagerServer.Extensions
{
	public sealed class ExchangeRatesProvider
	{
		/// <summary>
		/// When null, the constructor loads no rates and Get returns 1 for every call.
		/// </summary>
		private Currencies.InBuiltCurrency baseCurrency;
		private Dictionary<Guid, Dictionary<DateTime, decimal>> cache = new Dictionary<Guid, Dictionary<DateTime, decimal>>();
		private Dictionary<Guid, List<Tuple<DateTime, decimal>>> exchangeRates = new Dictionary<Guid, List<Tuple<DateTime, decimal>>>();

		public ExchangeRatesProvider(Currencies.InBuiltCurrency baseCurrency, ExchangeRates[] source)
		{
			this.baseCurrency = baseCurrency;

			if (baseCurrency != null)
			{
				foreach (var c in Currencies.Values)
				{
					exchangeRates.Add(c.Key, new List<Tuple<DateTime, decimal>>());
					var rate = c.ExchangeRate;
					// Rebases the default rate: a currency at 2.5 against a base at 1.25 becomes
					// 2.0, rounded to four places.
					if (baseCurrency.ExchangeRate != 1)
					{
						rate = Math.Round(rate / baseCurrency.ExchangeRate, 4);
					}
					exchangeRates[c.Key].Add(new Tuple<DateTime, decimal>(DateTime.MinValue, rate));
				}

				foreach (var x in source.OrderBy(x => x.Date))
				{
					if (x.Rates != null)
					{
						foreach (var r in x.Rates)
						{
							if (r.Rate.HasValue)
							{
								exchangeRates[r.Currency].Add(new Tuple<DateTime, decimal>(x.Date, r.Rate.Value));
							}
						}
					}
				}
			}
		}

		public decimal Get(Guid? currency, DateTime date)
		{
			if (baseCurrency == null)
				return 1;

			if (!currency.HasValue)
				return 1;

			if (baseCurrency.Key == currency.Value)
			{
				return 1;
			}
			else
			{
				if (!cache.ContainsKey(currency.Value))
					cache.Add(currency.Value, new Dictionary<DateTime, decimal>());
				if (!cache[currency.Value].ContainsKey(date))
				{
					// Takes the latest entry dated on or before the date: with entries at
					// MinValue, day 10 and day 20, a query for day 15 returns the day-10 rate.
					var value = exchangeRates[currency.Value].Last(x => x.Item1 <= date).Item2;
					cache[currency.Value].Add(date, value);
				}
				return cache[currency.Value][date];
			}
		}
	}
}
