/*
 * Drives bank accounts, cash accounts, receipts, payments, transfers, reconciliation, statement
 * import, bank rules and the bank maintenance pages through the server's form and page URLs, the
 * way a logged-in browser would. Each test builds its own objects in a fresh business from
 * BusinessTests, posts forms, and reads the rendered HTML. It then checks either text on the pages
 * or ledger balances summed straight from the object store. Amounts are chosen so that every
 * expected figure can be worked out by hand from the posted lines.
 */
namespace Manager.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using HttpFramework;
    using Manager.Model;
    using Manager.Model.Enums;
    using Manager.Query;
    using Xunit;

    public class BankingTests : BusinessTests
    {
        /// <summary>
        /// Creates a bank account through its form and returns the key that the form answers with;
        /// the name parameter lets a test keep two accounts apart.
        /// </summary>
        Guid Bank(string name = "Cheque account")
        {
            return Post("bank-account-form", ("Name", name));
        }

        /// <summary>
        /// Posts a receipt that debits the given bank or cash account, with one Sales line for the
        /// whole amount. It uses a fixed date, and the status defaults to Cleared, so callers only
        /// pass Uncleared when a test needs an item still waiting for reconciliation.
        /// </summary>
        Guid Receive(Guid account, decimal amount, BankClearStatus status = BankClearStatus.Cleared)
        {
            return Post("receipt-form", ("Date", "2026-03-01"), ("DebitAccount", account.ToString()), ("BankClearStatus", status.ToString()), ("Lines[0].Account", Account("Sales").ToString()), ("Lines[0].Amount", amount.ToString()));
        }

        [Fact]
        public void BankAccountIsEditedListedViewedAndItsStatementRunsABalance()
        {
            // Creates the account, then edits it by posting the same form with its Key in both the
            // query and the fields, adding an account number.
            var bank = Bank();
            Post("bank-account-form?Key=" + bank, ("Key", bank.ToString()), ("Name", "Cheque account"), ("AccountNumber", "12-3456"));
            Receive(bank, 100);
            Receive(bank, 40, BankClearStatus.Uncleared);

            // The list total is 140.00 because both receipts, the cleared 100 and the uncleared
            // 40, count towards the account's balance. The statement page shows the cleared 100,
            // and the uncleared page shows the 40.
            var list = Page("bank-accounts");
            Assert.Contains("12-3456", list);
            Assert.Contains("140.00", list);
            Assert.Contains("Cheque account", Page("bank-account-view?Key=" + bank));
            Assert.Contains("100.00", Page("bank-statement-transactions?BankAccount=" + bank));
            Assert.Contains("40.00", Page("uncleared-receipts?BankAccount=" + bank));
        }

        [Fact]
        public void ReceiptsPaymentsAndTransfersPostToTheirAccounts()
        {
            var bank = Bank();
            var cash = Post("cash-account-form", ("Name", "Petty cash"));
            // Puts a tax code straight into the object store at rate 10. Its 110 line below then
            // splits into 100 of sales and 10 of tax.
            var gst = browser.Application.Objects.Put(business, new TaxCode { Key = Guid.NewGuid(), Name = "GST", Rate = 10 });
            var receipt = Post("receipt-form", ("Date", "2026-03-01"), ("DebitAccount", bank.ToString()), ("Description", "Takings"),
                ("Lines[0].Account", Account("Sales").ToString()), ("Lines[0].Amount", "110"), ("Lines[0].TaxCode", gst.ToString()),
                ("Lines[1].Account", Account("Interest received").ToString()), ("Lines[1].Amount", "5"));
            var payment = Post("payment-form", ("Date", "2026-03-02"), ("CreditAccount", bank.ToString()), ("Payee", "Stationers"),
                ("Lines[0].Account", Account("Accounting fees").ToString()), ("Lines[0].Amount", "30"), ("Lines[1].Account", Account("Accounting fees").ToString()), ("Lines[1].Amount", "20"));
            // Moves 25 out of the bank account into the cash account, so both ledger control
            // accounts change by the same amount.
            Post("transfer-form", ("Date", "2026-03-03"), ("CreditAccount", bank.ToString()), ("CreditAmount", "25"), ("DebitAccount", cash.ToString()));

            // The bank control account gets 110 + 5 from the receipt, less 30 + 20 from the
            // payment, less the 25 transfer: 115 − 50 − 25 = 40.
            Assert.Equal(115 - 50 - 25, Balance(ChartOfAccounts.CashAtBank));
            Assert.Equal(25, Balance(ChartOfAccounts.CashOnHand));
            // Credits are negative balances: the 110 tax-inclusive line leaves −100 on Sales and
            // −10 on the tax liability account, while the two fee lines add up to a debit of 50.
            Assert.Equal(-100, Balance(Account("Sales")));
            Assert.Equal(-10, Balance(ChartOfAccounts.TaxLiability));
            Assert.Equal(50, Balance(Account("Accounting fees")));
            // The receipt view is checked for its printable area and its email dialog.
            var view = Page("receipt-view?Key=" + receipt);
            Assert.Contains("printable-content", view);
            Assert.Contains("email-modal", view);
            Assert.Contains("Stationers", Page("payment-view?Key=" + payment));
        }

        [Fact]
        public void CashAccountIsListedViewedWithItsTransactions()
        {
            var cash = Post("cash-account-form", ("Name", "Petty cash"));
            Receive(cash, 12);
            // A transfer with no CreditAccount still adds the amount to the cash account. That is
            // why the list shows 12 + 8 = 20.00, while the account's transactions page is checked
            // for the 12.00 receipt.
            Post("transfer-form", ("Date", "2026-03-02"), ("CreditAmount", "8"), ("DebitAccount", cash.ToString()));

            Assert.Contains("20.00", Page("cash-accounts"));
            Assert.Contains("Petty cash", Page("cash-account-view?Key=" + cash));
            Assert.Contains("12.00", Page("cash-account-transactions?CashAccount=" + cash));
        }

        [Fact]
        public void ReconciliationClearsTheTickedTransactionsUntilTheStatementBalances()
        {
            var bank = Bank();
            var ticked = Receive(bank, 100, BankClearStatus.Uncleared);
            Receive(bank, 40, BankClearStatus.Uncleared);
            // Local shorthand for the page that a workflow response redirects to.
            string Next(HttpResponse response) => response.RedirectLocation;

            // The workflow sends the user to the first step still missing. A new account has no
            // reconciliation date yet, so it goes to the date form. Once the date is saved it goes
            // to the closing balance form, and once a closing balance exists it goes to the
            // transaction list.
            Assert.StartsWith("bank-reconciliation-date-form", Next(browser.Get("bank-reconciliation-workflow?FileID=" + business + "&BankAccount=" + bank)));
            Post("bank-reconciliation-date-form?Key=" + bank, ("Key", bank.ToString()), ("Name", "Cheque account"), ("BankReconciliationDate", "2026-03-31"));
            Assert.StartsWith("bank-reconciliation-closing-balance-form", Next(browser.Get("bank-reconciliation-workflow?FileID=" + business + "&BankAccount=" + bank)));
            var closing = Post("bank-reconciliation-closing-balance-form", ("Account", bank.ToString()), ("Date", "2026-03-31"), ("ClosingBalance", "100"));
            var transactions = Next(browser.Get("bank-reconciliation-workflow?FileID=" + business + "&BankAccount=" + bank));
            Assert.StartsWith("bank-reconciliation-transactions", transactions);
            // The list must offer a second row, Items[1], which shows that both uncleared receipts
            // are offered for ticking.
            Assert.Contains("Items[1].Cleared", browser.Text(browser.Get(transactions)));

            // Only the 100 receipt is ticked. That matches the 100 closing balance, so the
            // workflow moves on to the bank account list instead of coming back to the
            // transactions.
            var done = browser.Post(transactions, ("Items[0].Key", ticked.ToString()), ("Items[0].Cleared", "true"));
            Assert.StartsWith("bank-accounts", Next(browser.Get(done.RedirectLocation)));
            // Adds up every cash and bank transaction now marked Cleared. Only the ticked receipt
            // should be among them, so the sum is 100 and the 40 stays uncleared.
            var statement = BankTransactions.GetCashBankTransactions(browser.Application.Objects, business).Where(x => x.Status == BankClearStatus.Cleared).Sum(x => x.Amount);
            Assert.Equal(100, statement);
            Assert.Contains("Reconciled", Page("bank-accounts"));
        }

        [Fact]
        public void FirstReconciliationOpensWithTheStartingBalanceItCounts()
        {
            // Sets a start date first, so the starting balance given on the bank account form
            // belongs to a known opening date.
            Put(new Manager.Model.StartDate { Key = Manager.Serialization.StartDate, Date = new DateTime(2026, 1, 1) });
            var bank = Post("bank-account-form", ("Name", "Cheque account"), ("HasStartingBalance", "true"), ("StartingBalance", "1000"));
            Receive(bank, 95);
            var closing = Post("bank-reconciliation-closing-balance-form", ("Account", bank.ToString()), ("Date", "2026-03-31"), ("ClosingBalance", "1095"));

            // The first reconciliation opens at the 1,000 starting balance. Adding the 95 receipt
            // gives 1,095, which equals the entered closing balance, so the page reports Balanced.
            var page = Page("bank-reconciliation-transactions?BankAccount=" + bank + "&AccountReconciliationBalance=" + closing);
            Assert.Matches("Opening balance</td><td[^>]*>1,000.00<", page);
            Assert.Contains("Balanced", page);
        }

        [Fact]
        public void ImportedStatementLinesWaitUncategorizedForARuleOrAHand()
        {
            var bank = Bank();
            // Four rows: two negative amounts, one positive amount, and one row whose date cannot
            // be parsed.
            var csv = "2026-03-01,Coffee Shop,-4.50\n2026-03-02,Customer deposit,250\nnot a date,Broken,12\n2026-03-03,Coffee Shop,-3.20\n";
            var file = new HttpFile { Name = "File", FileName = "statement.csv", Content = Encoding.UTF8.GetBytes(csv) };
            var result = browser.Text(browser.Send("POST", "import-bank-statement-form?FileID=" + business + "&BankAccountID=" + bank, new Dictionary<string, string>(), new List<HttpFile> { file }));

            // The row that could not be imported is echoed back in the response.
            Assert.Contains("not a date,Broken,12", result);
            // The three good rows became transactions. The code below treats them as two payments
            // (the negative rows) and one receipt (the deposit).
            Assert.Equal(3, browser.Application.Objects.Get<Payment>(business).Length + browser.Application.Objects.Get<Receipt>(business).Length);
            Assert.Contains("Customer deposit", Page("uncategorized-bank-transactions?BankAccount=" + bank));
            var statement = Page("bank-statement-transactions?BankAccount=" + bank);
            Assert.StartsWith("<!DOCTYPE html>", statement);
            // The statement page is a full HTML document and counts the three imported
            // transactions as uncategorized.
            Assert.Contains("<b>3</b> uncategorized", statement);

            Post("bank-rule-form", ("BankAccount", bank.ToString()), ("Description", "Coffee"), ("GeneralLedgerAccount", Account("Accounting fees").ToString()));
            var coffee = browser.Application.Objects.Get<Payment>(business).Select(x => x.Key).ToArray();
            browser.Post("uncategorized-bank-transactions?FileID=" + business + "&BankAccount=" + bank, ("Items[0].Key", coffee[0].ToString()), ("Items[0].Line", "0"), ("Items[0].Account", Account("Accounting fees").ToString()),
                ("Items[1].Key", coffee[1].ToString()), ("Items[1].Line", "0"), ("Items[1].Account", Account("Accounting fees").ToString()));
            var deposit = browser.Application.Objects.Get<Receipt>(business).Single().Key;
            Assert.Matches("receipt-form\\?[^\"]*Key=" + deposit, Page("find-and-recode-bank-transactions"));
            browser.Post("find-and-recode-bank-transactions?FileID=" + business, ("Account", Account("Sales").ToString()), ("Items[0].Key", deposit.ToString()), ("Items[0].Index", "0"));

            // 4.50 + 3.20 = 7.70 lands on the fees account, and the 250 deposit credits Sales.
            // After that, nothing is left uncategorized; spaces are stripped before matching the
            // Empty cell.
            Assert.Equal(7.70m, Balance(Account("Accounting fees")));
            Assert.Equal(-250, Balance(Account("Sales")));
            Assert.Contains(">Empty<", Page("uncategorized-bank-transactions?BankAccount=" + bank).Replace(" ", ""));
        }

        [Fact]
        public void BankRuleSuggestsAnAccountOnlyForMatchingLinesOfItsBankAccount()
        {
            var bank = Bank();
            var other = Bank("Savings");
            browser.Application.Objects.Put(business, new BankRule { Key = Guid.NewGuid(), BankAccount = bank, Description = "Coffee", GeneralLedgerAccount = Account("Accounting fees") });
            // Three payments: one on this bank whose description matches the rule, one on this
            // bank that does not match, and one that matches but sits on the other bank account.
            foreach (var (account, description) in new[] { (bank, "Coffee Shop"), (bank, "Tea house"), (other, "Coffee Shop") })
                browser.Application.Objects.Put(business, new Payment { Key = Guid.NewGuid(), Date = new DateTime(2026, 3, 1), CreditAccount = account, Description = description, Lines = new[] { new TransactionLine { Amount = 5 } } });

            // Only the matching line on the rule's own bank account gets a suggestion: 1 for this
            // bank, 0 for the other.
            Assert.Equal(1, Suggestions(bank));
            Assert.Equal(0, Suggestions(other));
        }

        // the lines the uncategorized page offers to categorize by a rule
        int Suggestions(Guid bank)
        {
            // Each suggested line renders one field name ending in ].Account". Splitting on that
            // text gives one more piece than there are matches, so 1 is subtracted: for example, 2
            // pieces means 1 suggestion.
            return Page("uncategorized-bank-transactions?BankAccount=" + bank).Split("].Account\"").Length - 1;
        }

        [Fact]
        public void MaintenancePagesDeleteConvertAndDisable()
        {
            var bank = Bank();
            // A journal entry that debits the bank control account with BankAccount set, and
            // credits Sales 60.
            var journal = browser.Application.Objects.Put(business, new JournalEntry { Key = Guid.NewGuid(), Date = new DateTime(2026, 3, 1), Lines = new[] { new TransactionLine { Account = ChartOfAccounts.CashAtBank, BankAccount = bank, Debit = 60 }, new TransactionLine { Account = Account("Sales"), Credit = 60 } } });
            // Opening the conversion page turns that entry into a Receipt under the same key, and
            // its lines keep the 60.
            Page("convert-journal-entries");
            Assert.Equal(60, browser.Application.Objects.Get<Receipt>(business).Single(x => x.Key == journal).Lines.Sum(x => x.Amount));

            Receive(bank, 10);
            // Deleting for the bank account removes both the converted receipt and the new 10
            // receipt, hence 2 objects.
            Assert.Contains("Deleted 2 objects", browser.Text(browser.Post("delete-payments-receipts?FileID=" + business, ("BankAccount", bank.ToString()))));

            Receive(bank, 10);
            // Disabling bank accounts removes every BankAccount, and the remaining 10 receipt is
            // rewritten as a journal entry whose debits add up to 10. Credit lines have a null
            // Debit and count as 0.
            Page("disable-bank-accounts");
            Assert.Empty(browser.Application.Objects.Get<BankAccount>(business));
            Assert.Equal(10, browser.Application.Objects.Get<JournalEntry>(business).Single().Lines.Sum(x => x.Debit ?? 0));
        }
    }
}
