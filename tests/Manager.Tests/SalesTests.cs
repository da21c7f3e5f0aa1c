/*
 * Checks customers and sales invoices through entry, tax, late fees, payment, credit notes,
 * recurring issue, appearance settings and statements. Three helpers build the form posts.
 * Customer adds any extra fields to a name, Invoice fixes an issue date of 2026-03-01 and the
 * summary "Consulting", and Line prefixes each extra field with its line index. Many tests then
 * read the balances of accounts such as accounts receivable and tax liability, so each expected
 * figure sums every invoice the test has posted so far.
 */
namespace Manager.Tests
{
    using System;
    using System.Linq;
    using Manager.Model;
    using Manager.Model.Enums;
    using Xunit;

    public class SalesTests : BusinessTests
    {
        /// <summary>
        /// The default name "Alpha Ltd" is what several assertions search for in rendered pages.
        /// </summary>
        Guid Customer(string name = "Alpha Ltd", params (string, string)[] more)
        {
            return Post("customer-form", new[] { ("Name", name) }.Concat(more).ToArray());
        }

        /// <summary>
        /// Any pairs in lines go after the header fields, so callers can pass further header
        /// fields, such as late fee settings, ahead of the Line output.
        /// </summary>
        Guid Invoice(Guid customer, string due, params (string, string)[] lines)
        {
            return Post("sales-invoice-form", new[] { ("IssueDate", "2026-03-01"), ("DueDate", due), ("To", customer.ToString()), ("InvoiceSummary", "Consulting") }.Concat(lines).ToArray());
        }

        (string, string)[] Line(int i, decimal amount, params (string, string)[] more)
        {
            // Extra fields are renamed into the line's indexed form, so Line(0, 20, ("Qty", "3"))
            // also adds "Lines[0].Qty" = "3".
            return new[] { ("Lines[" + i + "].Account", Account("Sales").ToString()), ("Lines[" + i + "].Amount", amount.ToString()) }
                .Concat(more.Select(x => ("Lines[" + i + "]." + x.Item1, x.Item2))).ToArray();
        }

        /// <summary>
        /// Alpha owes 75 less its 15 advance, shown as USD 60.00 once the base currency is set.
        /// Beta's 20 stays in euros, so the list cell holds both amounts split by a line break.
        /// Reposting Beta with its Key must rename it.
        /// </summary>
        [Fact]
        public void CustomersAreCreatedEditedAndListedWithTheirBalancesAndDrillDowns()
        {
            var region = Put(new CustomField { Type = Serialization.Customer, Name = "Region" });
            var alpha = Customer("Alpha Ltd", ("CustomFields." + region, "North"));
            var currencies = Manager.Model.Master.Currencies.Values;
            Put(new BaseCurrency { Key = Serialization.BaseCurrency, Currency = currencies.Single(x => x.Code == "USD").Key });
            var beta = Customer("Beta GmbH", ("Currency", currencies.Single(x => x.Code == "EUR").Key.ToString()));
            Post("customer-form?Key=" + beta, ("Key", beta.ToString()), ("Name", "Beta AG"), ("Currency", currencies.Single(x => x.Code == "EUR").Key.ToString()));
            Invoice(alpha, "2026-04-01", Line(0, 75));
            Invoice(beta, "2026-04-01", Line(0, 20));
            Post("receipt-form", ("Date", "2026-03-01"), ("DebitAccount", Post("bank-account-form", ("Name", "Bank")).ToString()), ("Lines[0].Account", ChartOfAccounts.CustomerCredits.ToString()), ("Lines[0].Customer", alpha.ToString()), ("Lines[0].Amount", "15"));

            Assert.Equal("North", browser.Application.Objects.Get<Customer>(business).Single(x => x.Key == alpha).CustomFields[region]);
            var list = Page("customers");
            Assert.Contains("Beta AG", list);
            Assert.Contains("USD 60.00", list);
            Assert.Contains("EUR 20.00", list);
            Assert.Contains("USD 60.00<br />EUR 20.00", list);
            Assert.Contains("75.00", Page("accounts-receivable-transactions?Customer=" + alpha));
            Assert.Contains("15.00", Page("customer-advance-payments?Customer=" + alpha));
            Assert.Contains("Transactions", Page("withholding-tax-receivable?Customer=" + alpha));
            Assert.Contains("Consulting", Page("sales-invoices?Customer=" + alpha));
        }

