/*
 * Drives the manager web application end to end through a Browser helper and, in one test, through
 * a real TCP listener and HttpClient. Each ServerTests test logs in, posts forms by URL path and
 * asserts on redirect locations, page text and the object store reached through
 * browser.Application.Objects. Some tests build a new HttpApplication over the same data folder so
 * the files on disk are read again. FrameworkTests checks how a form class becomes a kebab-case
 * URL, how Referrer steers a redirect and how an unknown path is answered.
 */
namespace Manager.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using HttpFramework;
    using Manager.Globalization;
    using Manager.Model;
    using Xunit;

    /// <summary>
    /// xUnit does not run tests of one named collection in parallel with each other, which matters
    /// because the language test below changes the language pages come out in and only puts it back
    /// in its finally.
    /// </summary>
    [Collection("Strings")]
    public class ServerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test starts with its own Browser, and
        /// Dispose releases it afterwards.
        /// </summary>
        readonly Browser browser = new Browser();

        public void Dispose()
        {
            browser.Dispose();
        }

        [Fact]
        public void ServerTakesTheNextPortWhenOneIsTaken()
        {
            // Binding to port 0 lets the system pick a free port; keeping the listener open makes
            // that port the taken one the server must skip.
            var taken = new TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            var port = ((IPEndPoint)taken.LocalEndpoint).Port;
            try
            {
                // The candidate list starts with the taken port, so Start has to fall through to
                // the next entry; the real HTTP request below proves the server answers there.
                var server = ManagerServer.HttpServer.Start(browser.Application, new[] { port, port + 1 });
                Assert.Equal(port + 1, server.Port);
                using (var client = new System.Net.Http.HttpClient())
                    Assert.Contains("Login", client.GetStringAsync("http://localhost:" + (port + 1) + "/login").Result);
                server.Stop();
            }
            finally
            {
                // Stopped in finally so a failed assertion does not leave the port bound for other
                // tests.
                taken.Stop();
            }
        }

        [Fact]
        public void PagesNeedALogInAndTheAdministratorLogsInWithoutPasswordFile()
        {
            // Without a session a page redirects to login, and a wrong password returns the login
            // page with the error text.
            Assert.Equal("login", browser.Get("businesses").RedirectLocation);
            Assert.Contains(Strings.InvalidUsernameOrPassword, browser.Text(browser.Post("login", ("Username", "administrator"), ("Password", "wrong"))));

            // Once logged in, the businesses list renders with its add link; after logout the same
            // request redirects to login again.
            browser.LogIn();
            Assert.Contains(Strings.Add_Business, browser.Text(browser.Get("businesses")));

            browser.Get("logout");
            Assert.Equal("login", browser.Get("businesses").RedirectLocation);
        }

        [Fact]
        public void ChangedPasswordIsRequiredAtTheNextLogIn()
        {
            browser.LogIn();
            // The new password is stored, so at the next log-in an empty password is refused (the
            // redirect to login shows no session) and only the new one opens pages.
            browser.Post("change-password-form", ("Password", "s3cret"));
            browser.Get("logout");

            browser.LogIn("");
            Assert.Equal("login", browser.Get("businesses").RedirectLocation);
            browser.LogIn("s3cret");
            Assert.Null(browser.Get("businesses").RedirectLocation);
            // With a password set, the reset page explains removing it by deleting a file.
            Assert.Contains("delete the following file", browser.Text(browser.Get("reset-password")));
        }

        [Fact]
        public void CreatedBusinessIsListedSeededAndOpensOnItsFirstTab()
        {
            browser.LogIn();
            // A new business is seeded with a chart of accounts: fifteen general ledger accounts
            // and at least one classified balance sheet asset group.
            var business = browser.CreateBusiness("Acme");

            Assert.Contains("Acme", browser.Text(browser.Get("businesses")));
            var objects = browser.Application.Objects.Get(business);
            Assert.Equal(15, objects.OfType<GeneralLedgerAccount>().Count());
            Assert.NotEmpty(objects.OfType<ClassifiedBalanceSheetAssetGroup>());
            // start redirects to the summary tab, whose page links to journal entries but not to
            // customers.
            Assert.Equal("summary?FileID=" + business, browser.Get("start?FileID=" + business).RedirectLocation);
            var summary = browser.Text(browser.Get("summary?FileID=" + business));
            Assert.Contains("journal-entries?FileID=" + business, summary);
            Assert.DoesNotContain("customers?FileID=", summary);
        }

        [Fact]
        public void BusinessIsRenamedRemovedBackedUpAndImported()
        {
            browser.LogIn();
            var business = browser.CreateBusiness("Acme");
            // Referrer decides where the form redirects once the name is saved.
            browser.Post("business-name-form?FileID=" + business + "&Referrer=businesses", ("Name", "Acme Ltd"));
            Assert.Equal("Acme Ltd", browser.Application.Objects.GetBusinessName(business));

            var backup = browser.Get("backup?FileID=" + business);
            // The backup is named after the current business name, with the space URL-encoded in
            // Content-Disposition.
            Assert.Contains("Acme%20Ltd.manager", backup.ContentDisposition);
            // Uploading the backup bytes under another file name imports them as a new business
            // named Copy, holding as many objects as the original.
            var file = new HttpFile { Name = "File", FileName = "Copy.manager", Content = backup.Body.ToArray() };
            browser.Send("POST", "import-business", new Dictionary<string, string>(), new List<HttpFile> { file });
            var copy = browser.Application.Objects.Get(Guid.Empty).OfType<Business>().Single(x => x.Name == "Copy");
            Assert.Equal(browser.Application.Objects.Get(business).Length, browser.Application.Objects.Get(copy.Key).Length);

            // Removing drops the business from the Business objects kept under the empty Guid key.
            browser.Post("remove-business", ("Business", business.ToString()));
            Assert.DoesNotContain(business, browser.Application.Objects.Get(Guid.Empty).OfType<Business>().Select(x => x.Key));
        }

        [Fact]
        public void ImportRefusesAFileThatIsNotABackup()
        {
            browser.LogIn();
            // Bytes that are not a backup must be refused without writing a business file, so the
            // folder still holds a single .manager file.
            var file = new HttpFile { Name = "File", FileName = "x.manager", Content = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25 } };
            var page = browser.Text(browser.Send("POST", "import-business", new Dictionary<string, string>(), new List<HttpFile> { file }));
            Assert.Contains(Strings.ImportedFileInvalid, page);
            Assert.Single(Directory.GetFiles(browser.Folder, "*.manager"));
        }

        [Fact]
        public void DamagedBusinessFileOpensTheRecoveryPage()
        {
            browser.LogIn();
            var business = browser.CreateBusiness("Acme");
            var path = Path.Combine(browser.Folder, business + ".manager");
            var bytes = File.ReadAllBytes(path);
            // Cutting off the last byte damages the file; a new HttpApplication over the same
            // folder is needed so the file is read again.
            File.WriteAllBytes(path, bytes.Take(bytes.Length - 1).ToArray());
            browser.Application = new ManagerServer.HttpApplication(ManagerServer.Edition.Server, browser.Folder);
            browser.LogIn();

            Assert.Equal("file-corruped?FileID=" + business, browser.Get("start?FileID=" + business).RedirectLocation);
            // Posting to the recovery page rebuilds the data into a new business with the same
            // name but a new key and redirects to its summary.
            var recovered = browser.Post("file-corruped?FileID=" + business).RedirectLocation;
            var copy = browser.Application.Objects.Get(Guid.Empty).OfType<Business>().Single(x => x.Name == "Acme").Key;
            Assert.Equal("summary?FileID=" + copy, recovered);
            Assert.NotEmpty(browser.Application.Objects.Get(copy).OfType<GeneralLedgerAccount>());

            // Writing an extra entry under a random key straight into the store, then reopening,
            // makes start send the user to the page asking for a newer version.
            var newer = new Manager.Persistence.PersistentDictionary(Path.Combine(browser.Folder, copy + ".manager"));
            newer.Put(Guid.NewGuid(), Guid.NewGuid().ToByteArray());
            newer.Dispose();
            browser.Application = new ManagerServer.HttpApplication(ManagerServer.Edition.Server, browser.Folder);
            browser.LogIn();
            Assert.Equal("new-version-required?FileID=" + copy, browser.Get("start?FileID=" + copy).RedirectLocation);
        }

        [Fact]
        public void PreferencesChangeLanguageFormatAndTimeZone()
        {
            browser.LogIn();
            try
            {
                // Spanish changes the page title; the finally puts English back so later
                // assertions and tests see English text again.
                browser.Post("language-form", ("Key", Manager.Serialization.Language.ToString()), ("Value", "es"));
                Assert.Contains("<title>Negocios", browser.Text(browser.Get("businesses")));
            }
            finally
            {
                browser.Post("language-form", ("Key", Manager.Serialization.Language.ToString()), ("Value", "en-US"));
            }

            // With the German number format the sample amount shows dots for thousands and a comma
            // for decimals, and the ISO 8601 flag puts the year first in dates, which the current
            // UTC year followed by a dash checks.
            browser.Post("format-form", ("Key", Manager.Serialization.DateNumberFormat.ToString()), ("Culture", "de-DE"), ("ISO8601", "true"));
            browser.Post("timezone-form", ("Key", Manager.Serialization.Timezone.ToString()), ("Value", "Europe/Berlin"));
            var preferences = browser.Text(browser.Get("preferences"));
            Assert.Contains("1.234.567,89", preferences);
            Assert.Contains(DateTime.UtcNow.ToString("yyyy-"), preferences);
            Assert.Contains("Berlin", preferences);
        }
    }

    public class FrameworkTests
    {
        [Fact]
        public void UrlsAreKebabCaseAndQueryStringsBindToPublicFields()
        {
            // The class name becomes a kebab-case path and set public fields become query
            // parameters; FileID left as Guid.Empty does not appear, and the space in Referrer is
            // encoded as %20.
            var form = new ManagerServer.HttpHandlers.Businesses.Business.BusinessNameForm { FileID = Guid.Empty, Referrer = "a b" };
            Assert.Equal("business-name-form?Referrer=a%20b", form.ToUrl());

            using (var browser = new Browser())
            {
                browser.LogIn();
                var business = browser.CreateBusiness("Acme");
                // After saving, the form redirects to the Referrer value; a path with no handler
                // answers 404.
                Assert.Equal("elsewhere", browser.Post("business-name-form?FileID=" + business + "&Referrer=elsewhere", ("Name", "Acme")).RedirectLocation);
                Assert.Equal(404, browser.Get("no-such-page").StatusCode);
            }
        }
    }
}
