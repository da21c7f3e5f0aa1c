/*
 * Lists one sales invoice's accounts receivable postings on the accrual basis, and offers a
 * Receive money button that opens a receipt form prefilled for that invoice. GetTransactions
 * supplies both the list and the button's amount, so the receipt defaults to the value the list's
 * running total ends at.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices
{
    using System;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;

    // A sales invoice's postings to accounts receivable (the invoice, its receipts, credits and late payment fees);
    // the running total ends at the balance due.
    sealed class SalesInvoiceTransactions : TransactionViewer
    {
        public Guid SalesInvoice;

        protected override TitleButton[] GetPrimaryButtons()
        {
            // Looks the invoice up in the file named by FileID; SingleOrDefault throws if two
            // objects of that type share the key.
            var invoice = Objects.Get(FileID.Value).OfType<Manager.Model.SalesInvoice>().SingleOrDefault(x => x.Key == SalesInvoice);
            if (invoice == null)
            {
                // Returns null rather than a button array when the key matches no sales invoice in
                // the file.
                return null;
            }

            // Payer stays null when the invoice has no To or its key names no customer in the
            // file.
            var customer = invoice.To.HasValue ? Objects.Get(FileID.Value).OfType<Customer>().SingleOrDefault(x => x.Key == invoice.To.Value) : null;
            // This sums the same postings the list shows, so postings of 100 and -30 put 70 on the
            // receipt form.
            var balanceDue = GetTransactions().Sum(x => x.AccountAmount);

            return new[]
            {
                new TitleButton
                {
                    Name = Strings.ReceiveMoney,
                    HttpHandler = new ManagerServer.HttpHandlers.Businesses.Business.BankAccounts.ReceiptForm
                    {
                        FileID = FileID,
                        Referrer = ToReferrer(),
                        SalesInvoice = SalesInvoice,
                        Amount = balanceDue,
                        Payer = customer == null ? null : customer.Name
                    }
                }
            };
        }

        protected override Manager.Query.Transaction[] GetTransactions()
        {
            // Both filters are needed: the account keeps only receivable postings, and the invoice
            // key drops every other invoice's receivables.
            return Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual)
                .Where(x => x.Account == ChartOfAccounts.AccountsReceivable && x.SalesInvoice == SalesInvoice)
                .ToArray();
        }
    }
}
