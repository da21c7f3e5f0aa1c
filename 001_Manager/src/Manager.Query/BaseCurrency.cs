/*
 * Reads a file's chosen base currency from its stored settings.
 */
namespace Manager.Query
{
    using System;
    using System.Linq;

    public static class BaseCurrency
    {
        // The business's base currency; null when none is chosen.
        public static Guid? GetBaseCurrency(ApplicationData objects, Guid fileId)
        {
            // SingleOrDefault throws if two BaseCurrency objects carry the setting key.
            var baseCurrency = objects.Get(fileId).OfType<Manager.Model.BaseCurrency>().SingleOrDefault(x => x.Key == Serialization.BaseCurrency);
            return baseCurrency == null ? null : baseCurrency.Currency;
        }
    }
}
