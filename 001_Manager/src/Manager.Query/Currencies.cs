namespace Manager.Query
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Model;

    public static class Currencies
    {
        // The in-built currencies other than the base currency that customers, suppliers, employees, bank and cash
        // accounts or general ledger accounts are kept in; none while no base currency is chosen.
        public static Manager.Model.Master.Currencies.InBuiltCurrency[] GetActiveForeignCurrencies(ApplicationData objects, Guid fileId)
        {
            var baseCurrency = BaseCurrency.GetBaseCurrency(objects, fileId);
            if (baseCurrency == null || !Manager.Model.Master.Currencies.Values.Any(x => x.Key == baseCurrency.Value))
            {
                return new Manager.Model.Master.Currencies.InBuiltCurrency[0];
            }

            var entityObjects = objects.Get(fileId);
            var used = new HashSet<Guid?>(
                entityObjects.OfType<Customer>().Select(x => x.Currency)
                    .Concat(entityObjects.OfType<Supplier>().Select(x => x.Currency))
                    .Concat(entityObjects.OfType<Employee>().Select(x => x.Currency))
                    .Concat(entityObjects.OfType<BankAccount>().Select(x => x.Currency))
                    .Concat(entityObjects.OfType<CashAccount>().Select(x => x.Currency))
                    .Concat(entityObjects.OfType<GeneralLedgerAccount>().Select(x => x.Currency)));

            return Manager.Model.Master.Currencies.Values.Where(x => x.Key != baseCurrency.Value && used.Contains(x.Key)).ToArray();
        }
    }
}
