/*
 * Checks the report pages of a business against one small ledger that the constructor posts before
 * each test, so every expected figure traces back to four journal entries. Most tests post a
 * report form, take the key it returns and render the view page. They then compare whole table
 * rows, flattened to text by Row and Text, and open a drill-down page to find the transactions
 * behind a figure. Tests that need more setup, such as groups, exchange rates or an invoice, add
 * it before posting the report form.
 */
namespace Manager.Tests
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Manager.Model;
    using Manager.Model.Enums;
    using Xunit;

    public class ReportsTests : BusinessTests
    {
        /// <summary>
        /// Keys of the three balance sheet accounts the constructor creates; tests use them to
        /// attach groups and to build drill-down links.
        /// </summary>
        readonly Guid equipment, loan, owner;

        // last year the owner put in equipment and it earned 300; this year fees of 50 went on a loan and sales made 120
        public ReportsTests()
        {
            equipment = Put(new GeneralLedgerAccount { Name = "Equipment", Category = ChartOfAccountsCategory.Assets });
            loan = Put(new GeneralLedgerAccount { Name = "Loan", Category = ChartOfAccountsCategory.Liability });
            owner = Put(new GeneralLedgerAccount { Name = "Owner's equity", Category = ChartOfAccountsCategory.Equity });
            // Each entry debits the first account and credits the second. After all four,
            // equipment holds 1,000 + 300 + 120 = 1,420, the loan 50 and owner's equity 1,000.
            // Profit is 300 for 2025 and 120 - 50 = 70 for 2026.
            Journal("2025-06-01", equipment, owner, 1000);
            Journal("2025-12-01", equipment, Account("Sales"), 300);
            Journal("2026-03-01", Account("Accounting fees"), loan, 50);
            Journal("2026-04-01", equipment, Account("Sales"), 120);
        }

        /// <summary>
        /// Posts a two-line entry with the same amount as a debit on one line and a credit on the
        /// other, so every entry it makes balances.
        /// </summary>
        void Journal(string date, Guid debit, Guid credit, decimal amount)
        {
            Post("journal-entry-form", ("Date", date), ("Lines[0].Account", debit.ToString()), ("Lines[0].Debit", amount.ToString()), ("Lines[1].Account", credit.ToString()), ("Lines[1].Credit", amount.ToString()));
        }

        /// <summary>
        /// Finds the first table row whose raw HTML contains name and returns its text. The
        /// tempered pattern stops each match at the next &lt;/tr&gt;, so it never spans two rows.
        /// Singleline lets it cross line breaks inside a row.
        /// </summary>
        static string Row(string view, string name)
        {
            return Text(Regex.Match(view, "<tr>(?:(?!</tr>).)*" + Regex.Escape(name) + "(?:(?!</tr>).)*</tr>", RegexOptions.Singleline).Value);
        }

        /// <summary>
        /// Replaces each tag with a space and collapses runs of whitespace, so cells read as values
        /// separated by single spaces, e.g. "Total assets 1,420.00 1,300.00".
        /// </summary>
        static string Text(string html)
        {
            return Regex.Replace(Regex.Replace(html, "<[^>]*>", " "), "\\s+", " ").Trim();
        }

        /// <summary>
        /// At 2025-12-31 the 300 earned sits in retained earnings, so equity is 1,000 + 300 =
        /// 1,300. At 2026-12-31 it is 1,000 + 370 = 1,370, matching net assets of 1,420 - 50. The
        /// dash marks the loan having no balance in 2025.
        /// </summary>
        [Fact]
        public void BalanceSheetBalancesWithEarlierProfitInRetainedEarnings()
        {
            Assert.Contains("balance-sheet-list", Page("reports"));
            var report = Post("balance-sheet-form", ("Periods[0].Date", "2026-12-31"), ("Periods[1].Date", "2025-12-31"), ("Description", "Year end"));
            Assert.Contains("Year end", Page("balance-sheet-list"));

            var view = Page("balance-sheet-view?Key=" + report);
            Assert.Equal("Total assets 1,420.00 1,300.00", Row(view, "Total assets"));
            Assert.Equal("Total liabilities 50.00 -", Row(view, "Total liabilities"));
            Assert.Equal("Net assets 1,370.00 1,300.00", Row(view, "Net assets"));
            Assert.Equal("Retained earnings 370.00 300.00", Row(view, "Retained earnings"));
            Assert.Equal("Total equity 1,370.00 1,300.00", Row(view, "Total equity"));
            Assert.Contains("300.00", Page("balance-sheet-transactions?Date=2025-12-31&AccountingBasis=Accrual&AccountID=" + equipment));
            Assert.Contains("370.00", Page("balance-sheet-transactions?Date=2026-12-31&AccountingBasis=Accrual&AccountID=" + ChartOfAccounts.RetainedEarnings));
        }

        /// <summary>
        /// Putting equipment into an asset group makes the classified layout total that group, here
        /// equipment's 1,420 alone.
        /// </summary>
        [Fact]
        public void ClassifiedBalanceSheetGroupsAssets()
        {
            var fixedAssets = Put(new ClassifiedBalanceSheetAssetGroup { Name = "Fixed assets" });
            var account = browser.Application.Objects.Get<GeneralLedgerAccount>(business).Single(x => x.Key == equipment);
            account.ClassifiedBalanceSheetAssetGroup = fixedAssets;
            Put(account);
            var report = Post("balance-sheet-form", ("Periods[0].Date", "2026-12-31"), ("Type", "Classified"));

            Assert.Equal("Total Fixed assets 1,420.00", Row(Page("balance-sheet-view?Key=" + report), "Total Fixed assets"));
        }

        /// <summary>
        /// The 2026 column shows sales of 120 and the fees in brackets as an expense, giving 120 -
        /// 50 = 70. The 2025 column holds only the 300 of sales.
        /// </summary>
        [Fact]
        public void ProfitAndLossShowsThePeriodsIncomeExpensesAndNetProfit()
        {
            Assert.Contains("profit-and-loss-statement-list", Page("reports"));
            var report = Post("profit-and-loss-statement-form", ("Periods[0].From", "2026-01-01"), ("Periods[0].To", "2026-12-31"), ("Periods[1].From", "2025-01-01"), ("Periods[1].To", "2025-12-31"));

            var view = Page("profit-and-loss-statement-view?Key=" + report);
            Assert.Equal("Sales 120.00 300.00", Row(view, "Sales"));
            Assert.Equal("Accounting fees (50.00) -", Row(view, "Accounting fees"));
            Assert.Equal("Net profit 70.00 300.00", Row(view, "Net profit"));
            Assert.Contains("120.00", Page("profit-and-loss-statement-transactions?From=2026-01-01&To=2026-12-31&AccountingBasis=Accrual&Account=" + Account("Sales")));
        }

        /// <summary>
        /// Sales and accounting fees are moved into an income group and an expense group under one
        /// total, so the total is 120 - 50 = 70.
        /// </summary>
        [Fact]
        public void MultiStepGroupsAndTotalsArrangeTheProfitAndLoss()
        {
            var gross = Put(new MultiStepIncomeStatementTotal { Name = "Gross profit", Position = 1 });
            var income = Put(new MultiStepIncomeStatementGroup { Name = "Trading income", Position = 1, MultiStepIncomeStatementTotal = gross });
            var costs = Put(new MultiStepIncomeStatementGroup { Name = "Overheads", Position = 2, IsExpense = true, MultiStepIncomeStatementTotal = gross });
            foreach (var (name, group) in new[] { ("Sales", income), ("Accounting fees", costs) })
            {
                var account = browser.Application.Objects.Get<GeneralLedgerAccount>(business).Single(x => x.Name == name);
                account.MultiStepIncomeStatementGroup = group;
                Put(account);
            }
            var report = Post("profit-and-loss-statement-form", ("Periods[0].From", "2026-01-01"), ("Periods[0].To", "2026-12-31"));

            var view = Page("profit-and-loss-statement-view?Key=" + report);
            Assert.Equal("Total Overheads 50.00", Row(view, "Total Overheads"));
            Assert.Equal("Gross profit 70.00", Row(view, "Gross profit"));
        }

        [Fact]
        public void StatementOfChangesInEquityMovesFromOpeningToClosingBalance()
        {
            // an unpaid invoice makes no profit on cash basis
            Post("sales-invoice-form", ("IssueDate", "2026-05-01"), ("To", Post("customer-form", ("Name", "Alpha Ltd")).ToString()), ("Lines[0].Account", Account("Sales").ToString()), ("Lines[0].Amount", "40"));
            var report = Post("statement-of-changes-in-equity-form", ("Periods[0].From", "2026-01-01"), ("Periods[0].To", "2026-12-31"), ("AccountingBasis", "Cash"));
            Assert.Contains(report.ToString(), Page("statement-of-changes-in-equity-list"));

            var view = Page("statement-of-changes-in-equity-view?Key=" + report);
            Assert.Contains("Profit (loss) for the period 70.00", Text(view));
            // The opening retained earnings on the first day of the period are the 300 earned in
            // 2025.
            Assert.Contains("300.00", Page("statement-of-changes-in-equity-opening-balance-transactions?Date=2026-01-01&Account=" + ChartOfAccounts.RetainedEarnings));
        }

        /// <summary>
        /// Equipment opens 2026 at 1,300 Dr, takes 120 of debits and closes at 1,420 Dr. In the
        /// trial balance, retained earnings carry 2025's 300 as a credit. Both columns total 1,470:
        /// the debits are equipment 1,420 plus fees 50, and the credits are owner 1,000, retained
        /// earnings 300, sales 120 and loan 50.
        /// </summary>
        [Fact]
        public void GeneralLedgerSummaryAndTrialBalanceAgree()
        {
            var summary = Post("general-ledger-summary-form", ("From", "2026-01-01"), ("To", "2026-12-31"));
            Assert.Contains("general-ledger-summary-list", Page("reports"));
            var view = Page("general-ledger-summary-view?Key=" + summary);
            Assert.Equal("Equipment 1,300.00 Dr 120.00 - 120.00 Dr 1,420.00 Dr", Row(view, "Equipment"));
            Assert.Equal("Net profit 70.00 - 70.00 Dr 70.00 Dr", Row(view, "Net profit"));
            Assert.Contains("120.00", Page("general-ledger-summary-transactions?Debits=true&From=2026-01-01&To=2026-12-31&AccountID=" + equipment));

            var trial = Post("trial-balance-form", ("Periods[0].From", "2026-01-01"), ("Periods[0].To", "2026-12-31"));
            var balance = Page("trial-balance-view?Key=" + trial);
            Assert.Equal("Retained earnings - 300.00", Row(balance, "Retained earnings"));
            // Because Row matches on markup, ">Total<" picks only the cell holding exactly that
            // word and not rows such as Total assets.
            Assert.Equal("Total 1,470.00 1,470.00", Row(balance, ">Total<"));
        }

        /// <summary>
        /// The receipt of 100 euros on 2026-03-01 counts as 100 / 2 = 50 dollars at the first rate.
        /// At the 2026-06-30 rate of 1.6 the same balance is worth 100 / 1.6 = 62.50, so
        /// revaluation credits the gain account with 12.50, which reads as -12.5.
        /// </summary>
        [Fact]
        public void ForeignCurrencyBalanceIsRevaluedAtTheNewRate()
        {
            var currencies = Manager.Model.Master.Currencies.Values;
            var euro = currencies.Single(x => x.Code == "EUR").Key;
            Put(new BaseCurrency { Key = Serialization.BaseCurrency, Currency = currencies.Single(x => x.Code == "USD").Key });
            Put(new ExchangeRates { Date = new DateTime(2026, 1, 1), Rates = new[] { new ExchangeRates.ExchangeRate { Currency = euro, Rate = 2 } } });
            Put(new ExchangeRates { Date = new DateTime(2026, 6, 30), Rates = new[] { new ExchangeRates.ExchangeRate { Currency = euro, Rate = 1.6m } } });
            var bank = Put(new BankAccount { Name = "Euro account", Currency = euro });
            Post("receipt-form", ("Date", "2026-03-01"), ("DebitAccount", bank.ToString()), ("Lines[0].Account", Account("Sales").ToString()), ("Lines[0].Amount", "100"));

            Assert.Equal(-12.5m, Balance(ChartOfAccounts.CurrencyGainLoss));
            Assert.Contains("changes-in-foreign-exchange-rates", Page("account-transactions?Account=" + ChartOfAccounts.CurrencyGainLoss));
            Assert.Equal("Foreign exchange gains (losses) 12.50", Row(Page("changes-in-foreign-exchange-rates?Date=2026-06-30"), "Foreign exchange gains"));
        }

        /// <summary>
        /// A SELECT with a WHERE filter returns only the matching customer and never the text
        /// Indexer. A blank query and a query that does not start with SELECT are each refused with
        /// their own message.
        /// </summary>
        [Fact]
        public void CustomQuerySelectsRowsAndRefusesOthers()
        {
            Post("customer-form", ("Name", "Alpha Ltd"), ("Code", "A1"));
            Post("customer-form", ("Name", "Beta Ltd"), ("Code", "B1"));
            Assert.Contains("custom-reports2", Page("reports"));

            var result = browser.Text(browser.Post("custom-reports2?FileID=" + business, ("Query", "SELECT Name, Code FROM Customers WHERE Code == \"B1\"")));
            Assert.Contains("Beta Ltd", result);
            Assert.DoesNotContain("Alpha Ltd", result);
            Assert.DoesNotContain("Indexer", result);
            Assert.Equal("Query cannot be empty", browser.Text(browser.Post("custom-reports2?FileID=" + business, ("Query", " "))));
            Assert.Equal("Query must start with SELECT keyword", browser.Text(browser.Post("custom-reports2?FileID=" + business, ("Query", "DELETE FROM Customers"))));
        }
    }
}
