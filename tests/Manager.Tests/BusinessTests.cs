/*
 * Shared base for tests of one business. Each test class instance gets its own Browser and server
 * data folder, logs in as administrator, and creates a business named Acme. Its helpers append
 * that business's FileID to every url, look up accounts by name, post forms and read back saved
 * keys, sum ledger balances, and put objects straight into the store. Dispose removes the folder,
 * so no data is carried from one test to the next.
 */
namespace Manager.Tests
{
    using System;
    using System.Linq;
    using Manager.Model;
    using Manager.Query;

    // A logged-in administrator in a created business, with the pages and objects of that business at hand.
    public abstract class BusinessTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so every test gets a new Browser and
        /// folder.
        /// </summary>
        protected readonly Browser browser = new Browser();

        protected readonly Guid business;

        protected BusinessTests()
        {
            browser.LogIn();
            business = browser.CreateBusiness("Acme");
        }

        public void Dispose()
        {
            browser.Dispose();
        }

        protected string Page(string url)
        {
            // Adds FileID with "&" when the url already has a query and with "?" otherwise, so
            // callers pass relative page urls without it.
            return browser.Text(browser.Get(url + (url.Contains("?") ? "&" : "?") + "FileID=" + business));
        }

        protected Guid Account(string name)
        {
            // Single throws unless exactly one account has the name.
            return browser.Application.Objects.Get<GeneralLedgerAccount>(business).Single(x => x.Name == name).Key;
        }

        // posts a form of the business and answers the key of the saved object
        protected Guid Post(string page, params (string, string)[] fields)
        {
            var text = browser.Text(browser.Post(page + (page.Contains("?") ? "&" : "?") + "FileID=" + business, fields));
            // If the answer is not a Guid, the form failed. The exception message shows the page
            // text with tags and runs of whitespace collapsed into single spaces, so the failure
            // message stays readable.
            return Guid.TryParse(text, out var key) ? key : throw new InvalidOperationException(page + " answered: " + System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>|\\s+", " "));
        }

        protected decimal Balance(Guid account)
        {
            // Sums BaseAmount over all general ledger transactions on an accrual basis for the
            // account. Debits come out positive and credits negative.
            return browser.Application.Objects.GetAllGeneralLedgerTransactions(business, Manager.Model.Enums.AccountingBasis.Accrual).Where(x => x.Account == account).Sum(x => x.BaseAmount);
        }

        protected Guid Put(Manager.Model.Object o)
        {
            // Objects built without a Key get a new one; an existing Key is kept, which lets fixed
            // keys such as the start date and lock date be put.
            o.Key = o.Key == Guid.Empty ? Guid.NewGuid() : o.Key;
            return browser.Application.Objects.Put(business, o);
        }
    }
}
