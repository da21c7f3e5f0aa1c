/*
 * Lists billable expenses by reading the accrual general ledger rather than the BillableExpense
 * records. Every line on the billable expenses asset account that has a Disbursement key is
 * grouped by that key into one row. The earliest line of each group gives the row's date,
 * customer, description and view link, and the lines' account amounts are summed. The
 * BillableExpense record with the same key, if there is one, only decides the status.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.BillableExpenses
{
    using System;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using ManagerServer.Extensions;
    using ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices;

    // The Billable expenses tab: each billable expense (the lines of purchases, payments or journal entries on the
    // billable expenses account for a customer, by their Disbursement key) with its date, customer, description, amount
    // and status, as Manager.Query.Disbursements reads them; Edit sets the status (BillableExpenseForm), View opens the
    // document the expense comes from.
    sealed class BillableExpenses : Table2
    {
        protected override string GetTitle()
        {
            return Strings.BillableExpenses;
        }

        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column { Name = Strings.Date, Type = typeof(DateTime) },
                new Column { Name = Strings.Customer },
                new Column { Name = Strings.Description, IsOptional = true },
                new Column { Name = Strings.Amount, Type = typeof(decimal), IsBold = true },
                new Column { Name = Strings.Status },
            };
        }

        protected override Row[] GetRows()
        {
            var referrer = ToReferrer();
            var baseCurrency = this.GetBaseCurrencyGuid();
            var objects = Objects.Get(FileID.Value);
            var customers = objects.OfType<Customer>().ToDictionary(x => x.Key);
            var salesInvoices = objects.OfType<SalesInvoice>().ToDictionary(x => x.Key);
            var billableExpenses = objects.OfType<BillableExpense>().ToDictionary(x => x.Key);

            return Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual)
                .Where(x => x.Account == ChartOfAccounts.BillableExpensesAssetAccount && x.Disbursement.HasValue)
                .GroupBy(x => x.Disbursement.Value)
                .OrderByDescending(x => x.Min(y => y.Date))
                .Select(x =>
                {
                    // The earliest line stands for the whole expense. Its view link comes from
                    // GetViewUrl, so it may be null.
                    var first = x.OrderBy(y => y.Date).First();
                    var customer = first.Customer.HasValue && customers.ContainsKey(first.Customer.Value) ? customers[first.Customer.Value] : null;
                    // When no BillableExpense record has this key, the expense shows as
                    // uninvoiced.
                    var billableExpense = billableExpenses.ContainsKey(x.Key) ? billableExpenses[x.Key] : null;

                    // invoiced only while its sales invoice exists, written off only with a write-off date
                    Cell status;
                    if (billableExpense != null && billableExpense.Status == DisbursementStatus.Invoiced && billableExpense.SalesInvoice.HasValue && salesInvoices.ContainsKey(billableExpense.SalesInvoice.Value))
                        status = new Cell { Value = new SpanLabel { Text = Strings.Invoiced, Style = SpanLabelStyle.Success }, HttpHandler = new SalesInvoiceView { FileID = FileID, Key = billableExpense.SalesInvoice.Value } };
                    else if (billableExpense != null && billableExpense.Status == DisbursementStatus.WrittenOff && billableExpense.WriteOffDate.HasValue)
                        status = new Cell { Value = new SpanLabel { Text = Strings.WrittenOff, Style = SpanLabelStyle.Danger } };
                    else
                        status = new Cell { Value = new SpanLabel { Text = Strings.Uninvoiced, Style = SpanLabelStyle.Warning } };

                    return new Row
                    {
                        Edit = new BillableExpenseForm { FileID = FileID, Key = x.Key, Referrer = referrer },
                        View = first.GetViewUrl(FileID.Value),
                        Cells = new[]
                        {
                            new Cell { Value = first.Date },
                            new Cell { Value = customer == null ? null : customer.Name },
                            new Cell { Value = first.Description },
                            new Cell { Value = new CurrencyAmount(x.Sum(y => y.AccountAmount), baseCurrency.HasValue && customer != null ? customer.Currency ?? baseCurrency : baseCurrency) },
                            status,
                        }
                    };
                })
                .ToArray();
        }
    }
}
