/*
 * Checks the tax reports of one business by entering a sale and a purchase through the same forms
 * a user posts, then creating a report and reading its rendered rows back as plain text. Row cuts
 * one table row out of the page HTML and flattens it, so each assertion compares a whole row of
 * labels and amounts. Each test creates its own tax codes, and Trade records an unpaid invoice and
 * a paid bank payment under one code. The expected figures are traced from those amounts and the
 * code's rate. The last test covers tax report definitions posted by title.
 */
namespace Manager.Tests
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Manager.Model;
    using Xunit;

    /// <summary>
    /// The browser and the helpers used here (Post, Put, Page, Account) come from BusinessTests.
    /// </summary>
    public class TaxReportsTests : BusinessTests
    {
        readonly Guid bank;

        /// <summary>
        /// A new instance is made per test, so every test gets its own bank account to pay from and
        /// receive into.
        /// </summary>
        public TaxReportsTests()
        {
            bank = Post("bank-account-form", ("Name", "Cheque account"));
        }

        // an unpaid sales invoice and a paid purchase, their amounts before tax
        Guid Trade(Guid taxCode, decimal sale, decimal purchase)
        {
            // The invoice is never paid, which is what lets accrual and cash reports differ; the
            // payment leaves the bank account under the same tax code.
            var customer = Post("customer-form", ("Name", "Alpha Ltd"));
            Post("sales-invoice-form", ("IssueDate", "2026-03-01"), ("To", customer.ToString()), ("Lines[0].Account", Account("Sales").ToString()), ("Lines[0].Amount", sale.ToString()), ("Lines[0].TaxCode", taxCode.ToString()));
            Post("payment-form", ("Date", "2026-03-02"), ("CreditAccount", bank.ToString()), ("Lines[0].Account", Account("Telephone").ToString()), ("Lines[0].Amount", purchase.ToString()), ("Lines[0].TaxCode", taxCode.ToString()));
            return customer;
        }

        static string Row(string view, string name)
        {
            // Matches from a <tr> whose content contains the name up to its closing </tr> without
            // crossing another </tr>, and Singleline lets the match span lines. Tags then become
            // spaces and whitespace runs collapse, so the row reads as space-separated cells; with
            // no match the result is an empty string.
            var row = Regex.Match(view, "<tr>(?:(?!</tr>).)*" + Regex.Escape(name) + "(?:(?!</tr>).)*</tr>", RegexOptions.Singleline).Value;
            return Regex.Replace(Regex.Replace(row, "<[^>]*>", " "), "\\s+", " ").Trim();
        }

        [Fact]
        public void TaxSummaryCountsAnUnpaidInvoiceOnAccrualBasisOnly()
        {
            var gst = Put(new TaxCode { Name = "GST", Rate = 10 });
            Trade(gst, 200, 55);
            Assert.Contains("tax-summary-list", Page("reports"));

            var accrual = Post("tax-summary-form", ("From", "2026-01-01"), ("To", "2026-12-31"), ("AccountingBasis", "Accrual"));
            // At 10%, the 200 sale carries 20 of tax for a total of 220; the purchase row reads 50
            // net, 5 tax, 55 in total.
            Assert.Equal("GST 200.00 20.00 220.00 50.00 5.00 55.00", Row(Page("tax-summary-view?Key=" + accrual), "GST"));
            var cash = Post("tax-summary-form", ("From", "2026-01-01"), ("To", "2026-12-31"), ("AccountingBasis", "Cash"));
            // On cash basis the unpaid invoice drops out and its three columns show dashes, while
            // the paid purchase stays.
            Assert.Equal("GST - - - 50.00 5.00 55.00", Row(Page("tax-summary-view?Key=" + cash), "GST"));
            // The drill-down pages list the transactions behind each side of the summary.
            Assert.Contains("200.00", Page("tax-summary-sales-transactions?From=2026-01-01&To=2026-12-31&AccountingBasis=Accrual&TaxCode=" + gst));
            Assert.Contains("50.00", Page("tax-summary-purchase-transactions?From=2026-01-01&To=2026-12-31&AccountingBasis=Accrual&TaxCode=" + gst));
        }

        [Fact]
        public void TaxReconciliationMovesTheLiabilityByTaxCollectedPaidAndSettled()
        {
            var gst = Put(new TaxCode { Name = "GST", Rate = 10 });
            Trade(gst, 200, 55);
            // Paying 15 from the bank into the tax liability account settles the balance: 20
            // collected less 5 paid.
            Post("payment-form", ("Date", "2026-03-20"), ("CreditAccount", bank.ToString()), ("Lines[0].Account", ChartOfAccounts.TaxLiability.ToString()), ("Lines[0].Amount", "15"));
            var report = Post("tax-reconciliation-form", ("Periods[0].From", "2026-01-01"), ("Periods[0].To", "2026-12-31"));
            Assert.Contains("tax-reconciliation-list", Page("reports"));

            var view = Page("tax-reconciliation-view?Key=" + report);
            // Collected tax appears in parentheses; tax paid and payments appear without them.
            Assert.Equal("Tax Collected (20.00)", Row(view, "Tax Collected"));
            Assert.Equal("Tax Paid 5.00", Row(view, "Tax Paid"));
            Assert.Equal("Payments 15.00", Row(view, "Payments"));
            Assert.Contains("15.00", Page("tax-reconciliation-transactions?From=2026-01-01&To=2026-12-31&AccountingBasis=Accrual&Payments=true"));
        }

        [Fact]
        public void GstWorksheetTakesSalesAndPurchasesIncludingGst()
        {
            var gst = Put(new TaxCode { Name = "GST", Rate = 10 });
            var free = Put(new TaxCode { Name = "GST free", Rate = 0 });
            Trade(gst, 200, 55);
            // A receipt of 30 under the zero-rate code adds GST-free sales.
            Post("receipt-form", ("Date", "2026-03-03"), ("DebitAccount", bank.ToString()), ("Lines[0].Account", Account("Sales").ToString()), ("Lines[0].Amount", "30"), ("Lines[0].TaxCode", free.ToString()));
            var worksheet = Post("gst-calculation-worksheet-form", ("From", "2026-01-01"), ("To", "2026-12-31"), ("Description", "March quarter"));
            Assert.Contains("gst-calculation-worksheet-list", Page("reports"));
            Assert.Contains("March quarter", Page("gst-calculation-worksheet-list"));

            var view = Regex.Replace(Regex.Replace(Page("gst-calculation-worksheet-view?Key=" + worksheet), "<[^>]*>", " "), "\\s+", " ");
            // G1 takes sales including GST, so 220 from the invoice plus 30 GST-free gives 250;
            // G11 and G20 come from the 55 purchase with its 5 of GST, and the payment is 20 less
            // 5.
            Assert.Contains("G1 Total sales (including any GST) $ 250.00", view);
            Assert.Contains("G3 Other GST-free sales $ 30.00", view);
            Assert.Contains("G9 GST on sales $ 20.00", view);
            Assert.Contains("G11 Non-capital purchases (including any GST) $ 55.00", view);
            Assert.Contains("G20 GST on purchases $ 5.00", view);
            Assert.Contains("9 Your payment $ 15.00", view);
        }

        [Fact]
        public void UkVatReturnBoxesComeFromTheStandardRatedSaleAndPurchase()
        {
            // Puts the in-built UK 20% code into the business so Trade can use its fixed key.
            Put(new InBuiltTaxCode { Key = TaxCodes.UnitedKingdom_VAT_20 });
            Trade(TaxCodes.UnitedKingdom_VAT_20, 200, 60);
            var vatReturn = Post("vat-return-form", ("From", "2026-01-01"), ("To", "2026-12-31"), ("AccountingBasis", "Accrual"));
            Assert.Contains("vat-return-list", Page("reports"));

            var view = Page("vat-return-view?Key=" + vatReturn);
            // 20% of the 200 sale is 40, the 60 purchase splits into 50 net and 10 VAT, and box 5
            // is 40 less 10.
            Assert.Equal("1 VAT due in this period on sales and other outputs 40.00", Row(view, "1 VAT due"));
            Assert.Equal("4 VAT reclaimed in this period on purchases and other inputs 10.00", Row(view, "4 VAT reclaimed"));
            Assert.Equal("5 Net VAT to be paid to HM Revenue & Customs or reclaimed by you 30.00", Row(view, "5 Net VAT"));
            Assert.Equal("6 Total value of sales and all other outputs excluding any VAT 200.00", Row(view, "6 Total value"));
            Assert.Equal("7 Total value of purchases and all other inputs excluding any VAT 50.00", Row(view, "7 Total value"));
        }

        [Fact]
        public void NetherlandsVatReturnSplitsSalesByRate()
        {
            var high = Put(new TaxCode { Name = "BTW 21%", Rate = 21 });
            var low = Put(new TaxCode { Name = "BTW 9%", Rate = 9 });
            // At 21%, 100 of sales carries 21 of tax; the 60.5 purchase splits into 50 and 10.5 of
            // input tax.
            Trade(high, 100, 60.5m);
            // A receipt of 218 at 9% splits into 200 of sales and 18 of tax, the figures expected
            // in box 1b.
            Post("receipt-form", ("Date", "2026-03-03"), ("DebitAccount", bank.ToString()), ("Lines[0].Account", Account("Sales").ToString()), ("Lines[0].Amount", "218"), ("Lines[0].TaxCode", low.ToString()));
            var vatReturn = Post("netherlands-vat-return-form", ("From", "2026-01-01"), ("To", "2026-12-31"));
            Assert.Contains("netherlands-vat-return-list", Page("reports"));

            var view = Page("netherlands-vat-return-view?Key=" + vatReturn);
            Assert.Equal("1a Supplies and services taxed at the standard rate 100.00 21.00", Row(view, "1a Supplies"));
            Assert.Equal("1b Supplies and services taxed at a reduced rate 200.00 18.00", Row(view, "1b Supplies"));
            // 5c is output tax less input tax: 21 plus 18 less 10.5 gives 28.50.
            Assert.Equal("5c Subtotal (5a minus 5b) 28.50", Row(view, "5c Subtotal"));
        }

        [Fact]
        public void TaxReportDefinitionsAreListedAndEdited()
        {
            // Posting without a Key creates a definition and answers with its new key as the body;
            // posting again with that Key edits the same definition.
            var definition = Guid.Parse(browser.Text(browser.Post("tax-report-definition-form", ("Title", "Sales tax return"))));
            browser.Post("tax-report-definition-form?Key=" + definition, ("Key", definition.ToString()), ("Title", "State sales tax return"));

            Assert.Contains("State sales tax return", browser.Text(browser.Get("tax-report-definitions")));
            // The about page links to the definitions list.
            Assert.Contains("tax-report-definitions", browser.Text(browser.Get("about")));
        }
    }
}
