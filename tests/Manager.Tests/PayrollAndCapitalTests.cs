/*
 * Exercises payroll, expense claims and partners' capital accounts through forms posted by the
 * helpers inherited from BusinessTests, checking account balances and rendered pages. Each test
 * starts with one employee created by the constructor, and Payslip builds a standard payslip for
 * that employee. Money owed to employees, expense claim payers and members is tracked on control
 * accounts. Most tests post a document, check the control balance, then pay from a new bank
 * account and check that the balance is back to zero.
 */
namespace Manager.Tests
{
    using System;
    using System.Linq;
    using Manager.Model;
    using Xunit;

    public class PayrollAndCapitalTests : BusinessTests
    {
        readonly Guid employee;

        public PayrollAndCapitalTests()
        {
            // Post returns the new object's key, which every payslip and payment in the class
            // reuses.
            employee = Post("employee-form", ("Name", "Jane Doe"));
        }

        /// <summary>
        /// Worked: 160 units at 25 earn 4000, and 700 of income tax leaves 3300 net pay. The
        /// employer also makes a separate 120 pension contribution. more appends extra fields to
        /// the form.
        /// </summary>
        Guid Payslip(params (string, string)[] more)
        {
            return Post("payslip-form", new[] { ("Date", "2026-03-31"), ("Employee", employee.ToString()),
                ("Earnings[0].Description", "Salary"), ("Earnings[0].Units", "160"), ("Earnings[0].Rate", "25"),
                ("Deductions[0].Description", "Income tax"), ("Deductions[0].Amount", "700"),
                ("Contributions[0].Description", "Pension"), ("Contributions[0].Amount", "120") }.Concat(more).ToArray());
        }

        [Fact]
        public void EmployeesAreEditedAndListedWithTheirBalancesAndTransactions()
        {
            var other = Post("employee-form", ("Name", "John"));
            // Posting with the key in the query and as a field edits John instead of creating
            // another employee.
            Post("employee-form?Key=" + other, ("Key", other.ToString()), ("Name", "John Smith"));
            Payslip();

            var list = Page("employees");
            Assert.Contains("John Smith", list);
            // Only Jane has a payslip, so the 3,300.00 net pay belongs to her row.
            Assert.Contains("3,300.00", list);
            Assert.Contains("3,300.00", Page("employee-transactions?Employee=" + employee));
        }

        [Fact]
        public void NetPayIsEarningsLessDeductionsOwedToTheEmployeeUntilPaid()
        {
            var payslip = Payslip();

            // Net pay is a credit to the employee clearing account. Wages carry gross earnings
            // plus the employer contribution, 4000 + 120, and payroll liabilities hold the
            // withheld tax and the contribution owed, -(700 + 120).
            Assert.Equal(-3300, Balance(ChartOfAccounts.EmployeeClearingAccount));
            Assert.Equal(4000 + 120, Balance(ChartOfAccounts.WagesAndSalaries));
            Assert.Equal(-700 - 120, Balance(ChartOfAccounts.PayrollLiabilities));
            var list = Page("payslips");
            Assert.Contains("4,000.00", list);
            Assert.Contains("3,300.00", list);
            Assert.Contains("120.00", list);
            var view = Page("payslip-view?Key=" + payslip);
            Assert.Contains("Income tax", view);
            Assert.Contains("email-modal", view);
            Assert.Contains("Salary", Page("payslip-form?Source=" + payslip));

            var bank = Post("bank-account-form", ("Name", "Cheque account"));
            // Paying 3300 from the bank against the clearing account for this employee brings it
            // back to zero.
            Post("payment-form", ("Date", "2026-04-01"), ("CreditAccount", bank.ToString()), ("Lines[0].Account", ChartOfAccounts.EmployeeClearingAccount.ToString()), ("Lines[0].Employee", employee.ToString()), ("Lines[0].Amount", "3300"));
            Assert.Equal(0, Balance(ChartOfAccounts.EmployeeClearingAccount));
        }

        [Fact]
        public void RecurringPayslipIssuesEachDuePayslipOnce()
        {
            var today = DateTimeWithTimeZone.Today;
            // Worked: the first due date is two weeks ago and the period is one week, so payslips
            // fall due for today-14, today-7 and today. That makes three payslips at 500 each, or
            // -1500 in the clearing account.
            Post("recurring-payslip-form", ("NextPayslip", today.AddDays(-14).ToString("yyyy-MM-dd")), ("PeriodNumber", "1"), ("PeriodType", "Weeks"), ("Employee", employee.ToString()), ("Earnings[0].Rate", "500"));
            Assert.Contains("recurring payslip pending", Page("payslips"));
            Assert.Contains("Jane Doe", Page("pending-recurring-payslips"));

            browser.Post("pending-recurring-payslips?FileID=" + business);
            // The second post finds nothing due, which keeps the count at three.
            browser.Post("pending-recurring-payslips?FileID=" + business);
            Assert.Equal(3, browser.Application.Objects.Get<Payslip>(business).Count());
            Assert.Equal(-1500, Balance(ChartOfAccounts.EmployeeClearingAccount));
            Assert.DoesNotContain("recurring payslip pending", Page("payslips"));
        }

