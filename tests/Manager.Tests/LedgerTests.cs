/*
 * Checks general ledger postings without the web front end. Each test stores model objects
 * straight into an ApplicationData kept in a fresh temporary folder, then reads them back through
 * GetAllGeneralLedgerTransactions on the accrual basis. The constructor seeds one business with a
 * revenue account, a customer and a bank account whose keys the tests reuse, and Dispose deletes
 * the folder. Balances are sums of BaseAmount per account, with debits positive and credits
 * negative.
 */
namespace Manager.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using Manager.Model;
    using Manager.Model.Enums;
    using Manager.Query;
    using Xunit;

    public class LedgerTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets a new folder, so tests never share stored data.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "manager-tests-" + Guid.NewGuid());

        readonly ApplicationData objects;

        readonly Guid business = Guid.NewGuid();

        readonly Guid sales = Guid.NewGuid();

        readonly Guid customer = Guid.NewGuid();

        readonly Guid bank = Guid.NewGuid();

        public LedgerTests()
        {
            objects = new ApplicationData(folder);
            objects.Put(business, new GeneralLedgerAccount { Key = sales, Name = "Sales", Category = ChartOfAccountsCategory.Revenue });
            objects.Put(business, new Customer { Key = customer, Name = "Acme" });
            objects.Put(business, new BankAccount { Key = bank, Name = "Bank" });
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Stores a single-line sales invoice to the shared customer, posting amount to Sales,
        /// optionally taxed, and returns the key Put gives back.
        /// </summary>
        Guid Invoice(DateTime date, decimal amount, Guid? taxCode = null)
        {
            return objects.Put(business, new SalesInvoice { Key = Guid.NewGuid(), IssueDate = date, To = customer, Reference = "1", Lines = new[] { new TransactionLine { Account = sales, Amount = amount, TaxCode = taxCode } } });
        }

        /// <summary>
        /// Sums base-currency amounts, so a zero result can mean either no postings or postings
        /// that cancel.
        /// </summary>
        decimal Balance(Transaction[] transactions, Guid account)
        {
            return transactions.Where(x => x.Account == account).Sum(x => x.BaseAmount);
        }

        [Fact]
        public void TaxedInvoiceAndPartPaymentGiveReceivableTaxIncomeAndBank()
        {
            var tax = objects.Put(business, new TaxCode { Key = Guid.NewGuid(), Name = "VAT", Rate = 10 });
            var invoice = Invoice(new DateTime(2026, 3, 1), 100, tax);
            // Worked: the invoice is 100 plus 10% VAT, so 110 is receivable. Paying 55 against it
            // leaves 55 receivable, credits tax -10 and sales -100, and puts 55 in the bank. All
            // postings sum to 55 - 10 - 100 + 55 = 0.
            objects.Put(business, new Receipt { Key = Guid.NewGuid(), Date = new DateTime(2026, 3, 10), DebitAccount = bank, Lines = new[] { new TransactionLine { Account = ChartOfAccounts.AccountsReceivable, SalesInvoice = invoice, Amount = 55 } } });

            var ledger = objects.GetAllGeneralLedgerTransactions(business, AccountingBasis.Accrual);

            Assert.Equal(55, Balance(ledger, ChartOfAccounts.AccountsReceivable));
            Assert.Equal(-10, Balance(ledger, ChartOfAccounts.TaxLiability));
            Assert.Equal(-100, Balance(ledger, sales));
            Assert.Equal(55, Balance(ledger, ChartOfAccounts.CashAtBank));
            Assert.Equal(0, ledger.Sum(x => x.BaseAmount));
        }

        [Fact]
        public void ForeignCurrencyInvoiceConvertsAtTheBusinessRate()
        {
            var usd = Manager.Model.Master.Currencies.Values.Single(x => x.Code == "USD").Key;
            var eur = Manager.Model.Master.Currencies.Values.Single(x => x.Code == "EUR").Key;
            // The base currency becomes US dollars, while the customer, stored again under the
            // same key, now bills in euros.
            objects.Put(business, new Manager.Model.BaseCurrency { Key = Serialization.BaseCurrency, Currency = usd });
            objects.Put(business, new Customer { Key = customer, Name = "Acme", Currency = eur });
            // Worked: the January rate of 0.8 euros per dollar applies to the March invoice, so
            // 100 EUR / 0.8 = 125 USD base, credited to Sales as -125.
            objects.Put(business, new ExchangeRates { Key = Guid.NewGuid(), Date = new DateTime(2026, 1, 1), Rates = new[] { new ExchangeRates.ExchangeRate { Currency = eur, Rate = 0.8m } } });
            Invoice(new DateTime(2026, 3, 1), 100);

            var ledger = objects.GetAllGeneralLedgerTransactions(business, AccountingBasis.Accrual);

            Assert.Equal(-125, Balance(ledger, sales));
            var receivable = ledger.Single(x => x.Account == ChartOfAccounts.AccountsReceivable);
            // The receivable keeps the invoice's own 100 EUR in AccountAmount, while BaseAmount
            // carries the converted 125.
            Assert.Equal((100m, eur, 125m), (receivable.AccountAmount, receivable.AccountCurrency.Value, receivable.BaseAmount));
        }

        [Theory]
        [InlineData(true, 40)]
        [InlineData(false, 100)]
        public void CustomerCreditIsAllocatedToInvoicesOnlyWhenAutomatic(bool automatic, decimal receivable)
        {
            objects.Put(business, new AutomaticCreditAllocations { Key = Serialization.AutomaticCreditAllocations, Enabled = automatic });
            objects.Put(business, new Receipt { Key = Guid.NewGuid(), Date = new DateTime(2026, 2, 1), DebitAccount = bank, Lines = new[] { new TransactionLine { Account = ChartOfAccounts.CustomerCredits, Customer = customer, Amount = 60 } } });
            Invoice(new DateTime(2026, 3, 1), 100);

            var ledger = objects.GetAllGeneralLedgerTransactions(business, AccountingBasis.Accrual);

            Assert.Equal(receivable, Balance(ledger, ChartOfAccounts.AccountsReceivable));
            Assert.Equal(40 - receivable, Balance(ledger, ChartOfAccounts.CustomerCredits));
        }

        [Fact]
        public void StartDateLeavesOutEarlierTransactions()
        {
            // Worked: the 30 invoice dated before the 1 February start date is dropped, leaving
            // only -100 on Sales and no posting dated earlier.
            objects.Put(business, new Manager.Model.StartDate { Key = Serialization.StartDate, Date = new DateTime(2026, 2, 1) });
            Invoice(new DateTime(2026, 1, 15), 30);
            Invoice(new DateTime(2026, 3, 1), 100);

            var ledger = objects.GetAllGeneralLedgerTransactions(business, AccountingBasis.Accrual);

            Assert.Equal(-100, Balance(ledger, sales));
            Assert.DoesNotContain(ledger, x => x.Date < new DateTime(2026, 2, 1));
        }
    }
}
