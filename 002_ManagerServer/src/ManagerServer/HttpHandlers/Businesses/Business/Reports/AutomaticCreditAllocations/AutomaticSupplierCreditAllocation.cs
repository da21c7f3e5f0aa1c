/*
 * Builds a one-column statement for a single supplier on a single date that traces supplier credit
 * from what is available to what remains after automatic allocation to invoices. Accrual-basis
 * ledger transactions are read once and kept only when they are on the supplier credits or
 * accounts payable account for this supplier. That array is then filtered again for each section.
 * One running total carries through every section, so the available credit and closing rows are
 * built from the rows above them rather than from separate ledger sums.
 */
using System;
using System.Collections.Generic;
using ManagerServer.Extensions;
using System.Linq;
using ManagerServer.HttpHandlers.Businesses.Business.Reports.Report;
using Manager.Query;
using MTransaction = Manager.Query.Transaction;
using Manager.Model;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.AutomaticCreditAllocations
{
    internal sealed class AutomaticSupplierCreditAllocation : Report.Report
    {
        public override string Name { get { return Manager.Globalization.Strings.CreditAllocationStatement; } }
        /// <summary>
        /// Supplier and Date must be set before GetViewModel. Supplier selects both the ledger
        /// lines and the supplier record, and Date separates earlier balances from same-day
        /// activity.
        /// </summary>
        public Guid Supplier;
        public DateTime Date;
        public override Report.ViewModel GetViewModel()
        {
            var referrer = ToReferrer();
            var transactions = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, Manager.Model.Enums.AccountingBasis.Accrual)                
                .Where(x => x.Account == ChartOfAccounts.SupplierCredits || x.Account == ChartOfAccounts.AccountsPayable)
                .Where(x => x.Supplier == Supplier)
                .ToArray();
            // Single throws unless exactly one supplier has this key, so an unknown Supplier fails
            // the whole report.
            var supplier = Objects.Get<Supplier>(FileID.Value).OfType<Supplier>().Single(x => x.Key == Supplier);
            // Invoices are keyed so the debit note and allocation sections can show references.
            // Those lookups throw if a transaction points at an invoice that is not from this
            // supplier.
            var invoices = Objects.Get<PurchaseInvoice>(FileID.Value).OfType<PurchaseInvoice>().Where(x => x.From == Supplier).ToDictionary(x => x.Key, x => x);
            var report = new Report.ViewModel()
            {
                Subtitle = supplier.Name + " &minus; " + Date.ToLocalShortDisplayString(),
                ShowZeroes = true
            };
            decimal runningTotal = 0m;
            report.Columns.Add(new Report.Column() { Name = Manager.Globalization.Strings.Amount, NumberStyle = NumberStyle.Currency, ShowZero = true });
            // Only credit transactions dated strictly before Date count here. A zero balance adds
            // no row and leaves the running total at zero.
            var openingBalance = transactions.Where(x => x.Account == ChartOfAccounts.SupplierCredits && x.Date < Date).Sum(x => x.AccountAmount);
            if (openingBalance != 0m)
            {
                List<Cell> cells = new System.Collections.Generic.List<Cell>();
                cells.Add(new Cell()
                {
                    Value = openingBalance,
                });
                var row = new Row() { Name = Manager.Globalization.Strings.SupplierCredits + " &minus; " + Manager.Globalization.Strings.Opening_balance, Cells = cells };
                report.Rows.Add(row);
                runningTotal += openingBalance;
            }                
            // Same-day credit movements are listed one by one with links. Debit notes, allocations
            // and expense claims are left out of this list.
            foreach (var t in transactions.Where(x => x.Account == ChartOfAccounts.SupplierCredits && x.Date == Date && x.Type != Manager.Query.TransactionType.DebitNote && x.Type != Manager.Query.TransactionType.AutomaticSupplierCreditAllocation && x.Type != Manager.Query.TransactionType.ExpenseClaim))
            {
                var amount = t.AccountAmount;
                var cells = new List<Cell>();
                cells.Add(new Cell() { HttpHandler = t.GetUrl(FileID.Value, referrer), Value = amount });
                    report.Rows.Add(new Row() { Name = t.Description, Cells = cells });
                runningTotal += amount;
            }                
            // Each debit note posted to accounts payable on Date yields the key of its invoice.
            // Value throws if such a line carries no invoice.
            var creditNotes = transactions.Where(x => x.Account == ChartOfAccounts.AccountsPayable && (x.Type == Manager.Query.TransactionType.DebitNote) && x.Date == Date)
                .Select(x => x.PurchaseInvoice.Value).ToArray();
            for(int i = 0; i < creditNotes.Length; i++)
            {
                var creditNote = creditNotes[i];
                var invoice = invoices[creditNote];
                var invoiceGroup = new GroupRow() { Name = Manager.Globalization.Strings.Invoice + " #" + invoice.Reference, Total = true, TotalLabel = Manager.Globalization.Strings.Overpayment };
                // The invoice's payable balance before Date becomes the group's opening row and is
                // added to the running total.
                var op = transactions.Where(x => x.Date < Date && (x.Account == ChartOfAccounts.AccountsPayable && x.PurchaseInvoice == creditNote)).Sum(x => x.AccountAmount);
                runningTotal += op;
                invoiceGroup.Rows.Add(new Row() { Name = Manager.Globalization.Strings.Opening_balance, Cells = new List<Cell>(new[] { new Cell() { Value = op } }) });
                // Other same-day payable lines for the invoice, excluding the debit note itself,
                // go into both the group and the running total.
                foreach (var ts in transactions.Where(x => x.Date == Date && (x.Account == ChartOfAccounts.AccountsPayable && (x.PurchaseInvoice == creditNote)) && (x.Type != Manager.Query.TransactionType.DebitNote)))
                {
                    var cells = new List<Cell>();
                    cells.Add(new Cell() { Value = ts.AccountAmount, HttpHandler = ts.GetUrl(FileID.Value, referrer) });
                    invoiceGroup.Rows.Add(new Row() { Name = ts.Description, Cells = cells  });
                    runningTotal += ts.AccountAmount;
                }
                report.Rows.Add(invoiceGroup);
            }                
            // Worked example: an opening credit of 100, a same-day credit of 50 and an invoice
            // group of 30 give 180 here.
            Row availableCredit = new Row() { Name = Manager.Globalization.Strings.SupplierCredits + " &minus; " + Manager.Globalization.Strings.AvailableCredit, Emphasis = true };
            availableCredit.Cells.Add(new Cell() { Value = runningTotal });
            report.Rows.Add(availableCredit);
            var allocations = new GroupRow() { Name = Manager.Globalization.Strings.Allocations, Total = true, TotalLabel = Manager.Globalization.Strings.Total, IsLess = true };
            foreach (var t in transactions.Where(x => x.Date == Date && x.Account == ChartOfAccounts.AccountsPayable && x.Type == Manager.Query.TransactionType.AutomaticSupplierCreditAllocation))
            {
                var invoice = invoices[t.PurchaseInvoice.Value];
                var cells = new List<Cell>();
                cells.Add(new Cell() { Value = t.AccountAmount });
                // Allocations are shown with their own sign but subtracted from the running total.
                // Continuing the example, an allocation of 120 leaves 60.
                runningTotal += (t.AccountAmount * -1m);
                allocations.Rows.Add(new Row()
                {
                    Name = Manager.Globalization.Strings.Invoice + " #" + invoice.Reference,
                    Cells = cells,
                });
            }                
            report.Rows.Add(allocations);
            // The closing balance is the running total after allocations, not a fresh ledger
            // query.
            Row closing = new Row() { Name = Manager.Globalization.Strings.SupplierCredits + " &minus; " + Manager.Globalization.Strings.Closing_balance, Emphasis = true };
            closing.Cells.Add(new Cell() { Value = runningTotal });
            report.Rows.Add(closing);
            return report;
        }
    }
}
