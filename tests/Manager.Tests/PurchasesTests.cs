/*
 * Covers purchasing through the web forms: suppliers, purchase orders and invoices, debit notes,
 * payments, credit allocation, opening balances and printable statements. The constructor creates
 * one supplier. The helpers build invoice lines against Printing and stationery, post invoices
 * with fixed dates, and pay from a new bank account. Payable reports what is owed to suppliers as
 * a positive number, so each test can compare the outstanding total with simple arithmetic.
 */
namespace Manager.Tests
{
    using System;
    using System.Linq;
    using Manager.Model;
    using Xunit;

    public class PurchasesTests : BusinessTests
    {
        readonly Guid supplier;

        public PurchasesTests()
        {
            supplier = Post("supplier-form", ("Name", "Stationers Ltd"));
        }

        /// <summary>
        /// Adds header fields dated 1 to 31 March 2026 for the shared supplier, and fields supplies
        /// the lines.
        /// </summary>
        Guid Invoice(params (string, string)[] fields)
        {
            return Post("purchase-invoice-form", new[] { ("IssueDate", "2026-03-01"), ("DueDate", "2026-03-31"), ("From", supplier.ToString()), ("Description", "Paper") }.Concat(fields).ToArray());
        }

        (string, string)[] Line(int i, decimal amount, params (string, string)[] more)
        {
            // Builds the account and amount fields for line i and prefixes each extra pair with
            // its line index. For i = 0, ("Qty", "4") becomes ("Lines[0].Qty", "4").
            return new[] { ("Lines[" + i + "].Account", Account("Printing and stationery").ToString()), ("Lines[" + i + "].Amount", amount.ToString()) }
                .Concat(more.Select(x => ("Lines[" + i + "]." + x.Item1, x.Item2))).ToArray();
        }

        Guid Pay(decimal amount, Guid account, params (string, string)[] more)
        {
            // Each call creates another bank account, so a test that pays twice pays from two
            // accounts.
            var bank = Post("bank-account-form", ("Name", "Cheque account"));
            // account decides the effect. AccountsPayable with a PurchaseInvoice field settles
            // that invoice, while SupplierCredits records an advance payment.
            return Post("payment-form", new[] { ("Date", "2026-03-05"), ("CreditAccount", bank.ToString()), ("Lines[0].Account", account.ToString()), ("Lines[0].Supplier", supplier.ToString()), ("Lines[0].Amount", amount.ToString()) }.Concat(more).ToArray());
        }

        decimal Payable()
        {
            // The payable balance is a credit and so negative in the ledger, and negating it gives
            // the amount owed.
            return -Balance(ChartOfAccounts.AccountsPayable);
        }

        [Fact]
        public void SuppliersAreEditedAndListedWithTheirBalancesAndDrillDowns()
        {
            var other = Post("supplier-form", ("Name", "Printers"));
            Post("supplier-form?Key=" + other, ("Key", other.ToString()), ("Name", "Printers Ltd"), ("Code", "P1"));
            Invoice(Line(0, 45));
            Pay(10, ChartOfAccounts.SupplierCredits);
            // With automatic allocation off, the 10 advance stays as credit instead of reducing
            // the 45 owed, so both amounts appear on the supplier list.
            Put(new AutomaticCreditAllocations { Key = Serialization.AutomaticCreditAllocations, Enabled = false });

            var list = Page("suppliers");
            Assert.Contains("Printers Ltd", list);
            Assert.Contains("45.00", list);
            Assert.Contains("10.00", list);
            Assert.Contains("45.00", Page("accounts-payable-transactions?Supplier=" + supplier));
            Assert.Contains("10.00", Page("supplier-advance-payments?Supplier=" + supplier));
            Assert.Contains("Paper", Page("purchase-invoices?Supplier=" + supplier));
        }

        [Fact]
        public void PurchaseOrderIsListedViewedAndCopiedToAnInvoice()
        {
            Put(new PurchaseInvoiceItem { Name = "Paper" });
            Put(new TaxCode { Name = "GST", Rate = 10 });
            var form = Page("purchase-order-form");
            // Each entry is a fragment of the line editor's column bindings that the order form
            // must contain.
            foreach (var column in new[] { "purchase-invoice-item-autocomplete", "autosize: Description", "select2data: Account", "value: Qty, ", "value: Amount, ", "value: Discount, ", "select2data: TaxCode" })
                Assert.Contains(column, form);
            // Two lines of 30 and 12 make the 42.00 total checked on the view.
            var order = Post("purchase-order-form", new[] { ("Date", "2026-03-01"), ("Supplier", supplier.ToString()), ("Description", "Reams") }.Concat(Line(0, 30)).Concat(Line(1, 12)).ToArray());

            Assert.Contains("Reams", Page("purchase-orders"));
            var view = Page("purchase-order-view?Key=" + order);
            Assert.Contains("42.00", view);
            Assert.Contains("email-modal", view);
            // Source= copies the order into a new invoice form, keeping the supplier and line
            // amounts such as 12.
            var invoice = Page("purchase-invoice-form?Source=" + order);
            Assert.Contains("Stationers Ltd", invoice);
            Assert.Contains("Amount(\"12\")", invoice);
        }

