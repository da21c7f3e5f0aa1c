/*
 * Drives journal entries, settings, permissions and email through the web front end of a test
 * business. The browser posts forms, and the helpers inherited from BusinessTests read back pages
 * and stored objects. Most tests post a form, then check both the stored model, through
 * browser.Application.Objects, and the HTML of a list or view page. The email test runs a minimal
 * SMTP server on a loopback socket in a background task, so the outgoing message can be inspected.
 */
namespace Manager.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using Manager.Model;
    using Manager.Model.Enums;
    using Manager.Query;
    using ManagerServer.Extensions;
    using Xunit;
    using Serialization = Manager.Serialization;

    public class JournalEntriesTests : BusinessTests
    {
        /// <summary>
        /// Posts a two-line journal entry that debits Accounting fees and credits Interest received
        /// by the same amount, so it balances. query goes after FileID and may carry a Key to edit
        /// an entry, and more appends fields such as a tracking code or currency. The response text
        /// is returned, and the first test compares it with the new entry's key.
        /// </summary>
        string PostEntry(string query, decimal amount, params (string, string)[] more)
        {
            var fields = new[]
            {
                ("Date", "2026-03-01"), ("Narration", "Office costs"),
                ("Lines[0].Account", Account("Accounting fees").ToString()), ("Lines[0].Debit", amount.ToString()),
                ("Lines[1].Account", Account("Interest received").ToString()), ("Lines[1].Credit", amount.ToString()),
            };
            return browser.Text(browser.Post("journal-entry-form?FileID=" + business + query, fields.Concat(more).ToArray()));
        }

        [Fact]
        public void JournalEntryIsCreatedViewedEditedClonedAndDeleted()
        {
            var north = Put(new TrackingCode { Name = "North" });
            var euro = Manager.Model.Master.Currencies.Values.Single(x => x.Code == "EUR").Key;
            var key = PostEntry("", 100, ("Lines[0].TrackingCode", north.ToString()), ("Currency", euro.ToString()));
            var entry = browser.Application.Objects.Get<JournalEntry>(business).Single();
            Assert.Equal(key, entry.Key.ToString());
            Assert.Equal(north, entry.Lines[0].TrackingCode);
            Assert.Contains("Office costs", Page("journal-entries"));
            Assert.Contains("100.00", Page("journal-entry-view?Key=" + key));

            // Source= opens a new form prefilled from an existing entry, so the narration and
            // currency must reappear in the page's script initialiser.
            var clone = Page("journal-entry-form?Source=" + key);
            Assert.Contains("Office costs", clone);
            Assert.Contains("Currency({ id: \"" + euro + "\"", clone);
            // Sending the key both in the query and as a field edits the existing entry, so 150
            // then shows on the Accounting fees transactions.
            PostEntry("&Key=" + key, 150, ("Key", key));
            Assert.Contains("150.00", Page("account-transactions?Account=" + Account("Accounting fees")));

            // form-delete removes an object by key alone, without a type-specific endpoint.
            browser.Post("form-delete?FileID=" + business + "&Key=" + key);
            Assert.Empty(browser.Application.Objects.Get<JournalEntry>(business));
        }

        [Fact]
        public void DebitsAndCreditsReachTheLedgerPerAccountAndTaxSplitsIntoItsAccount()
        {
            var payable = Put(new GeneralLedgerAccount { Name = "GST payable", Category = ChartOfAccountsCategory.Liability });
            var gst = Put(new TaxCode { Name = "GST", Components = new[] { new TaxCode.Component { Name = "GST", Rate = 10, Account = payable } } });
            PostEntry("", 110, ("Lines[0].TaxCode", gst.ToString()));

            var ledger = browser.Application.Objects.GetAllGeneralLedgerTransactions(business, AccountingBasis.Accrual);
            Assert.Equal(100, ledger.Where(x => x.Account == Account("Accounting fees")).Sum(x => x.BaseAmount));
            Assert.Equal(-110, ledger.Where(x => x.Account == Account("Interest received")).Sum(x => x.BaseAmount));
            // The tax lands on the tax liability control account, tagged with the component's own
            // account in TaxComponent, rather than on GST payable directly.
            Assert.Equal(10, ledger.Single(x => x.Account == ChartOfAccounts.TaxLiability && x.TaxComponent == payable).BaseAmount);
            Assert.Contains("Office costs", Page("tax-code-transactions?TaxCode=" + gst));
        }

        [Fact]
        public void SettingsThatDocumentsRestOnAreSaved()
        {
            // Singleton settings such as business details are edited by posting to their form with
            // their fixed Serialization key, both in the query and as a field.
            browser.Post("business-details-form?FileID=" + business + "&Key=" + Serialization.BusinessDetails, ("BusinessName", "Acme Ltd"), ("Key", Serialization.BusinessDetails.ToString()));
            browser.Post("tracking-code-form?FileID=" + business, ("Name", "North"));
            // new-tax-code takes the key of a predefined tax code and adds it to the business. The
            // two posts add the standard and flat rate VAT codes that the tax-codes page is
            // checked for below.
            browser.Post("new-tax-code?FileID=" + business, ("Key", Manager.Model.TaxCodes.UnitedKingdom_VAT_20.ToString()));
            browser.Post("new-tax-code?FileID=" + business, ("Key", Serialization.CountryUnitedKingdomVatFlatRateTaxCode.ToString()));
            // A custom tax code needs only a name and a rate.
            browser.Post("tax-code-form?FileID=" + business, ("Name", "Levy"), ("Rate", "3"));
            browser.Post("email-template-form?FileID=" + business + "&Key=" + Serialization.EmailTemplateSalesInvoice, ("Subject", "Your invoice"), ("Key", Serialization.EmailTemplateSalesInvoice.ToString()));

            var objects = browser.Application.Objects;
            Assert.Equal("Acme Ltd", objects.Get<BusinessDetails>(business).Single(x => x.Key == Serialization.BusinessDetails).BusinessName);
            Assert.Contains("North", Page("tracking-codes"));
            var taxCodes = Page("tax-codes");
            Assert.Contains("VAT 20%", taxCodes);
            Assert.Contains("VAT 20% (FRS)", taxCodes);
            Assert.Contains("Levy", taxCodes);
            Assert.Equal("Your invoice", objects.Get<EmailTemplate>(business).Single(x => x.Key == Serialization.EmailTemplateSalesInvoice).Subject);
            // The envelope setting is stored directly, and its presence makes the settings page
            // link to its form.
            Put(new WindowFacedEnvelope { Key = Serialization.WindowFacedEnvelope });
            Assert.Contains("window-faced-envelope-form?", Page("settings"));
        }

        [Fact]
        public void EmailTemplatesAreForAdministratorsOnly()
        {
            // A restricted user with access to this business only. Session is the token that
            // follows the short form of the key in the session cookie.
            var user = new User { Key = Guid.NewGuid(), Name = "Clerk", Type = UserType.Restricted, Session = "abcdefghijklmnopqrstuv", Businesses = new[] { business } };
            // Users are stored under Guid.Empty rather than under a business.
            browser.Application.Objects.Put(Guid.Empty, user);
            // The browser's own session still gets the page, before the test switches to the
            // clerk.
            Assert.Equal(200, browser.Get("email-templates?FileID=" + business).StatusCode);

            browser.Session = new Cookie("session", user.Key.ToShortString() + user.Session);
            // The clerk gets 403 on email templates but can still open another settings page, so
            // access depends on the page, not on the business.
            Assert.Equal(403, browser.Get("email-templates?FileID=" + business).StatusCode);
            Assert.Equal(200, browser.Get("tracking-codes?FileID=" + business).StatusCode);
        }

        [Fact]
        public void EmailGoesThroughTheBusinessSmtpServerAndIsLogged()
        {
            // Port 0 lets the operating system pick a free port, which is read back from
            // LocalEndpoint for the email settings.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Put(new EmailSettings { Key = Serialization.EmailSettings, UseCustomSmtpServer = true, Host = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port });
            // The server must be accepting before the email is posted, so it runs on its own task
            // while the request blocks the test thread.
            var received = Task.Run(() => ReceiveOneMessage(listener));

            var response = browser.Post("email?FileID=" + business, ("From", "accounts@acme.example"), ("To", "boss@acme.example"), ("Subject", "Journal entry"), ("Body", "Attached"), ("Html", "<p>Office costs</p>"));

            Assert.Equal(200, response.StatusCode);
            // The wait is capped at ten seconds, so a lost message fails the test instead of
            // hanging it.
            Assert.True(received.Wait(TimeSpan.FromSeconds(10)));
            Assert.Contains("RCPT TO:<boss@acme.example>", received.Result);
            // The message carries a PDF attachment named after the subject.
            Assert.Contains("Journal entry.pdf", received.Result);
            Assert.Contains("boss@acme.example", Page("emails"));

            // A blank recipient makes the request fail with 500. The Single check after it shows
            // that no Email record was kept for the failed send.
            Assert.Equal(500, browser.Post("email?FileID=" + business, ("From", "a@acme.example"), ("To", " "), ("Subject", "x"), ("Html", "<p/>")).StatusCode);
            Assert.Single(browser.Application.Objects.Get<Manager.Model.Email>(business));
            listener.Stop();
        }

        // The smallest SMTP server: answers every command with success until it has one message.
        static string ReceiveOneMessage(TcpListener listener)
        {
            // Accepts exactly one connection, and disposing the client and the reader and writer
            // closes it once the message is in.
            using (var client = listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream))
            using (var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" })
            {
                var log = new System.Text.StringBuilder();
                // The client waits for this greeting before it sends its first command.
                writer.WriteLine("220 test");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    log.AppendLine(line);
                    // Every command before DATA, such as EHLO, MAIL FROM and RCPT TO, is logged
                    // and answered with 250. This is how the RCPT TO line reaches the assertions.
                    if (line.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 go on");
                        // The message ends at a line holding a single dot. The null check stops
                        // the loop if the client drops the connection mid-message.
                        while ((line = reader.ReadLine()) != "." && line != null)
                            log.AppendLine(line);
                        writer.WriteLine("250 queued");
                        // Leaves after the first message without answering anything the client
                        // sends next.
                        break;
                    }
                    else
                        writer.WriteLine("250 ok");
                }
                // Returns the commands and message text as received, one line each.
                return log.ToString();
            }
        }
    }
}
