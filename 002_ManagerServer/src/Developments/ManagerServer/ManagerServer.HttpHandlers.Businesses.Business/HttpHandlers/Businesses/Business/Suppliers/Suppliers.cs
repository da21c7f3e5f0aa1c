/*
 * Builds the supplier list for one business file: the column definitions, then one row per
 * supplier with contact details, the custom fields shown on lists, and accounting totals.
 * GetColumns and GetRows must stay in step, because cells are added by position. Both must use the
 * same custom-field filter and order. GetRows reads every object in the file and the accrual-basis
 * general ledger. It groups these per supplier into invoice counts, accounts payable balances and
 * supplier credit balances, and derives available credit from them.
 */
using Manager.Model;
using ManagerServer.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
namespace ManagerServer.HttpHandlers.Businesses.Business.Suppliers
{
    sealed class Suppliers : Table2
    {
        protected override string GetTitle()
        {
            return Manager.Globalization.Strings.Suppliers;
        }

        protected override Type GetExportableType()
        {
            return typeof(Supplier);
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new TitleButton[]
            {
                new TitleButton
                {
                    Name = Manager.Globalization.Strings.NewSupplier,
                    HttpHandler = new SupplierForm
                    {
                        FileID=FileID,
                        Referrer=ToReferrer()
                    }
                }
            };
        }

        protected override Column[] GetColumns()
        {
            var list = new List<Column>();
            list.Add(new Column { Name = Manager.Globalization.Strings.Code, IsOptional = true, Type = typeof(int) });
            list.Add(new Column { Name = Manager.Globalization.Strings.Name });
            list.Add(new Column { Name = Manager.Globalization.Strings.Telephone, IsOptional = true });
            list.Add(new Column { Name = Manager.Globalization.Strings.EmailAddress, IsOptional = true });

            // Takes supplier custom fields marked DisplayOnList, ordered by Position and then
            // Name. GetRows repeats this query exactly, so the custom-field cells line up with
            // these columns.
            foreach (var customField in Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Manager.Serialization.Supplier && x.DisplayOnList).OrderBy(x => x.Position).ThenBy(x => x.Name))
                list.Add(new Column { Name = customField.Name });

            // These four columns match, in order, the last four cells added per row in GetRows.
            list.Add(new Column { Name = Manager.Globalization.Strings.PurchaseInvoices, IsBold = true, Sum = true, Type = typeof(int) });
            list.Add(new Column { Name = Manager.Globalization.Strings.SupplierCredits, IsBold = true, Sum = true, Type = typeof(decimal) });
            list.Add(new Column { Name = Manager.Globalization.Strings.Accounts_payable, IsBold = true, Sum = true, Type = typeof(decimal) });
            list.Add(new Column { Name = Manager.Globalization.Strings.AvailableCredit, IsBold = true, Sum = true, Type = typeof(decimal), IsOptional = true });

            return list.ToArray();
        }

        protected override Row[] GetRows()
        {
            var referrer = ToReferrer();

            var baseCurrency = this.GetBaseCurrencyGuid();
            // Rows appear in this name order.
            var suppliers = Objects.Get(FileID.Value).OfType<Supplier>().OrderBy(x => x.Name).ToArray();
            var customFields = Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Manager.Serialization.Supplier && x.DisplayOnList).OrderBy(x => x.Position).ThenBy(x => x.Name).ToArray();