        [Fact]
        public void PayslipItemsPostToTheirAccountsAndDuplicatesMerge()
        {
            var bonus = Post("payslip-earnings-item-form", ("Name", "Bonus"), ("Account", Account("Accounting fees").ToString()));
            // A second Bonus item with no account. The payslip below uses it, so the merge has to
            // repoint that line.
            var duplicate = Put(new PayslipEarningsItem { Name = "Bonus" });
            Post("payslip-deduction-item-form", ("Name", "Union fee"));
            Post("payslip-employer-contribution-item-form", ("Name", "Pension"));
            var list = Page("payslip-items");
            Assert.Contains("Union fee", list);
            Assert.Contains("Pension", list);
            Post("payslip-form", ("Date", "2026-03-31"), ("Employee", employee.ToString()), ("Earnings[0].Item", duplicate.ToString()), ("Earnings[0].Rate", "100"));

            // Opening the merge page performs the merge, folding the duplicate into the first
            // Bonus. The payslip then posts its 100 to Accounting fees through that item's
            // account.
            Page("payslip-items-find-and-merge");
            Assert.Equal(bonus, browser.Application.Objects.Get<Payslip>(business).Single().Earnings[0].Item);
            Assert.Single(browser.Application.Objects.Get<PayslipEarningsItem>(business));
            Assert.Equal(100, Balance(Account("Accounting fees")));
        }

        [Fact]
        public void ExpenseClaimPostsToItsAccountsAndThePayersAccount()
        {
            var payer = Post("expense-claims-payer-form", ("Name", "Jane"));
            // A custom field for expense claims shown on the list. It is filled by posting
            // CustomFields. followed by the field's key.
            var trip = Put(new CustomField { Type = Serialization.ExpenseClaim, Name = "Trip", DisplayOnList = true });
            // Two lines for the same payer, 40 and 60, debit their own accounts and together
            // credit -100 to the expense claims control account.
            Post("expense-claim-form", ("Date", "2026-03-05"), ("CustomFields." + trip, "Oslo fair"), ("Lines[0].ExpenseClaimPayer", payer.ToString()), ("Lines[0].Account", Account("Telephone").ToString()), ("Lines[0].Description", "Phone"), ("Lines[0].Amount", "40"),
                ("Lines[1].ExpenseClaimPayer", payer.ToString()), ("Lines[1].Account", Account("Rent").ToString()), ("Lines[1].Amount", "60"));

            Assert.Equal(40, Balance(Account("Telephone")));
            Assert.Equal(60, Balance(Account("Rent")));
            Assert.Equal(-100, Balance(ChartOfAccounts.ExpenseClaims));
            var list = Page("expense-claims");
            Assert.Contains("Jane", list);
            Assert.Contains("100.00", list);
            Assert.Contains(">Trip<", list);
            Assert.Contains("Oslo fair", list);

            var bank = Post("bank-account-form", ("Name", "Cheque account"));
            Post("payment-form", ("Date", "2026-03-06"), ("CreditAccount", bank.ToString()), ("Lines[0].Account", ChartOfAccounts.ExpenseClaims.ToString()), ("Lines[0].ExpenseClaimPayer", payer.ToString()), ("Lines[0].Amount", "100"));
            Assert.Equal(0, Balance(ChartOfAccounts.ExpenseClaims));
        }

        [Fact]
        public void CapitalAccountsShowMembersBalancesAndTheirSummary()
        {
            var member = Post("capital-account-form", ("Name", "Partner A"));
            var drawings = Post("capital-subaccount-form", ("Name", "Drawings"));
            Assert.Contains("Drawings", Page("capital-subaccounts"));
            var bank = Post("bank-account-form", ("Name", "Cheque account"));
            // The receipt credits 5000 to the member's Drawings subaccount under the capital
            // accounts control account.
            Post("receipt-form", ("Date", "2026-03-01"), ("DebitAccount", bank.ToString()), ("Lines[0].Account", ChartOfAccounts.CapitalAccounts.ToString()), ("Lines[0].Member", member.ToString()), ("Lines[0].MemberAccount", drawings.ToString()), ("Lines[0].Amount", "5000"));

            Assert.Contains("5,000.00", Page("capital-accounts"));
            // Posting the summary form saves a report whose key opens its view. The report also
            // appears in the reports and summary lists.
            var report = Post("capital-accounts-summary-form", ("From", "2026-01-01"), ("To", "2026-12-31"));
            Assert.Contains("capital-accounts-summary-list", Page("reports"));
            Assert.Contains("2026", Page("capital-accounts-summary-list"));
            var view = Page("capital-accounts-summary-view?Key=" + report);
            Assert.Contains("Partner A", view);
            Assert.Contains("5,000.00", view);
            // The drill-down is filtered by period, member and subaccount. The member's 5000 must
            // show here as a positive amount.
            var transactions = Page("capital-accounts-summary-transactions?From=2026-01-01&To=2026-12-31&Member=" + member + "&MemberAccount=" + drawings);
            Assert.Contains("5,000.00", transactions);
            Assert.DoesNotContain("-5,000.00", transactions);
        }

        [Fact]
        public void GeneralLedgerAccountLinesMoveToAMembersCapitalAccount()
        {
            var member = Put(new CapitalAccount { Name = "Partner A" });
            var drawings = Put(new CapitalSubaccount { Name = "Drawings" });
            var bank = Post("bank-account-form", ("Name", "Cheque account"));
            Post("payment-form", ("Date", "2026-03-01"), ("CreditAccount", bank.ToString()), ("Lines[0].Account", Account("Entertainment").ToString()), ("Lines[0].Amount", "80"));

            // Moves the lines posted to Entertainment onto the member's Drawings subaccount, so
            // the 80 paid leaves Entertainment and appears on capital accounts.
            browser.Post("move-from-general-ledger-account-to-capital-account?FileID=" + business, ("GeneralLedgerAccountID", Account("Entertainment").ToString()), ("MemberID", member.ToString()), ("MemberAccountID", drawings.ToString()));
            Assert.Equal(0, Balance(Account("Entertainment")));
            Assert.Equal(80, Balance(ChartOfAccounts.CapitalAccounts));
        }
    }
}