        /// <summary>
        /// The item line is 3 × 20 = 60, plus 40, so the view shows 100. Editing with Key replaces
        /// the lines with a single line of 90, which becomes the receivable, and a receipt of 90
        /// against the invoice marks it paid in full. A second invoice is then deleted, so one
        /// remains.
        /// </summary>
        [Fact]
        public void InvoiceIsViewedEditedClonedDeletedAndPaidByItsReceipt()
        {
            var alpha = Customer();
            var item = Post("sales-invoice-item-form", ("Name", "Widget"), ("UnitPrice", "20"), ("AccountID", Account("Sales").ToString()));
            var invoice = Invoice(alpha, "2026-04-01", Line(0, 20, ("Item", item.ToString()), ("Qty", "3")).Concat(Line(1, 40)).ToArray());

            var view = Page("sales-invoice-view?Key=" + invoice);
            Assert.Contains("100.00", view);
            Assert.Contains("Acme", view);
            Assert.Contains("100.00", Page("sales-invoice-transactions?SalesInvoice=" + invoice));
            Assert.Contains("Consulting", Page("sales-invoice-form?Source=" + invoice));
            Post("sales-invoice-form?Key=" + invoice, new[] { ("Key", invoice.ToString()), ("IssueDate", "2026-03-01"), ("To", alpha.ToString()) }.Concat(Line(0, 90)).ToArray());
            Assert.Equal(90, Balance(ChartOfAccounts.AccountsReceivable));

            Assert.Contains("Amount=90", view = browser.Text(browser.Get("sales-invoice-view?FileID=" + business + "&Key=" + invoice)));
            var bank = Post("bank-account-form", ("Name", "Cheque account"));
            Post("receipt-form?SalesInvoice=" + invoice, ("Date", "2026-03-05"), ("DebitAccount", bank.ToString()), ("Lines[0].Account", ChartOfAccounts.AccountsReceivable.ToString()),
                ("Lines[0].Customer", alpha.ToString()), ("Lines[0].SalesInvoice", invoice.ToString()), ("Lines[0].Amount", "90"));
            Assert.Contains("Paid in full", Page("sales-invoices"));

            var clone = Invoice(alpha, "2026-04-01", Line(0, 10));
            browser.Post("form-delete?FileID=" + business + "&Key=" + clone);
            Assert.Single(browser.Application.Objects.Get<SalesInvoice>(business));
        }

        /// <summary>
        /// The item autocomplete returns the item's discount and tracking code, and the invoice
        /// form script copies both onto the line when an item is picked.
        /// </summary>
        [Fact]
        public void PickedItemFillsTheLineWithItsDiscountAndTrackingCode()
        {
            var code = Put(new TrackingCode { Name = "North" });
            Post("sales-invoice-item-form", ("Name", "Travel day"), ("UnitPrice", "200"), ("Discount", "10"), ("TrackingCode", code.ToString()));

            var item = Page("sales-invoice-item-autocomplete?Term=Travel");
            Assert.Contains("\"Discount\": \"10\"", item);
            Assert.Contains("\"TrackingCode\": \"" + code + "\"", item);
            var form = Page("sales-invoice-form");
            Assert.Contains("self.Discount(data.Discount)", form);
            Assert.Contains("self.TrackingCode({ id: data.TrackingCode", form);
        }

        /// <summary>
        /// Two at 50 less a 10% discount is 90, and 10% tax on top gives 99. When amounts include
        /// tax, the 110 holds 10 of tax, so receivables add 110 and tax liability is credited with
        /// 9 + 10.
        /// </summary>
        [Fact]
        public void InvoiceTotalsAddOrIncludeTaxAfterTheDiscount()
        {
            var gst = Put(new TaxCode { Name = "GST", Rate = 10 });
            var alpha = Customer();
            Invoice(alpha, "2026-04-01", Line(0, 50, ("Qty", "2"), ("Discount", "10"), ("TaxCode", gst.ToString())));
            Assert.Equal(99, Balance(ChartOfAccounts.AccountsReceivable));

            Invoice(alpha, "2026-04-01", new[] { ("AmountsIncludeTax", "true") }.Concat(Line(0, 110, ("TaxCode", gst.ToString()))).ToArray());
            Assert.Equal(99 + 110, Balance(ChartOfAccounts.AccountsReceivable));
            Assert.Equal(-9 - 10, Balance(ChartOfAccounts.TaxLiability));

            // a withholding component takes its negative rate off the line
            var withheld = Put(new TaxCode { Name = "GST less withholding", Components = new[] { new TaxCode.Component { Name = "GST", Rate = 10 }, new TaxCode.Component { Name = "Withholding", Rate = -2 } } });
            var invoice = Invoice(alpha, "2026-04-01", Line(0, 100, ("TaxCode", withheld.ToString())));
            // 100 plus 10% GST less 2% withholding is 100 + 10 - 2 = 108.
            Assert.Equal(99 + 110 + 108, Balance(ChartOfAccounts.AccountsReceivable));
            Assert.Contains("108.00", Page("sales-invoice-view?Key=" + invoice));
        }

