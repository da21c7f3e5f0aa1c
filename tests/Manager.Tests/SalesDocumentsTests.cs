/*
 * Checks the sales documents other than invoices: quotes, orders, delivery notes, and billable
 * time and expenses. Tests list, view, edit, clone and copy them into other forms. Each test
 * starts from one customer made by the constructor and builds lines through Lines, which puts
 * every amount on the Sales account. Copying opens a form with Source set to an existing key, and
 * tests read the prefilled values from the page markup. Billable items are followed from
 * uninvoiced to invoiced through both their list pages and the ledger.
 */
namespace Manager.Tests
{
    using System;
    using System.Linq;
    using Manager.Model;
    using Manager.Model.Enums;
    using Manager.Query;
    using Xunit;

    public class SalesDocumentsTests : BusinessTests
    {
        /// <summary>
        /// Key of the customer posted before each test; every document here is addressed to it.
        /// </summary>
        readonly Guid customer;

        public SalesDocumentsTests()
        {
            customer = Post("customer-form", ("Name", "Alpha Ltd"));
        }

        (string, string)[] Lines(params decimal[] amounts)
        {
            // Expands each amount into three indexed fields, so Lines(120, 80) gives six pairs,
            // with descriptions "Part 0" and "Part 1".
            return amounts.SelectMany((x, i) => new[] { ("Lines[" + i + "].Account", Account("Sales").ToString()), ("Lines[" + i + "].Description", "Part " + i), ("Lines[" + i + "].Amount", x.ToString()) }).ToArray();
        }

        /// <summary>
        /// Posts a one-line invoice of 1 to the shared customer, for tests that only need an
        /// invoice to link to.
        /// </summary>
        Guid Invoice()
        {
            return Post("sales-invoice-form", new[] { ("IssueDate", "2026-03-10"), ("To", customer.ToString()) }.Concat(Lines(1)).ToArray());
        }

        /// <summary>
        /// Default notes must show on a new quote form, and enabling the tabs makes the quote view
        /// offer a copy link to each of the six forms. Posting again with Key edits the quote in
        /// place, so the list shows the new summary and the view totals 120 + 80 = 200.
        /// </summary>
        [Fact]
        public void QuoteIsListedViewedClonedAndCopiedWithItsCustomerAndLinesToEveryDocument()
        {
            Post("sales-quote-default-notes-form?Key=" + Serialization.SalesQuoteDefaultNotes, ("Key", Serialization.SalesQuoteDefaultNotes.ToString()), ("Value", "Valid for 30 days"));
            Assert.Contains("Valid for 30 days", Page("sales-quote-form"));
            Put(new Tabs { Key = Serialization.Tabs, SalesOrders = true, SalesInvoices = true, DeliveryNotes = true, PurchaseOrders = true, PurchaseInvoices = true });
            var quote = Post("sales-quote-form", new[] { ("IssueDate", "2026-03-01"), ("To", customer.ToString()), ("QuoteSummary", "Fit-out") }.Concat(Lines(120, 80)).ToArray());
            Post("sales-quote-form?Key=" + quote, new[] { ("Key", quote.ToString()), ("IssueDate", "2026-03-01"), ("To", customer.ToString()), ("QuoteSummary", "Office fit-out") }.Concat(Lines(120, 80)).ToArray());

            Assert.Contains("Office fit-out", Page("sales-quotes"));
            var view = Page("sales-quote-view?Key=" + quote);
            Assert.Contains("200.00", view);
            Assert.Contains("email-modal", view);
            foreach (var form in new[] { "sales-quote-form", "sales-order-form", "sales-invoice-form", "delivery-note-form", "purchase-order-form", "purchase-invoice-form" })
            {
                Assert.Matches(form + "\\?FileID=[^\"]*Source=" + quote, view);
                var copy = Page(form + "?Source=" + quote);
                Assert.Contains("Part 1", copy);
                // Delivery notes are exempt from the check for the second line's amount of 80; the
                // form name serves as the failure message.
                Assert.True(form == "delivery-note-form" || copy.Contains("Amount(\"80\")"), form);
            }
            Assert.Contains("Alpha Ltd", Page("sales-order-form?Source=" + quote));
        }

        /// <summary>
        /// The order's lines total 70 + 30 = 100, and the invoice copied from it keeps the summary
        /// and the first amount.
        /// </summary>
        [Fact]
        public void OrderIsListedViewedAndCopiedToAnInvoice()
        {
            var order = Post("sales-order-form", new[] { ("Date", "2026-03-01"), ("Customer", customer.ToString()), ("Summary", "Spring order") }.Concat(Lines(70, 30)).ToArray());

            Assert.Contains("Spring order", Page("sales-orders"));
            Assert.Contains("100.00", Page("sales-order-view?Key=" + order));
            var invoice = Page("sales-invoice-form?Source=" + order);
            Assert.Contains("Spring order", invoice);
            Assert.Contains("Amount(\"70\")", invoice);
        }

