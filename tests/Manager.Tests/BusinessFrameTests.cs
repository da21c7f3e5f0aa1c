/*
 * Checks the business-wide pages that surround the accounting screens. These are the tab setup and
 * summary, settings and the chart of accounts with its merge, custom fields, the lock date, the
 * reports list, deletion, export and batch update, and sent emails. Each test seeds objects either
 * through form posts or directly with Put. It then reads pages through Page, or checks the object
 * store, to see what the server saved. CustomerTestForm calls the generic Form handler directly,
 * using the browser's session cookie.
 */
namespace Manager.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using HttpFramework;
    using Manager.Model;
    using Xunit;
    using Serialization = Manager.Serialization;

    public class BusinessFrameTests : BusinessTests
    {
        /// <summary>
        /// Puts a balanced two-line journal entry with no Key; Put gives it a new one.
        /// </summary>
        void Journal(Guid debit, Guid credit, decimal amount)
        {
            Put(new JournalEntry { Date = new DateTime(2026, 3, 1), Lines = new[] { new TransactionLine { Account = debit, Debit = amount }, new TransactionLine { Account = credit, Credit = amount } } });
        }

        [Fact]
        public void CustomizedTabsShowInTheFrame()
        {
            // Customers appear in the frame only after the Tabs object is saved with Customers set
            // to true.
            Assert.DoesNotContain("customers?FileID=", Page("summary"));
            browser.Post("tabs?FileID=" + business + "&Key=" + Serialization.Tabs, ("Key", Serialization.Tabs.ToString()), ("Customers", "true"));
            Assert.Contains("customers?FileID=" + business, Page("summary"));
        }

        [Fact]
        public void SummaryShowsBalancesFromTheLedger()
        {
            var rent = Account("Rent");
            Journal(rent, Account("Sales"), 250);
            var summary = Page("summary");
            // The summary links the account to its transactions and shows its 250 debit.
            Assert.Contains("Account=" + rent, summary);
            Assert.Contains("250.00", summary);
            Assert.Contains("250.00", Page("account-transactions?Account=" + rent));
        }

        [Fact]
        public void SettingsListTheirPages()
        {
            var settings = Page("settings");
            Assert.Contains("chart-of-accounts?FileID=" + business, settings);
            Assert.Contains("lock-date-form?FileID=" + business, settings);
        }

        [Fact]
        public void ChartOfAccountsAddsAndMergesAccounts()
        {
            // Adds a second "Rent" expense account. The business already has one, so two accounts
            // share the name.
            browser.Post("general-ledger-account-form?FileID=" + business + "&Category=Expense", ("Name", "Rent"), ("Category", "Expense"));
            var rents = browser.Application.Objects.Get<GeneralLedgerAccount>(business).Where(x => x.Name == "Rent").Select(x => x.Key).ToArray();
            Assert.Equal(2, rents.Length);
            Assert.Contains("Rent", Page("chart-of-accounts"));
            // Posts against the newly added duplicate so the merge has a reference to move.
            Journal(rents[1], Account("Sales"), 10);

            Page("chart-of-accounts-find-and-merge");

            var kept = Assert.Single(browser.Application.Objects.Get<GeneralLedgerAccount>(business), x => x.Name == "Rent");
            Assert.All(browser.Application.Objects.Get<JournalEntry>(business).Single().Lines.Take(1), x => Assert.Equal(kept.Key, x.Account));
        }

        [Fact]
        public void CustomFieldIsDefinedAndShownOnItsTypesForm()
        {
            browser.Post("tabs?FileID=" + business + "&Key=" + Serialization.Tabs, ("Key", Serialization.Tabs.ToString()), ("Customers", "true"));
            browser.Post("custom-field-form?FileID=" + business + "&Type=" + Serialization.Customer, ("Name", "Region"), ("Type", Serialization.Customer.ToString()), ("FieldType", "SingleText"));
            var field = browser.Application.Objects.Get<CustomField>(business).Single();
            Assert.Contains("Region", Page("custom-fields"));

            // Builds the customer form handler by hand on the same application and session, then
            // calls Get to render a blank form with the custom field's input.
            var form = new CustomerTestForm { FileID = business, Application = browser.Application, Request = new HttpRequest { Cookies = { browser.Session } }, Response = new HttpResponse() };
            form.Get();
            Assert.Contains("name=\"CustomFields." + field.Key + "\"", Encoding.UTF8.GetString(form.Response.Body.ToArray()));
        }

        [Fact]
        public void MergedAccountKeepsTheStartingBalance()
        {
            // Two assets with the same name, only the second with a starting balance. The summary
            // shows 12,000 before the merge.
            Put(new StartDate { Key = Serialization.StartDate, Date = new DateTime(2026, 1, 1) });
            Put(new GeneralLedgerAccount { Name = "Delivery van", Category = ChartOfAccountsCategory.Assets });
            Put(new GeneralLedgerAccount { Name = "Delivery van", Category = ChartOfAccountsCategory.Assets, HasStartingBalance = true, StartingBalance = 12000 });
            Assert.Contains("12,000.00", Page("summary"));

            // The merged account keeps the starting balance, whichever duplicate survives.
            Page("chart-of-accounts-find-and-merge");

            var kept = Assert.Single(browser.Application.Objects.Get<GeneralLedgerAccount>(business), x => x.Name == "Delivery van");
            Assert.True(kept.HasStartingBalance);
            Assert.Equal(12000, kept.StartingBalance);
            Assert.Contains("12,000.00", Page("summary"));
        }

        [Fact]
        public void AccountCustomFieldIsShownSavedAndExported()
        {
            // Custom fields are attached to a type by the type's serialization Guid.
            var type = Serialization.GetGuidByType(typeof(GeneralLedgerAccount)).ToString();
            browser.Post("custom-field-form?FileID=" + business + "&Type=" + type, ("Name", "Plate"), ("Type", type), ("FieldType", "SingleText"));
            var field = browser.Application.Objects.Get<CustomField>(business).Single().Key;
            Assert.Contains("CustomFields." + field, Page("general-ledger-account-form?Category=Assets"));

            // The posted field CustomFields.<key> is stored in the account's CustomFields
            // dictionary under the field's key.
            browser.Post("general-ledger-account-form?FileID=" + business + "&Category=Assets", ("Name", "Van"), ("Category", "Assets"), ("CustomFields." + field, "AB-123"));
            var van = browser.Application.Objects.Get<GeneralLedgerAccount>(business).Single(x => x.Name == "Van");
            Assert.Equal("AB-123", van.CustomFields[field]);
            Assert.Contains("AB-123", Page("general-ledger-account-form?Key=" + van.Key));
            var export = Page("export?Type=" + type);
            // Export names the column CustomField[Plate] and writes the value as a tab-separated
            // cell just before the account's key.
            Assert.Contains("CustomField[Plate]", export);
            Assert.Contains("\tAB-123\t" + van.Key, export);
        }

        [Fact]
        public void FormRefusesAPostOnOrBeforeTheLockDate()
        {
            // Dates on or before the lock date are refused.
            Put(new LockDate { Key = Serialization.LockDate, Date = new DateTime(2026, 3, 31) });
            // A post dated on the lock date itself gets 400 and is not saved. The next day gets
            // 200, so exactly one journal entry exists.
            var locked = browser.Post("journal-entry-form?FileID=" + business, ("Date", "2026-03-31"));
            var open = browser.Post("journal-entry-form?FileID=" + business, ("Date", "2026-04-01"));

            Assert.Equal(400, locked.StatusCode);
            Assert.Equal(200, open.StatusCode);
            Assert.Single(browser.Application.Objects.Get<JournalEntry>(business));
        }

        [Fact]
        public void ReportsListCashSummaryWhichReportsCashFlows()
        {
            var bank = Put(new BankAccount { Name = "Bank" });
            Put(new Receipt { Date = new DateTime(2026, 3, 1), DebitAccount = bank, Lines = new[] { new TransactionLine { Account = Account("Sales"), Amount = 80 } } });
            Assert.Contains("cash-summary-list?FileID=" + business, Page("reports"));

            // The cash summary form answers with the new report's key as its body. That key then
            // opens the view, which shows the 80 Sales receipt.
            var key = browser.Text(browser.Post("cash-summary-form?FileID=" + business, ("Periods[0].From", "2026-1-1"), ("Periods[0].To", "2026-12-31")));
            var view = Page("cash-summary-view?Key=" + key);
            Assert.Contains("Sales", view);
            Assert.Contains("80.00", view);
        }

        [Fact]
        public void DeleteRefusesReferencedObjects()
        {
            var sales = Account("Sales");
            var unused = Put(new TrackingCode { Name = "Unused" });
            Journal(Account("Rent"), sales, 5);

            // Sales is used by the journal, so deleting it answers 409. The unused tracking code
            // answers 200 and disappears from the store.
            Assert.Equal(409, browser.Post("form-delete?FileID=" + business + "&Key=" + sales).StatusCode);
            Assert.Equal(200, browser.Post("form-delete?FileID=" + business + "&Key=" + unused).StatusCode);
            Assert.DoesNotContain(unused, browser.Application.Objects.Get(business).Select(x => x.Key));

            // Batch-deleting every account type keeps only the two the journal refers to, Rent and
            // Sales.
            browser.Post("batch-delete?FileID=" + business + "&Type=" + Serialization.GetGuidByType(typeof(GeneralLedgerAccount)));
            Assert.Equal(new[] { "Rent", "Sales" }, browser.Application.Objects.Get<GeneralLedgerAccount>(business).Select(x => x.Name).OrderBy(x => x));
        }

        [Fact]
        public void ExportedRowsComeBackThroughBatchUpdateByKey()
        {
            var type = Serialization.GetGuidByType(typeof(TrackingCode));
            var code = Put(new TrackingCode { Name = "North" });
            var export = browser.Text(browser.Get("export?FileID=" + business + "&Type=" + type));
            // Export writes a tab-separated header and one row per object, ending lines in CRLF,
            // with Key as the last column.
            Assert.Equal("Name\tKey\r\nNorth\t" + code + "\r\n", export);

            // Rows are matched by Key. South carries the existing key and renames North. East has
            // an empty key and becomes a new object, which leaves East and South.
            var content = "Name\tKey\nSouth\t" + code + "\nEast\t\n";
            browser.Post("batch-update?FileID=" + business + "&Type=" + type, ("Content", content), ("Import", "true"));

            Assert.Equal(new[] { "East", "South" }, browser.Application.Objects.Get<TrackingCode>(business).Select(x => x.Name).OrderBy(x => x));
            Assert.Equal("South", browser.Application.Objects.Get<TrackingCode>(business).Single(x => x.Key == code).Name);
        }

        [Fact]
        public void SentEmailsAreListedAndShown()
        {
            var email = Put(new Email { Date = new DateTime(2026, 3, 1), To = new[] { "a@example.com" }, Subject = "Invoice 7", Body = "Please pay" });
            Assert.Contains("Invoice 7", Page("emails"));
            Assert.Contains("Please pay", Page("email-view?Key=" + email));
        }
    }

    /// <summary>
    /// The smallest concrete form for Customer, so the generic Form&lt;Customer&gt; can be
    /// instantiated in a test. Text gives the form its title.
    /// </summary>
    sealed class CustomerTestForm : ManagerServer.HttpHandlers.Form<Customer>
    {
        protected override string Text => "Customer";
    }
}