        /// <summary>
        /// At 1% a month on 100 with a due date of 2026-03-31, a fee of 1 is credited on 2026-04-30
        /// and again on 2026-05-31. Only the first two fees are checked.
        /// </summary>
        [Fact]
        public void LatePaymentFeesFallEachMonthFromTheDueDate()
        {
            var alpha = Customer();
            Invoice(alpha, "2026-03-31", new[] { ("LatePaymentFees", "ChargePercentageMonthly"), ("LatePaymentFeesPercentage", "1") }.Concat(Line(0, 100)).ToArray());

            var fees = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(browser.Application.Objects, business, AccountingBasis.Accrual).Where(x => x.Account == ChartOfAccounts.LatePaymentFees).ToArray();
            Assert.Equal(new[] { new DateTime(2026, 4, 30), new DateTime(2026, 5, 31) }, fees.Take(2).Select(x => x.Date));
            Assert.Equal(-1m, fees[0].BaseAmount);
        }

        /// <summary>
        /// A due date of 2026-01-01 must read as overdue. A credit note opened from the invoice
        /// prefills its customer and amount. Posting one for 60 linked to the invoice clears the
        /// receivable and marks the invoice paid.
        /// </summary>
        [Fact]
        public void StatusIsOverdueByTheDueDateAndPaidByACreditNote()
        {
            var alpha = Customer();
            var invoice = Invoice(alpha, "2026-01-01", Line(0, 60));
            Assert.Contains("days overdue", Page("sales-invoices"));

            var form = Page("credit-note-form?Source=" + invoice);
            Assert.Contains("Alpha Ltd", form);
            Assert.Contains("Amount(\"60\")", form);
            Post("credit-note-form", ("IssueDate", "2026-03-02"), ("To", alpha.ToString()), ("Lines[0].Account", Account("Sales").ToString()), ("Lines[0].Amount", "60"), ("Lines[0].SalesInvoice", invoice.ToString()));
            Assert.Equal(0, Balance(ChartOfAccounts.AccountsReceivable));
            Assert.Contains("Paid in full", Page("sales-invoices"));
            Assert.Contains("60.00", Page("credit-notes"));
        }

        /// <summary>
        /// The first invoice date is two months before today with a monthly period, so the dates
        /// two months ago, one month ago and today are all due. The two posts together leave
        /// exactly three invoices and move the next date to one month after today.
        /// </summary>
        [Fact]
        public void RecurringInvoiceIssuesEachDueInvoiceOnce()
        {
            var alpha = Customer();
            var today = DateTimeWithTimeZone.Today;
            Post("recurring-sales-invoice-form", new[] { ("NextInvoice", today.AddMonths(-2).ToString("yyyy-MM-dd")), ("PeriodNumber", "1"), ("PeriodType", "Months"), ("To", alpha.ToString()) }.Concat(Line(0, 30)).ToArray());
            Assert.Contains("recurring invoice pending", Page("sales-invoices"));
            Assert.Contains("Alpha Ltd", Page("pending-recurring-invoices"));

            browser.Post("pending-recurring-invoices?FileID=" + business);
            browser.Post("pending-recurring-invoices?FileID=" + business);
            Assert.Equal(3, browser.Application.Objects.Get<SalesInvoice>(business).Count());
            Assert.DoesNotContain("recurring invoice pending", Page("sales-invoices"));
            Assert.Equal(today.AddMonths(1), browser.Application.Objects.Get<RecurringSalesInvoice>(business).Single().NextInvoice);
        }

