/*
 * Tests that drive the server through the base class's browser and business, and check user and
 * permission behaviour end to end. The helpers create users through the user form, open a second
 * logged-in Browser on the same Application, or send raw requests with Basic credentials. Because
 * every Browser shares one Application, an object written through one session can be read back
 * through browser.Application.Objects. The tests cover permissions, impersonation, Basic
 * authentication on objects and rpc, the local edition's auth cookie, purge and business removal,
 * the forum, and the about and licence pages.
 */
namespace Manager.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using HttpFramework;
    using Manager.Model;
    using Xunit;

    public class UsersTests : BusinessTests
    {
        /// <summary>
        /// The user's Name is the username in upper case. Each business becomes an indexed field,
        /// so two keys give "Businesses[0]" and "Businesses[1]". The key is then found by username
        /// with Single, which throws if no user, or more than one, has that username.
        /// </summary>
        Guid NewUser(string username, string password, UserType type, params Guid[] businesses)
        {
            browser.Post("user-form", new[] { ("Name", username.ToUpperInvariant()), ("Username", username), ("Password", password), ("Type", type.ToString()) }
                .Concat(businesses.Select((x, i) => ("Businesses[" + i + "]", x.ToString()))).ToArray());
            return browser.Application.Objects.Get(Guid.Empty).OfType<User>().Single(x => x.Username == username).Key;
        }

        // a second browser on the same server, logged in as the given user
        Browser LogIn(string username, string password)
        {
            // Sharing the Application gives it the same stored users and objects. Logging in on
            // this new Browser leaves the administrator's session on browser untouched.
            var other = new Browser { Application = browser.Application };
            other.Post("login", ("Username", username), ("Password", password));
            return other;
        }

        HttpResponse Basic(string method, string path, string credentials)
        {
            // The credentials are "user:password" encoded as UTF-8 and then Base64, for example
            // "boss:secret". Null sends no Authorization header at all.
            var request = new HttpRequest { HttpMethod = method, Url = new Uri("http://localhost:8080/" + path), AppRelativeCurrentExecutionFilePath = "~/" + path };
            if (credentials != null)
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(credentials));
            return browser.Application.ProcessRequest(request);
        }

        [Fact]
        public void UsersAreCreatedEditedAndListedWithTheirPermissions()
        {
            var clerk = NewUser("clerk", "pw", UserType.Restricted, business);
            NewUser("boss", "secret", UserType.Administrator);
            // The edit posts an empty Password. The Verify against "pw" below shows that an empty
            // password leaves the stored hash as it was.
            browser.Post("user-form?Key=" + clerk, ("Name", "Clara Clerk"), ("Username", "clerk"), ("Password", ""), ("Type", "Restricted"), ("Businesses[0]", business.ToString()));

            var user = browser.Application.Objects.Get(Guid.Empty).OfType<User>().Single(x => x.Key == clerk);
            Assert.Equal("Clara Clerk", user.Name);
            Assert.True(BCrypt.Net.BCrypt.Verify("pw", user.Password));
            var list = browser.Text(browser.Get("users"));
            Assert.Contains("Clara Clerk", list);
            // The page is HTML, so the query's ampersand appears escaped as &amp;.
            Assert.Contains("user-permission-form?BusinessID=" + business + "&amp;UserID=" + clerk, list);
            Assert.Contains("impersonate?User=" + clerk, list);
            // A fresh Browser has no session, so the wrong-password login is made anonymously.
            var refused = new Browser { Application = browser.Application };
            Assert.Contains(Manager.Globalization.Strings.InvalidUsernameOrPassword, refused.Text(refused.Post("login", ("Username", "clerk"), ("Password", "wrong"))));
        }

        [Fact]
        public void CustomPermissionsHideTabsSettingsAndReportsAndOtherBusinessesAreRefused()
        {
            var other = browser.CreateBusiness("Other");
            var clerk = NewUser("clerk", "pw", UserType.Restricted, business);
            Put(new Customer { Name = "Alpha Ltd" });
            // Only some flags are set to true. The assertions below check that granted areas
            // appear and that others, such as journal entries, tax codes and the trial balance, do
            // not.
            browser.Post("user-permission-form", ("User", clerk.ToString()), ("Business", business.ToString()), ("AccessType", "CustomAccess"),
                ("Customers", "true"), ("Settings", "true"), ("BusinessDetails", "true"), ("Reports", "true"), ("BalanceSheet", "true"));

            var session = LogIn("clerk", "pw");
            Assert.DoesNotContain("Other", session.Text(session.Get("businesses")));
            var summary = session.Text(session.Get("summary?FileID=" + business));
            Assert.Contains("customers?FileID=", summary);
            Assert.DoesNotContain("journal-entries?FileID=", summary);
            var settings = session.Text(session.Get("settings?FileID=" + business));
            Assert.Contains("business-details-form", settings);
            Assert.DoesNotContain("tax-codes", settings);
            var reports = session.Text(session.Get("reports?FileID=" + business));
            Assert.Contains("balance-sheet-list", reports);
            Assert.DoesNotContain("trial-balance-list", reports);
            // A business the user was not granted sends them to the login page.
            Assert.Equal("login", session.Get("summary?FileID=" + other).RedirectLocation);

            // an administrator's pages refuse the restricted user's own posts
            session.Post("user-permission-form?BusinessID=" + business + "&UserID=" + clerk, ("User", clerk.ToString()), ("Business", business.ToString()), ("AccessType", "FullAccess"));
            // The restricted session's post left the stored AccessType at CustomAccess.
            Assert.Equal(AccessType.CustomAccess, browser.Application.Objects.Get<UserPermissions>(Guid.Empty).Single(x => x.User == clerk).AccessType);
            session.Post("batch-delete?FileID=" + business + "&Type=" + Manager.Serialization.GetGuidByType(typeof(Customer)));
            // The one customer put earlier is still there after the restricted batch-delete.
            Assert.Single(browser.Application.Objects.Get<Customer>(business));
            session.Get("remove-businesses");
            session.Post("remove-business", ("Business", other.ToString()));
            // Two businesses, the base class's and "Other", remain, so neither request from the
            // restricted session removed anything.
            Assert.Equal(2, browser.Application.Objects.Get(Guid.Empty).OfType<Business>().Count());
        }

        [Fact]
        public void AdministratorImpersonatesAUserAndComesBack()
        {
            browser.CreateBusiness("Other");
            var clerk = NewUser("clerk", "pw", UserType.Restricted, business);

            browser.Get("impersonate?User=" + clerk);
            Assert.Equal(88, browser.Session.Value.Length);
            var businesses = browser.Text(browser.Get("businesses"));
            Assert.Contains("Acme", businesses);
            Assert.DoesNotContain("Other", businesses);

            // Logging out while impersonating redirects to the users page and restores the
            // administrator's view, which is why "Other" is listed again.
            Assert.Equal("users", browser.Get("logout").RedirectLocation);
            Assert.Contains("Other", browser.Text(browser.Get("businesses")));
        }

        [Fact]
        public void ObjectsAndRpcServeOnlyAnAdministratorsBasicAuthentication()
        {
            NewUser("boss", "secret", UserType.Administrator);
            NewUser("clerk", "pw", UserType.Restricted, business);

            // The next three calls return 401 for no header, for a restricted user with the right
            // password, and for an administrator with the wrong password. Only the last case gets
            // 200.
            Assert.Equal(401, Basic("GET", "objects", null).StatusCode);
            Assert.Equal(401, Basic("GET", "objects", "clerk:pw").StatusCode);
            Assert.Equal(401, Basic("GET", "objects", "boss:wrong").StatusCode);
            var objects = Basic("GET", "objects", "boss:secret");
            Assert.Equal(200, objects.StatusCode);
            Assert.Contains("Business", browser.Text(objects));

            Assert.Equal(401, Basic("POST", "rpc", "clerk:pw").StatusCode);
            // The request carries no body, so authentication passes and the handler answers 400.
            Assert.Equal(400, Basic("POST", "rpc", "boss:secret").StatusCode);
        }

        [Fact]
        public void AuthSetsTheSessionCookieOfTheLocalEdition()
        {
            // A Local edition application is built on the same data folder. Its SecretToken is put
            // both in the Url and directly in QueryString.
            var local = new ManagerServer.HttpApplication(ManagerServer.Edition.Local, browser.Folder);
            var request = new HttpRequest { HttpMethod = "GET", Url = new Uri("http://localhost:8080/auth?SecretToken=" + local.SecretToken), AppRelativeCurrentExecutionFilePath = "~/auth" };
            request.QueryString["SecretToken"] = local.SecretToken;

            var response = local.ProcessRequest(request);
            // The session cookie holds the token itself, and the response redirects to ".".
            Assert.Equal(local.SecretToken, response.Cookies["session"].Value);
            Assert.Equal(".", response.RedirectLocation);
        }

        [Fact]
        public void PurgeRemovesAllObjectsOfATypeAndRemoveBusinessesRemovesThemAll()
        {
            Put(new TrackingCode { Name = "North" });
            Put(new TrackingCode { Name = "South" });

            // The purge page lists each type with its object count in parentheses.
            Assert.Contains("TrackingCode (2)", Page("purge"));
            Assert.Equal("Deleted 2 objects", browser.Text(browser.Post("purge?FileID=" + business, ("Type", Manager.Serialization.GetGuidByType(typeof(TrackingCode)).ToString()))));
            Assert.Empty(browser.Application.Objects.Get<TrackingCode>(business));

            // Unlike the restricted session's request in an earlier test, the administrator's GET
            // removes every business.
            browser.Get("remove-businesses");
            Assert.Empty(browser.Application.Objects.Get(Guid.Empty).OfType<Business>());
        }

        [Fact]
        public void ForumListsTheTopicsOfItsAddressOrShowsWhyNot()
        {
            var forum = Path.Combine(browser.Folder, "forum");
            Directory.CreateDirectory(forum);
            // The folder holds a latest.json fixture with one topic and one user. Forum is set to
            // the folder's file URI, and the page is expected to show the topic title and a
            // /users/jane link.
            File.WriteAllText(Path.Combine(forum, "latest.json"), "{\"users\":[{\"id\":1,\"username\":\"jane\",\"avatar_template\":\"/avatar/{size}.png\"}],\"topic_list\":{\"topics\":[{\"title\":\"Bank rules\",\"posts_count\":3,\"views\":40,\"id\":7,\"slug\":\"bank-rules\",\"posters\":[{\"user_id\":1,\"description\":\"Original Poster\"}]}]}}");
            browser.Application.Forum = new Uri(forum).ToString();

            var topics = browser.Text(browser.Get("forum?Ajax=true"));
            Assert.Contains("Bank rules", topics);
            Assert.Contains("/users/jane", topics);

            // This folder does not exist, so the forum page answers 400 with an error message.
            browser.Application.Forum = new Uri(Path.Combine(browser.Folder, "none")).ToString();
            var error = browser.Get("forum?Ajax=true");
            Assert.Equal(400, error.StatusCode);
            Assert.Contains("Error", browser.Text(error));
        }

        [Fact]
        public void AboutShowsVersionAndDataFolderAndTheLicenceRefusesAWrongKey()
        {
            var about = browser.Text(browser.Get("about"));
            // ToString(3) keeps the first three version components, for example "1.2.3" from
            // 1.2.3.4.
            Assert.Contains(typeof(ManagerServer.HttpApplication).Assembly.GetName().Version.ToString(3), about);
            Assert.Contains(browser.Folder, about);
            // A rejected key shows the message, and no License object is stored.
            Assert.Contains("License number is not valid", browser.Text(browser.Post("license", ("Value1", "1234"), ("Value2", "5678"), ("Value3", "9012"), ("Value4", "3456"), ("Value5", "7890"))));
            Assert.Empty(browser.Application.Objects.Get(Guid.Empty).OfType<License>());

            // Posting a new data path returns a response with no text.
            Assert.Empty(browser.Text(browser.Post("set-application-data-form", ("Path", "/tmp"))));
            Assert.Contains("%", browser.Text(browser.Get("translations")));
        }
    }
}