        /// <summary>
        /// Reposting with Key changes the quantity from 4 to 6, which the view must show; the clone
        /// keeps the summary.
        /// </summary>
        [Fact]
        public void DeliveryNoteListsItsItemsAndIsEditedAndCloned()
        {
            var chair = Put(new InventoryItem { Code = "CH1", Name = "Chair" });
            var note = Post("delivery-note-form", ("DeliveryDate", "2026-03-01"), ("Customer", customer.ToString()), ("DeliveryNoteSummary", "Chairs"), ("Lines[0].InventoryItem", chair.ToString()), ("Lines[0].Qty", "4"));
            Post("delivery-note-form?Key=" + note, ("Key", note.ToString()), ("DeliveryDate", "2026-03-01"), ("Customer", customer.ToString()), ("DeliveryNoteSummary", "Chairs"), ("Lines[0].InventoryItem", chair.ToString()), ("Lines[0].Qty", "6"));

            Assert.Contains("Chairs", Page("delivery-notes"));
            var view = Page("delivery-note-view?Key=" + note);
            Assert.Contains("Chair", view);
            Assert.Contains("6", view);
            Assert.Contains("Chairs", Page("delivery-note-form?Source=" + note));
        }

        /// <summary>
        /// Two hours thirty minutes at 40 an hour is 2.5 × 40 = 100. That amount sits in the
        /// unbilled account and in the customer's balance until the entry is linked to an invoice,
        /// and linking brings the unbilled account back to 0.
        /// </summary>
        [Fact]
        public void BillableTimeIsUninvoicedUntilAnInvoiceBillsItAndMovesWorkInProgress()
        {
            var entry = Post("billable-time-entry-form", ("Date", "2026-03-01"), ("Customer", customer.ToString()), ("Description", "Design"), ("Hours", "2"), ("Minutes", "30"), ("HourlyRate", "40"));

            Assert.Contains(">Uninvoiced<", Page("billable-time-entries"));
            Assert.Contains("100.00", Page("customers"));
            Assert.Equal(100, Balance(ChartOfAccounts.BillableTimeUnbilled));
            Assert.Equal(BillableTime.ItemStatus.Uninvoiced, BillableTime.GetBillableTime(browser.Application.Objects, business).Single().Status);

            var invoice = Invoice();
            // The autocomplete must offer the new invoice for the entry's customer before the
            // entry is linked to it.
            Assert.Contains(invoice.ToString(), browser.Text(browser.Get("billable-time-sales-invoice-autocomplete?FileID=" + business + "&Customer=" + customer)));
            Post("billable-time-entry-form?Key=" + entry, ("Key", entry.ToString()), ("Date", "2026-03-01"), ("Customer", customer.ToString()), ("Description", "Design"), ("Hours", "2"), ("Minutes", "30"), ("HourlyRate", "40"), ("SalesInvoice", invoice.ToString()));

            Assert.Contains(">Invoiced<", Page("billable-time-entries"));
            Assert.Equal(BillableTime.ItemStatus.Invoiced, BillableTime.GetBillableTime(browser.Application.Objects, business).Single().Status);
            Assert.Equal(0, Balance(ChartOfAccounts.BillableTimeUnbilled));
        }

        /// <summary>
        /// The payment line on the billable expenses asset account names a customer, which yields
        /// the expense item read from the payment's first line. Invoicing it for 42 against the 35
        /// spent credits the 7 difference to the billable expenses income account, which reads as
        /// -7, and leaves suspense at 0.
        /// </summary>
        [Fact]
        public void BillableExpenseIsUninvoicedUntilAnInvoiceBillsIt()
        {
            var bank = Post("bank-account-form", ("Name", "Cheque account"));
            Post("payment-form", ("Date", "2026-03-02"), ("CreditAccount", bank.ToString()), ("Payee", "Courier"), ("Description", "Freight"),
                ("Lines[0].Account", ChartOfAccounts.BillableExpensesAssetAccount.ToString()), ("Lines[0].Customer", customer.ToString()), ("Lines[0].Amount", "35"));
            var expense = browser.Application.Objects.Get<Payment>(business).Single().Lines[0].Disbursement.Value;

            Assert.Contains(">Uninvoiced<", Page("billable-expenses"));
            Assert.Equal(Disbursements.ItemStatus.Uninvoiced, Disbursements.GetDisbursements(browser.Application.Objects, business).Single().Status);

            var invoice = Post("sales-invoice-form", ("IssueDate", "2026-03-10"), ("To", customer.ToString()), ("Lines[0].Account", ChartOfAccounts.BillableExpensesAssetAccount.ToString()), ("Lines[0].Amount", "42"));
            Post("billable-expense-form?Key=" + expense, ("Key", expense.ToString()), ("Status", "Invoiced"), ("SalesInvoice", invoice.ToString()));
            Assert.Contains(">Invoiced<", Page("billable-expenses"));
            Assert.Equal(Disbursements.ItemStatus.Invoiced, Disbursements.GetDisbursements(browser.Application.Objects, business).Single().Status);
            Assert.Equal(0, Balance(ChartOfAccounts.Suspense));
            Assert.Equal(-7, Balance(ChartOfAccounts.BillableExpensesIncomeAccount));
        }

        /// <summary>
        /// 10.30 plus 10% tax is 11.33, and nearest rounding brings the total to 11.00. The list
        /// must show the same rounded figure as the view.
        /// </summary>
        [Fact]
        public void RoundedTaxedQuoteIsListedWithTheTotalOfItsView()
        {
            var gst = Put(new TaxCode { Name = "GST", Rate = 10 });
            var quote = Post("sales-quote-form", ("IssueDate", "2026-03-01"), ("To", customer.ToString()), ("RoundingMethod", "Nearest"), ("Lines[0].Account", Account("Sales").ToString()), ("Lines[0].Amount", "10.30"), ("Lines[0].TaxCode", gst.ToString()));

            Assert.Contains("11.00", Page("sales-quote-view?Key=" + quote));
            Assert.Contains("11.00", Page("sales-quotes"));
        }
    }
}