        /// <summary>
        /// Saved defaults for notes, tax-inclusive amounts and the theme must prefill a new invoice
        /// form. An invoice for 5 gets BalanceDueInWords "Five", and the ajax view renders posted
        /// markup with the customer's name and that word.
        /// </summary>
        [Fact]
        public void InvoiceSettingsShowOnTheInvoice()
        {
            Post("sales-invoice-default-notes-form?Key=" + Serialization.SalesInvoiceDefaultNotes, ("Key", Serialization.SalesInvoiceDefaultNotes.ToString()), ("Value", "Thank you for your business"));
            Post("sales-invoice-amounts-tax-inclusive-default-form?Key=" + Serialization.SalesInvoiceAmountsTaxInclusiveDefault, ("Key", Serialization.SalesInvoiceAmountsTaxInclusiveDefault.ToString()), ("Value", "true"));
            var theme = Post("html-theme-form", ("Name", "Plain"), ("HTML", "<h1 data-bind=\"text: BalanceDueInWords\"></h1>"));
            Post("sales-invoice-default-html-theme-form?Key=" + Serialization.SalesInvoiceDefaultHtmlTheme, ("Key", Serialization.SalesInvoiceDefaultHtmlTheme.ToString()), ("HtmlTheme", theme.ToString()));
            Post("view-template-form", ("Name", "Short"), ("Markup", "<b>{{ customer.name }}</b>"));
            Assert.Contains("Plain", Page("html-themes"));
            Assert.Contains("Short", Page("view-templates"));

            var form = Page("sales-invoice-form");
            Assert.Contains("Thank you for your business", form);
            Assert.Contains("AmountsIncludeTax(true)", form);
            Assert.Contains(theme.ToString(), form);
            var invoice = Invoice(Customer(), "2026-04-01", new[] { ("HtmlTheme", theme.ToString()) }.Concat(Line(0, 5)).ToArray());
            var view = Page("sales-invoice-view?Key=" + invoice);
            Assert.Contains("BalanceDueInWords: \"Five\"", view);
            Assert.Contains("<h1 data-bind", view);
            Assert.Contains("<b>Alpha Ltd</b> Five", browser.Text(browser.Post("sales-invoice-ajax-view?FileID=" + business, ("Key", invoice.ToString()), ("Markup", "<b>{{ customer.name }}</b> {{ balance_due_in_words }}"))));
        }

        /// <summary>
        /// Each statements form post is followed to its RedirectLocation, and the statement is read
        /// from that page.
        /// </summary>
        [Fact]
        public void CustomerStatementsListTransactionsAndUnpaidInvoices()
        {
            var alpha = Customer();
            Invoice(alpha, "2026-04-01", Line(0, 45));

            var transactions = browser.Post("customer-statements-form?FileID=" + business, ("StatementType", "Transactions"), ("From", "2026-01-01"), ("To", "2026-12-31")).RedirectLocation;
            Assert.Contains("45.00", browser.Text(browser.Get(transactions)));
            var unpaid = browser.Post("customer-statements-form?FileID=" + business, ("StatementType", "UnpaidInvoices"), ("To", "2026-12-31")).RedirectLocation;
            Assert.Contains("Alpha Ltd", browser.Text(browser.Get(unpaid)));
            var statement = Page("customer-statement?Customer=" + alpha + "&From=2026-01-01&To=2026-12-31");
            Assert.Contains("45.00", statement);
            Assert.Contains("email-modal", statement);
        }

        /// <summary>
        /// A starting balance of -80 with a start date of 2026-01-01 becomes an invoice dated the
        /// day before, 2025-12-31, leaving 80 receivable. Only this page load comes between setup
        /// and reading the invoice.
        /// </summary>
        [Fact]
        public void NegativeStartingBalancesBecomeInvoicesBeforeTheStartDate()
        {
            Put(new StartDate { Key = Serialization.StartDate, Date = new DateTime(2026, 1, 1) });
            Put(new Customer { Name = "Alpha Ltd", HasStartingBalance = true, StartingBalance = -80 });
            Page("convert-credits-to-invoices");

            var invoice = browser.Application.Objects.Get<SalesInvoice>(business).Single();
            Assert.Equal(new DateTime(2025, 12, 31), invoice.IssueDate);
            Assert.Equal(80, Balance(ChartOfAccounts.AccountsReceivable));
        }
    }
}
