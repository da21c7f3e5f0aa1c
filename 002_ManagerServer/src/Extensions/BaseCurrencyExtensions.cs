/*
 * Reads the file's base-currency setting and resolves currency keys against the built-in currency
 * list. GetBaseCurrencyGuid finds the one BaseCurrency object stored under the fixed
 * Serialization.BaseCurrency key. GetBaseCurrency turns that key into a built-in currency, and
 * GetCurrencyCode falls back to it when no explicit key is given.
 */
using System;
using System.Linq;

namespace ManagerServer.Extensions
{
	internal static class BaseCurrencyExtensions
	{
		internal static System.Guid? GetBaseCurrencyGuid(this HttpHandler httpHandler)
		{
			// SingleOrDefault gives null when no such object exists, but throws if more than one
			// has the key.
			var x = httpHandler.Objects.Get(httpHandler.FileID.Value).OfType<Manager.Model.BaseCurrency>().SingleOrDefault(x2 => x2.Key == Manager.Serialization.BaseCurrency);

            if (x == null)
                return null;

            return x.Currency;
        }

		internal static Manager.Model.Master.Currencies.InBuiltCurrency GetBaseCurrency(this HttpHandler httpHandler)
		{
            var key = httpHandler.GetBaseCurrencyGuid();
            if (!key.HasValue)
                return null;

            // Single throws if the stored key matches no built-in currency.
            return Manager.Model.Master.Currencies.Values.Single(x => x.Key == key);
        }

        internal static Manager.Model.Master.Currencies.InBuiltCurrency GetCurrency(this HttpHandler httpHandler, System.Guid? key)
        {
            if (key.HasValue)
                return Manager.Model.Master.Currencies.Values.Single(x => x.Key == key.Value);
            else
                return null;
        }

		/// <summary>
		/// With a key this returns that currency's code; with null it returns the base currency's
		/// code, or null when no base currency is set.
		/// </summary>
		internal static string GetCurrencyCode(this HttpHandler httpHandler, System.Guid? key)
		{
			if (key.HasValue)
				return Manager.Model.Master.Currencies.Values.Single(x => x.Key == key.Value).Code;
            else
            {
                var baseCurrency = httpHandler.GetBaseCurrency();
                if (baseCurrency != null)
                    return baseCurrency.Code;
            }

            return null;
        }
	}
}
