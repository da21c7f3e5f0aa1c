/*
 * Builds the remittance advice report: one row per supplier payment, showing its date, supplier
 * name and total amount, newest first. GetRows looks up the file's suppliers, then narrows the
 * accrual-basis general ledger to nonzero payment lines on accounts payable or supplier credits
 * for a known supplier. Each row opens a remittance advice view for its transaction, supplier and
 * date.
 */
using System.Linq;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.RemittanceAdvice
{
    internal sealed class RemittanceAdviceList : Table2
    {
        protected override string GetTitle()
        {
            return Strings.RemittanceAdvices;
        }

        protected override Column[] GetColumns()
        {
            return new[]
                {
                    new Column { Name = Strings.Date, Type = typeof (System.DateTime) },
                    new Column { Name = Strings.Supplier },
                    new Column { Name = Strings.Amount, IsBold = true, Type = typeof (decimal) }
                };
        }

        protected override Row[] GetRows()
        {
            // Keyed by supplier key, so each transaction's supplier can be checked, named and
            // given its currency without another search.
            var suppliers = Objects.Get (FileID.Value).OfType<Supplier>().ToDictionary (x => x.Key);

            // Lines sharing a transaction key, supplier and date merge into one row with their
            // amounts summed; for example, lines of 100 and -20 give 80.
            var transactions = Manager.Query.GeneralLedgerTransactions
                .GetAllGeneralLedgerTransactions (Objects, FileID.Value, AccountingBasis.Accrual)
                .Where (x => x.Type == TransactionType.Payment && x.AccountAmount != 0)
                .ToArray()
                .Where (x => x.Account == ChartOfAccounts.AccountsPayable || x.Account == ChartOfAccounts.SupplierCredits)
                .ToArray()
                .Where (x => x.Supplier.HasValue && suppliers.ContainsKey (x.Supplier.Value))
                .ToArray()
                .GroupBy (x => new { Key = x.Key.Value, Supplier = x.Supplier.Value, x.Date })
                .Select (x => new { x.Key.Key, x.Key.Date, x.Key.Supplier, Amount = x.Sum (y => y.AccountAmount), })
                .OrderByDescending (x => x.Date)
                .ToArray();

            var baseCurrency = BaseCurrencyExtensions.GetBaseCurrencyGuid (this);

            // The amount takes the supplier's currency, or the base currency if the supplier has
            // none; with no base currency, no currency is attached.
            return transactions
                .Select (x => new Row
                {
                    View = new RemittanceAdviceView { FileID = FileID, Transaction = x.Key, Supplier = x.Supplier, Date = x.Date },
                    Cells = new[]
                    {
                        new Cell { Value = x.Date },
                        new Cell { Value = suppliers[x.Supplier].Name },
                        new Cell { Value = new CurrencyAmount(x.Amount, (baseCurrency != null) ? (suppliers[x.Supplier].Currency ?? baseCurrency) : null) }
                    }
                })
                .ToArray();
        }
    }
}