        [Fact]
        public void OrderOfASupplierInAnotherCurrencyIsRoundedInItsCurrency()
        {
            var currencies = Manager.Model.Master.Currencies.Values;
            Put(new BaseCurrency { Key = Serialization.BaseCurrency, Currency = currencies.Single(x => x.Code == "EUR").Key });
            var yen = Post("supplier-form", ("Name", "Tokyo Parts"), ("Currency", currencies.Single(x => x.Code == "JPY").Key.ToString()));
            // Worked: two yen lines of 0.4 each. The expected total of JPY 0 matches each line
            // rounding to 0 in yen, which has no minor unit, whereas rounding their 0.8 sum would
            // give 1.
            Post("purchase-order-form", new[] { ("Date", "2026-03-01"), ("Supplier", yen.ToString()) }.Concat(Line(0, 0.4m)).Concat(Line(1, 0.4m)).ToArray());

            Assert.Contains("JPY 0<", Page("purchase-orders"));
        }

        [Fact]
        public void InvoiceLinesPostToExpenseTaxInventoryAndPayable()
        {
            var gst = Put(new TaxCode { Name = "GST", Rate = 10 });
            var paper = Post("purchase-invoice-item-form", ("Name", "Paper"), ("UnitPrice", "5"), ("AccountID", Account("Printing and stationery").ToString()));
            Assert.Contains("Paper", Page("purchase-invoice-items"));
            var chair = Put(new InventoryItem { Code = "CH1", Name = "Chair" });
            Invoice(Line(0, 5, ("Item", paper.ToString()), ("Qty", "4"), ("TaxCode", gst.ToString()))
                .Concat(new[] { ("Lines[1].Account", ChartOfAccounts.InventoryOnHand.ToString()), ("Lines[1].InventoryItem", chair.ToString()), ("Lines[1].Qty", "2"), ("Lines[1].Amount", "30") }).ToArray());

            Assert.Equal(20, Balance(Account("Printing and stationery")));
            Assert.Equal(2, Balance(ChartOfAccounts.TaxLiability));
            Assert.Equal(60, Balance(ChartOfAccounts.InventoryOnHand));
            Assert.Equal(82, Payable());
        }

        [Fact]
        public void InvoiceIsViewedEditedAndPaidThroughItsPayment()
        {
            var invoice = Invoice(Line(0, 80));
            // Posting again with the key edits the invoice from 80 to 90. Its view then offers a
            // payment link carrying that 90.
            Post("purchase-invoice-form?Key=" + invoice, new[] { ("Key", invoice.ToString()), ("IssueDate", "2026-03-01"), ("From", supplier.ToString()), ("Description", "Paper and toner") }.Concat(Line(0, 90)).ToArray());

            var view = Page("purchase-invoice-view?Key=" + invoice);
            Assert.Contains("Paper and toner", view);
            Assert.Contains("PurchaseInvoice=" + invoice + "&amp;Amount=90", view);
            Assert.Contains("90.00", Page("purchase-invoices"));
            Assert.Contains("Stationers Ltd", Page("payment-form?PurchaseInvoice=" + invoice + "&Amount=90"));
            // Paying the full 90 against the invoice clears the payable and marks it paid in full.
            Pay(90, ChartOfAccounts.AccountsPayable, ("Lines[0].PurchaseInvoice", invoice.ToString()));

            Assert.Equal(0, Payable());
            Assert.Contains("Paid in full", Page("purchase-invoices"));
            Assert.Contains("90.00", Page("purchase-invoice-transactions?PurchaseInvoice=" + invoice));
        }

        [Fact]
        public void DebitNoteAgainstAnInvoiceReducesItsBalanceDue()
        {
            var invoice = Invoice(Line(0, 50));
            // Worked: a 20 debit note linked to the 50 invoice leaves 30 due.
            Post("debit-note-form", new[] { ("IssueDate", "2026-03-03"), ("Supplier", supplier.ToString()), ("PurchaseInvoice", invoice.ToString()), ("Description", "Damaged") }.Concat(Line(0, 20)).ToArray());

            Assert.Equal(30, Payable());
            Assert.Contains("20.00", Page("debit-notes"));
            Assert.Contains("30.00", Page("purchase-invoices"));
        }

