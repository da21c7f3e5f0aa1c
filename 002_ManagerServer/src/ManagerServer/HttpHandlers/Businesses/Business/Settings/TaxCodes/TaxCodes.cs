/*
 * Lists every tax code Manager.Query.TaxCodes returns, with its effective rate and a count of
 * accrual-basis ledger transactions using it. The count is linked to TaxCodeTransactions. The list
 * mixes codes that are stored objects with ones that are not, so Edit picks the form from the
 * stored object's type.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.TaxCodes
{
    using System;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;

    // The tax codes a business uses: custom, in-built and UK flat rate codes, each with its form and its transactions.
    sealed class TaxCodes : Table2
    {
        protected override string GetTitle()
        {
            return Strings.TaxCodes;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[] { new TitleButton { Name = Strings.NewTaxCode, HttpHandler = new NewTaxCode { FileID = FileID } } };
        }

        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column { Name = Strings.Name },
                new Column { Name = Strings.Rate, Type = typeof(decimal) },
                new Column { Name = Strings.Transactions, Type = typeof(int) },
            };
        }

        protected override Row[] GetRows()
        {
            var referrer = ToReferrer();
            // Keyed by object key so each listed tax code can be matched to its stored object, if
            // there is one.
            var all = Objects.Get(FileID.Value).ToDictionary(x => x.Key);
            // Fetched once for all rows; each row then scans it, counting transactions whose Tax
            // equals its key.
            var transactions = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual);
            return Manager.Query.TaxCodes.GetTaxCodes(Objects, FileID.Value).Select(x => new Row
            {
                Edit = Edit(all.ContainsKey(x.Key) ? all[x.Key] : null, x.Key, referrer),
                Cells = new[]
                {
                    new Cell { Value = x.Name },
                    new Cell { Value = x.GetEffectiveRate() },
                    new Cell { Value = transactions.Count(y => y.Tax == x.Key), HttpHandler = new TaxCodeTransactions { FileID = FileID, TaxCode = x.Key } },
                }
            }).ToArray();
        }

        /// <summary>
        /// A TaxCode gets TaxCodeForm, and a UK VAT flat rate code gets
        /// UnitedKingdomFlatRateTaxForm. Anything else, including a key with no stored object
        /// (null), gets InBuiltTaxCodeForm.
        /// </summary>
        HttpHandler Edit(Manager.Model.Object taxCode, Guid key, Guid referrer)
        {
            if (taxCode is TaxCode)
                return new TaxCodeForm { FileID = FileID, Key = key, Referrer = referrer };
            if (taxCode is CountryUnitedKingdomVatFlatRateTaxCode)
                return new UnitedKingdomFlatRateTaxForm { FileID = FileID, Key = key, Referrer = referrer };
            return new InBuiltTaxCodeForm { FileID = FileID, Key = key, Referrer = referrer };
        }
    }
}