            // ToDictionary throws if two suppliers share a Key.
            var suppliersByKey = suppliers.ToDictionary(x => x.Key);
            // Maps each purchase invoice key to its supplier key. Invoices with no From, or whose
            // From is not a supplier in this file, are dropped.
            var purchaseInvoices = Objects.Get(FileID.Value).OfType<PurchaseInvoice>().Where(x => x.From != null && suppliersByKey.ContainsKey(x.From.Value)).ToDictionary(x => x.Key, x => x.From.Value);
            // Suppliers without invoices get no entry, so their count cell stays empty.
            var invoiceCounts = purchaseInvoices.GroupBy(x => x.Value).ToDictionary(x => x.Key, x => x.Count());
            var transactions = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, Manager.Model.Enums.AccountingBasis.Accrual);
            // Sums accounts payable lines for the kept invoices per invoice supplier and negates
            // the total. For example, lines totalling -150 show as a payable of 150. Zero balances
            // are dropped so their cells stay empty.
            var accountsPayables = transactions.Where(x => x.Account == Manager.Model.ChartOfAccounts.AccountsPayable && purchaseInvoices.ContainsKey(x.PurchaseInvoice.Value)).ToArray().GroupBy(x => purchaseInvoices[x.PurchaseInvoice.Value]).Select(x => new { Key = x.Key, Sum = x.Sum(y => y.AccountAmount) * decimal.MinusOne }).Where(x => x.Sum != decimal.Zero).ToDictionary(x => x.Key, x => x.Sum);
            // Supplier credits are grouped by the supplier on the ledger line itself, not through
            // invoices, and are not negated.
            var supplierCredits = transactions.Where(x => (x.Account == ChartOfAccounts.SupplierCredits) && x.Supplier != null).GroupBy(x => x.Supplier.Value).Select(x => new { Key = x.Key, Sum = x.Sum(y => y.AccountAmount) }).Where(x => x.Sum != decimal.Zero).ToDictionary(x => x.Key, x => x.Sum);

            var rows = new Row[suppliers.Length];
            for (var x = 0; x < rows.Length; x++)
            {
                var supplier = suppliers[x];
                var currency = default(Guid?);
                // With no base currency the amounts carry no currency. Otherwise the supplier's
                // own currency is used, falling back to the base currency.
                if (baseCurrency != null)
                    currency = supplier.Currency ?? baseCurrency.Value;

                var availableCredit = (decimal?)null;
                // Available credit is computed only for a positive credit limit. For example, a
                // limit of 1000 with payables of 1200 and credits of 50 gives 1000 - 1200 + 50 =
                // -150.
                if (supplier.CreditLimit != null && supplier.CreditLimit.Value > decimal.Zero)
                {
                    availableCredit = supplier.CreditLimit.Value;
                    if (accountsPayables.ContainsKey(supplier.Key))
                        availableCredit -= accountsPayables[supplier.Key];
                    if (supplierCredits.ContainsKey(supplier.Key))
                        availableCredit += supplierCredits[supplier.Key];
                }

                rows[x] = new Row
                {
                    Inactive = supplier.Inactive,
                    Edit = new SupplierForm
                    {
                        FileID = FileID,
                        Key = suppliers[x].Key,
                        Referrer = referrer
                    }
                };

                var cells = new List<Cell>();
                // Cells must follow the column order of GetColumns.
                cells.Add(new Cell { Value = supplier.Code });
                cells.Add(new Cell { Value = supplier.Name });
                cells.Add(new Cell { Value = supplier.Telephone });
                cells.Add(new Cell { Value = supplier.Email });

                foreach (var customField in customFields)
                {
                    // A supplier with no value for a field shows an empty string.
                    var value = string.Empty;
                    if (supplier.CustomFields != null && supplier.CustomFields.ContainsKey(customField.Key))
                        value = supplier.CustomFields[customField.Key];
                    cells.Add(new Cell { Value = value });

                }

                // The invoice count links to the purchase invoice list filtered to this supplier.
                cells.Add(new Cell { Value = invoiceCounts.ContainsKey(supplier.Key) ? (object)invoiceCounts[supplier.Key] : null, HttpHandler = new ManagerServer.HttpHandlers.Businesses.Business.PurchaseInvoices.PurchaseInvoices { FileID = FileID, Supplier = supplier.Key } });
                cells.Add(new Cell { Value = supplierCredits.ContainsKey(supplier.Key) ? new CurrencyAmount(supplierCredits[supplier.Key], currency) : null, HttpHandler = new SupplierAdvancePayments { FileID = FileID, Supplier = supplier.Key, AccountCurrency = true } });
                cells.Add(new Cell { Value = accountsPayables.ContainsKey(supplier.Key) ? new CurrencyAmount(accountsPayables[supplier.Key], currency) : null, HttpHandler = new AccountsPayableTransactions { FileID = FileID, Supplier = supplier.Key, AccountCurrency = true } });
                // The cell is flagged when available credit is negative, meaning payables net of
                // credits exceed the limit, as in the -150 example.
                cells.Add(new Cell { Value = availableCredit != null ? new CurrencyAmount(availableCredit.Value, currency) : null, IsFlagged = availableCredit != null && availableCredit.Value < decimal.Zero });

                rows[x].Cells = cells.ToArray();
            }

            return rows;
        }
    }
}