        [Fact]
        public void SupplierCreditIsAllocatedToInvoicesOnlyWhenAutomaticAllocationIsOn()
        {
            Invoice(Line(0, 50));
            // Worked: the 20 advance payment is allocated automatically against the 50 invoice,
            // leaving 30. The allocation appears as its own transaction, and its date opens the
            // allocation statement.
            Pay(20, ChartOfAccounts.SupplierCredits);
            Assert.Equal(30, Payable());
            var allocation = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(browser.Application.Objects, business, Manager.Model.Enums.AccountingBasis.Accrual).First(x => x.Type == Manager.Query.TransactionType.AutomaticSupplierCreditAllocation);
            Assert.Contains("automatic-supplier-credit-allocation", Page("accounts-payable-transactions?Supplier=" + supplier));
            var statement = Page("automatic-supplier-credit-allocation?Supplier=" + supplier + "&Date=" + allocation.Date.ToString("yyyy-MM-dd"));
            // The statement shows the 20 of available credit and the 20 applied to the invoice.
            Assert.Matches("Available credit</td><td[^>]*>20.00<", statement);
            Assert.Matches("Invoice #[^<]*</td><td[^>]*>20.00<", statement);

            // Turning automatic allocation off removes the allocation, so the full 50 is owed
            // again.
            Put(new AutomaticCreditAllocations { Key = Serialization.AutomaticCreditAllocations, Enabled = false });
            Assert.Equal(50, Payable());
        }

        [Fact]
        public void InvoiceBeforeTheStartDateIsAnOpeningBalanceAdjustedOnItsForm()
        {
            // Worked: a 70 invoice dated before the 1 January start date posts no expense but is
            // carried as 70 owed. Setting its ConversionBalance to 30 on the opening balance form
            // leaves 40 payable.
            Put(new StartDate { Key = Serialization.StartDate, Date = new DateTime(2026, 1, 1) });
            var invoice = Post("purchase-invoice-form", new[] { ("IssueDate", "2025-12-01"), ("From", supplier.ToString()) }.Concat(Line(0, 70)).ToArray());
            Assert.Equal(0, Balance(Account("Printing and stationery")));
            Assert.Equal(70, Payable());

            Assert.Contains("purchase-invoice-opening-balance-form", Page("purchase-invoice-view?Key=" + invoice));
            Assert.Contains("value: ConversionBalance", Page("purchase-invoice-opening-balance-form?Key=" + invoice));
            Post("purchase-invoice-opening-balance-form?Key=" + invoice, new[] { ("Key", invoice.ToString()), ("IssueDate", "2025-12-01"), ("From", supplier.ToString()), ("ConversionBalance", "30") }.Concat(Line(0, 70)).ToArray());
            Assert.Equal(40, Payable());
        }

        [Fact]
        public void TaxInclusiveDefaultStartsNewInvoices()
        {
            // Posting Value true to the default form makes a new purchase invoice form start with
            // AmountsIncludeTax(true).
            Post("purchase-invoice-amounts-tax-inclusive-default-form?Key=" + Serialization.PurchaseOrderAmountsTaxInclusiveDefault, ("Key", Serialization.PurchaseOrderAmountsTaxInclusiveDefault.ToString()), ("Value", "true"));
            Assert.Contains("AmountsIncludeTax(true)", Page("purchase-invoice-form"));
        }

        [Fact]
        public void SupplierStatementsAndRemittanceAdvicesArePrintable()
        {
            var invoice = Invoice(Line(0, 64));
            Pay(40, ChartOfAccounts.AccountsPayable, ("Lines[0].PurchaseInvoice", invoice.ToString()));

            Assert.Contains("supplier-statements-form", Page("reports"));
            Assert.Contains("value=\"Transactions\"", Page("supplier-statements-form"));
            // The statements form redirects to the generated statement, whose address is read from
            // RedirectLocation and then fetched.
            var transactions = browser.Post("supplier-statements-form?FileID=" + business, ("StatementType", "Transactions"), ("From", "2026-01-01"), ("To", "2026-12-31")).RedirectLocation;
            Assert.Contains("Stationers Ltd", browser.Text(browser.Get(transactions)));
            var unpaid = browser.Post("supplier-statements-form?FileID=" + business, ("StatementType", "UnpaidInvoices"), ("To", "2026-12-31")).RedirectLocation;
            // Worked: 64 invoiced less 40 paid leaves 24 unpaid.
            Assert.Contains("24.00", browser.Text(browser.Get(unpaid)));
            var statement = Page("supplier-statement?Supplier=" + supplier + "&From=2026-01-01&To=2026-12-31");
            Assert.Contains("64.00", statement);
            Assert.Contains("email-modal", statement);

            var list = Page("remittance-advice-list");
            Assert.Contains("40.00", list);
            var payment = browser.Application.Objects.Get<Payment>(business).Single().Key;
            // A remittance advice is addressed by payment key, supplier and date, and shows the 40
            // paid against the 64 invoice.
            var advice = Page("remittance-advice-view?Transaction=" + payment + "&Supplier=" + supplier + "&Date=2026-03-05");
            Assert.Contains("40.00", advice);
            Assert.Contains("64.00", advice);
            Assert.Contains("email-modal", advice);
        }
    }
}
