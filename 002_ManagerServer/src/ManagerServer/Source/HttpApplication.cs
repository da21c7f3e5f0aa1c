/*
 * Serves the application's HTTP requests and sets up its shared object store at startup. The
 * constructor opens the store under the base directory. If the store holds no businesses yet, it
 * migrates older settings files, a business index and a legacy key-value file into root records;
 * otherwise it clears the user list when no user has a password. ProcessRequest passes each
 * request through a fixed chain of redirects, open routes, session or user checks, and per-request
 * culture and time-zone setup before handing it to the base framework. Unhandled errors become an
 * HTML 500 page, and the cloud edition also emails a report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HttpFramework;
using Manager;
using Manager.Model;
using Manager.Model.Obsolete.Obsolete12;
using Manager.Persistence;
using ManagerServer.IO;
using ManagerServer.HttpHandlers;
using ManagerServer.HttpHandlers.Businesses.Business;
using ManagerServer.HttpHandlers.Billing;
using ProtoBuf;
using HandlerContext = ManagerServer.HttpHandlers.HttpHandler;
using ManagerServer.Extensions;
using System.Net;
using System.Threading;
using System.Globalization;
using Manager.Query;
using Manager.Globalization;
using Serialization = Manager.Serialization;

namespace ManagerServer {
	public sealed class HttpApplication : HttpFramework.HttpApplication {
		/// <summary>
		/// A fresh random GUID string made once per instance. In the local edition every protected
		/// request must carry it as the "session" cookie, so a cookie from an earlier run is
		/// rejected.
		/// </summary>
		public string SecretToken { get; private set; }
		public Edition Edition { get; private set; }
		public ApplicationData Objects { get; private set; }
		public bool Overload { get; private set; }
		public bool Whitelabel { get; private set; }
		public bool NoSubscription { get; set; }
		// the forum whose latest topics the Forum page lists (-forum)
		public string Forum { get; set; } = "http://forum.example";

		/// <summary>
		/// Turns a GUID into a 22-character URL-friendly id. Its 16 bytes encode to 24 Base64
		/// characters ending in "=="; the padding is cut off, and "/" and "+" become "_" and "-".
		/// </summary>
		string GetShortString(Guid guid) {
			return Convert.ToBase64String(guid.ToByteArray()).Substring(0, 22).Replace("/", "_").Replace("+", "-");
		}

		public HttpApplication(Edition? edition = null, string baseDirectory = null, bool overload = false, bool whitelabel = false, bool noSubscription = false) : base(typeof(HttpApplication).Assembly, "ManagerServer") {
			// Both arguments are required. The edition is nullable only so it can have a default,
			// and its value is unwrapped below.
			if (edition == null)
				throw new ArgumentNullException("contextType");
			if (string.IsNullOrWhiteSpace(baseDirectory))
				throw new ArgumentNullException("baseDirectory");

			SecretToken = Guid.NewGuid().ToString();
			Edition = edition.Value;
			Objects = new ApplicationData(baseDirectory);
			Overload = overload;
			Whitelabel = whitelabel;
			NoSubscription = noSubscription;

			// Migration runs only while the root store (key Guid.Empty) holds no Business record,
			// so once any business exists these legacy files are not read again.
			if (!Objects.Get(Guid.Empty).OfType<Manager.Model.Business>().Any()) {
				bool iso8601 = false;
				string format = null;
				Guid? installation = null;
				string language = null;
				Index index = null;
				// Each legacy file is read in its own try block. A missing, unreadable or
				// malformed file leaves its variable at the default, and the other files still
				// load.
				try {
					var path = Path.Combine(baseDirectory, "language");
					if (File.Exists(path)) {
						language = File.ReadAllText(path);
					}
				} catch { }
				try {
					var path = Path.Combine(baseDirectory, "format");
					if (File.Exists(path)) {
						format = File.ReadAllText(path);
					}
				} catch { }
				try {
					var path = Path.Combine(baseDirectory, "ISO8601");
					if (File.Exists(path)) {
						// bool.Parse accepts only "True" or "False" in any letter case; any other
						// text throws and leaves iso8601 false.
						iso8601 = bool.Parse(File.ReadAllText(path));
					}
				} catch { }
				try {
					var path = Path.Combine(baseDirectory, "uuid");
					if (File.Exists(path)) {
						// The Guid constructor needs exactly 16 bytes; a file of any other length
						// throws, and no installation id is migrated.
						installation = new Guid(File.ReadAllBytes(path));
					}
				} catch { }
				try {
					var path = Path.Combine(baseDirectory, "index");
					if (File.Exists(path)) {
						index = Serializer.Deserialize<Index>(new MemoryStream(File.ReadAllBytes(path)));
					}
				} catch { }

				// With no readable stored index, an index is rebuilt from loose business files and
				// from the legacy key-value file below.
				if (index == null) {
					index = new Index();

					foreach (var path in Directory.GetFiles(baseDirectory, "*.manager")) {
						var businessID = Guid.NewGuid();
						var name = Path.GetFileNameWithoutExtension(path);
						var guidChars = "0123456789abcdef-";
						// Files whose name is 36 characters of lowercase hex digits and hyphens
						// are skipped. Every other *.manager file is moved into Data.Current under
						// a new GUID file name, and its old name becomes the business name.
						if (!(string.IsNullOrWhiteSpace(name) || name.Length != 36 || !name.All(x => guidChars.Contains(x)))) {
							continue;
						}
						// If the move throws, the business is not added, so the index lists only
						// files that were actually moved.
						try {
							File.Move(path, Path.Combine(Data.Current, businessID + ".manager"));
							index.Entities.Add(businessID, new Index.EntityObject { Name = name });
						} catch { }
					}

					var file = Path.Combine(baseDirectory, "7614541a-d1e3-43e2-bb1a-291324015c3a");
					if (File.Exists(file)) {
						var dictionary = new PersistentDictionary(file);
						// Each stored value is a 16-byte type GUID followed by a protobuf payload.
						// The prefix decides whether the rest is read as a legacy user or as the
						// license; values with any other prefix are ignored.
						foreach (var x in dictionary.Keys) {
							var value = dictionary.Get(x);
							var type = new Guid(value.Take(16).ToArray());
							var m = new MemoryStream(value.Skip(16).ToArray());
							if (type == new Guid("5f61882c-d6bd-4504-8a09-e8a8d0c90dad")) {
								var data = Serializer.Deserialize<Manager.Model.Obsolete.Obsolete12.User>(m);
								index.Users.Add(x, new Index.UserObject {
									Name = data.Name,
									Password = data.Password,
									Session = data.Session,
									Username = data.Username
								});
							}
							if (type == new Guid("5d8b7ff8-ccba-44e9-8511-034ed65d611f")) {
								var data = Serializer.Deserialize<Manager.Model.Obsolete.Obsolete12.License>(m);
								// A later license entry replaces an earlier one, so only the last
								// one read is kept.
								index.License = new Index.LicenseObject {
									Value1 = data.Value1,
									Value2 = data.Value2,
									Value3 = data.Value3,
									Value4 = data.Value4,
									Value5 = data.Value5
								};
							}
						}
					}
				}

				// Each setting is written only when its file supplied a non-blank value; the
				// installation id is written only when it parsed.
				if (!string.IsNullOrWhiteSpace(format)) {
					Objects.Put(Guid.Empty, new DateNumberFormat { Key = Serialization.DateNumberFormat, Culture = format, ISO8601 = iso8601 });
				}
				if (!string.IsNullOrWhiteSpace(language)) {
					Objects.Put(Guid.Empty, new Manager.Model.Language { Key = Serialization.Language, Value = language });
				}
				if (installation != null) {
					Objects.Put(Guid.Empty, new Manager.Model.Installation { Key = Serialization.Installation, UUID = installation.Value });
				}
				foreach (var x in index.Entities) {
					Objects.Put(Guid.Empty, new Manager.Model.Business { Key = x.Key, Name = x.Value.Name });
				}
				foreach (var x in index.Users) {
					// Legacy admin users become administrators, and every other user type becomes
					// restricted.
					bool admin = x.Value.Type == Index.UserType.Admin;
					Objects.Put(Guid.Empty, new Manager.Model.User {
						Key = x.Key,
						Name = x.Value.Name,
						Username = x.Value.Username,
						Type = admin ? Manager.Model.UserType.Administrator : Manager.Model.UserType.Restricted,
						Password = x.Value.Password,
						Session = x.Value.Session
					});
					if (x.Value.AccessControl != null) {
						foreach (var y in x.Value.AccessControl) {
							// None entries get no permission record. Admin becomes full access,
							// and any other type becomes custom access with its per-area flags
							// copied, some under new names, such as CapitalAccounts to
							// CapitalSubaccounts.
							if (y.Value.AccessType == Index.AccessType.None)
								continue;
							if (y.Value.AccessType == Index.AccessType.Admin) {
								Objects.Put(Guid.Empty, new Manager.Model.UserPermissions {
									Key = Guid.NewGuid(),
									AccessType = Manager.Model.AccessType.FullAccess,
									Business = y.Key,
									User = x.Key
								});
							} else {
								Objects.Put(Guid.Empty, new Manager.Model.UserPermissions {
									Key = Guid.NewGuid(),
									AccessType = Manager.Model.AccessType.CustomAccess,
									Business = y.Key,
									User = x.Key,
									AgedPayables = y.Value.AgedPayables,
									AgedReceivables = y.Value.AgedReceivables,

									Australia_GstCalculationWorksheet = y.Value.Australia_GstCalculationWorksheet,
									BalanceSheet = y.Value.BalanceSheet,
									BankAccounts = y.Value.BankAccounts,
									BillableTime = y.Value.BillableTime,
									BusinessDetails = y.Value.BusinessDetails,
									BusinessLogo = y.Value.BusinessLogo,
									CapitalSubaccounts = y.Value.CapitalAccounts,
									CashAccounts = y.Value.CashAccounts,
									ChartOfAccounts = y.Value.ChartOfAccounts,
									ClassifiedBalanceSheet = y.Value.ClassifiedBalanceSheet,
									CreditNotes = y.Value.CreditNotes,
									CurrencyPrefixSuffix = y.Value.CurrencyPrefixSuffix,
									Customers = y.Value.Customers,
									CustomFields = y.Value.CustomFields,
									DeliveryNotes = y.Value.DeliveryNotes,
									EmailSettings = y.Value.EmailSettings,
									ExpenseClaims = y.Value.ExpenseClaims,
									FixedAssets = y.Value.FixedAssets,
									FixedAssetSummary = y.Value.FixedAssetSummary,
									GeneralLedgerSummary = y.Value.GeneralLedgerSummary,
									GeneralLedgerTransactions = y.Value.GeneralLedgerTransactions,
									InventoryItems = y.Value.InventoryItems,
									InventoryValueMovement = y.Value.InventoryMovement,
									InventoryProfitMargin = y.Value.InventoryProfitMargin,
									JournalEntries = y.Value.JournalEntries,
									ProfitAndLossStatement = y.Value.ProfitAndLossStatement,
									PurchaseInvoiceItems = y.Value.PurchaseInvoiceItems,
									PurchaseInvoices = y.Value.PurchaseInvoices,
									PurchaseOrders = y.Value.PurchaseOrders,
									PurchaseOrderTemplate = y.Value.PurchaseOrderTemplate,
									RemittanceAdvices = y.Value.RemittanceAdvices,
									Reports = y.Value.Reports,
									SalesInvoiceItems = y.Value.SalesInvoiceItems,
									SalesInvoices = y.Value.SalesInvoices,
									SalesInvoiceTemplate = y.Value.SalesInvoiceTemplate,
									SalesQuotes = y.Value.SalesQuotes,
									SalesQuoteTemplate = y.Value.SalesQuoteTemplate,
									Settings = y.Value.Settings,
									CapitalAccountsSummary = y.Value.StatementOfChangesInCapitalAccounts,
									StatementOfChangesInEquity = y.Value.StatementOfChangesInEquity,
									Summary = y.Value.Summary,
									Suppliers = y.Value.Suppliers,
									TaxAudit = y.Value.TaxAudit,
									TaxCodes = y.Value.TaxCodes,
									TaxSummary = y.Value.TaxSummary,
									TrackingCodes = y.Value.TrackingCodes,
									TrialBalance = y.Value.TrialBalance,
									UnitedKingdom_VatReturn = y.Value.UnitedKingdom_VatReturn,
									WindowFacedEnvelope = y.Value.WindowFacedEnvelope,
								});
							}
						}
					}
				}
			} else if (Objects.Get(Guid.Empty).OfType<Manager.Model.User>().All(x => string.IsNullOrWhiteSpace(x.Password))) {
				// Reached only when businesses exist and no user has a password; every user is
				// then removed. ToArray copies the list first, so the store is not changed while
				// it is being enumerated. With no users at all, All is true but there is nothing
				// to remove.
				foreach (var key in Objects.Get(Guid.Empty).OfType<Manager.Model.User>().ToArray()) {
					Objects.Remove(Guid.Empty, key.Key);
				}
			}

			// Runs on every start after any migration, so a migrated language takes effect at
			// once; the neutral language keeps the built-in strings.
			var languageInfo = Manager.Query.Language.GetLanguage(Objects);
			if (languageInfo != LanguageInfo.Neutral) {
				LanguageInfo.UpdateStrings(languageInfo.Name);
			}
		}

		/// <summary>
		/// Time of the last usage ping. It starts at DateTime.MinValue, so the first eligible local
		/// request sends a ping, and later pings wait at least 60 minutes.
		/// </summary>
		DateTime lastPing;
		
		/// <summary>
		/// Checks run in a fixed order and the first match returns, so any route placed before the
		/// session and user checks is reachable without them; moving a check changes who can reach
		/// which page.
		/// </summary>
		public override HttpResponse ProcessRequest(HttpRequest request) {
			// A request for the application root that lacks the trailing slash is redirected, e.g.
			// ".../app" to ".../app/", so relative links resolve beneath it.
			if (request.AppRelativeCurrentExecutionFilePath.Equals("~/") && !request.Url.AbsolutePath.EndsWith("/")) {
				return new HttpResponse { RedirectLocation = request.Url.ToString() + "/" };
			}

			// In the cloud edition, plain-http requests for hosts under the checked domain are
			// redirected to https on port 443, keeping the path and query.
			if (Edition == Edition.Cloud && request.Url.Scheme == "http" && request.Url.Host.ToLowerInvariant().EndsWith(".vendor.example")) {
				var uri = new UriBuilder(request.Url);
				uri.Scheme = "https";
				uri.Port = 443;
				return new HttpResponse { RedirectLocation = uri.ToString() };
			}

			// Static resources get a one-year public cache lifetime (31,536,000 seconds) and skip
			// every later check.
			if (request.AppRelativeCurrentExecutionFilePath.StartsWith("~/resources/")) {
				var response = base.ProcessRequest(request);
				response.CacheControl = "public, max-age=31536000";
				return response;
			}

			// Substring(2) drops the leading "~/", so "~/login" is compared as "login". Outside
			// the local edition these pages are served without a signed-in user.
			if (Edition != Edition.Local && (new[] { "login", "reset-password", "reset-password-success", "logo" }).Any(x => request.AppRelativeCurrentExecutionFilePath.Substring(2).Equals(x))) {
				return base.ProcessRequest(request);
			}

			// Placed after the login routes so they keep working. While the subscription flag is
			// set, every other page redirects to reactivation, except reactivation itself.
			if (Edition == Edition.Cloud && NoSubscription && !request.AppRelativeCurrentExecutionFilePath.Equals("~/reactivation")) {
				return new HttpResponse { RedirectLocation = new Reactivation().ToUrl() };
			}

			// The rpc and objects endpoints and the root page go straight to the base framework,
			// before any cookie or user check.
			if (request.AppRelativeCurrentExecutionFilePath.Equals("~/rpc")) {
				return base.ProcessRequest(request);
			}

			if (request.AppRelativeCurrentExecutionFilePath.Equals("~/objects") || request.AppRelativeCurrentExecutionFilePath.StartsWith("~/objects/")) {
				return base.ProcessRequest(request);
			}

			if (request.AppRelativeCurrentExecutionFilePath.Equals("~/")) {
				return base.ProcessRequest(request);
			}

			// The local auth endpoint must stay reachable without the cookie, because the cookie
			// check follows.
			if (Edition == Edition.Local && request.AppRelativeCurrentExecutionFilePath.Equals("~/auth")) {
				return base.ProcessRequest(request);
			}

			if (Edition == Edition.Local) {
				var cookie = request.Cookies["session"];
				// A missing cookie and a wrong value get different messages; the wrong value is
				// HTML-encoded before it is echoed back.
				if (cookie == null || cookie.Value != SecretToken) {
					var response1 = new HttpResponse();
					if (cookie == null) {
						response1.Write("<html><h1>Blocked cookies</h1><p>Cookies need to be enabled on your browser to use Manager.</p><p><b>Enable cookies and try to start Manager again.</b></p></html>");
					} else {
						response1.Write("Error: Secret token in cookies invalid (" + WebUtility.HtmlEncode(cookie.Value) + ")");
					}
					return response1;
				}
			}

			// FileID stays Guid.Empty when it is absent or unparseable, since TryParse writes
			// Guid.Empty on failure; later steps treat that as "no file".
			Guid fileID = Guid.Empty;
			if (request.QueryString.ContainsKey("FileID")) {
				Guid.TryParse(request.QueryString["FileID"], out fileID);
			}

			if (Edition == Edition.Cloud || Edition == Edition.Server) {
				var context = new HandlerContext { Request = request, Application = this };
				// With no signed-in user, the request is redirected to the login page.
				var user = context.GetCurrentUser();
				if (user == null) {
					return new HttpResponse { RedirectLocation = new Login().ToUrl() };
				}

				// Looks up the handler type for the path and reads its Roled attribute. Pages
				// marked for administrators return 403 to other users; paths with no handler or no
				// attribute pass.
				var roled = GetHandlerType(request.AppRelativeCurrentExecutionFilePath.Substring(2))?.GetCustomAttributes(typeof(HttpHandlers.RoledAttribute), false).OfType<HttpHandlers.RoledAttribute>().SingleOrDefault();
				if (roled != null && roled.Role == HttpHandlers.RoleNames.Administrator && user.Type != Manager.Model.UserType.Administrator) {
					return new HttpResponse { StatusCode = 403 };
				}

				// Only restricted users who name a file are checked against that business's
				// permissions; no access sends them to the login page.
				if (user.Type == Manager.Model.UserType.Restricted && fileID != Guid.Empty) {
					context.FileID = fileID;
					if (context.GetCurrentUserPermissions().AccessType == Manager.Model.AccessType.None) {
						return new HttpResponse { RedirectLocation = new Login().ToUrl() };
					}
				}
			}

			try {
				if (Edition == Edition.Local) {
					// Pings are sent unless the stored usage setting marks data as not shared;
					// with no stored setting, they are sent.
					var notSharedData = Objects.Get(Guid.Empty).OfType<UsageData>().SingleOrDefault(x => x.Key == Serialization.UsageData) ?? new UsageData { NotShared = false };
					// lastPing is set before the thread starts, so even a failed ping waits
					// another hour.
					if (!notSharedData.NotShared && DateTime.UtcNow - lastPing > TimeSpan.FromMinutes(60)) {
						lastPing = DateTime.UtcNow;
						var thread = new Thread(() => {
							try {
								Thread.CurrentThread.IsBackground = true;
								var platform = Environment.OSVersion.Platform.ToString();
								var assembly = typeof(HttpApplication).Assembly.GetName();
								// Builds a sortable decimal: version 17.3.42 gives "1703.00042",
								// parsed as 1703.00042. Padding the build to five digits keeps its
								// place after the point fixed.
								var version = decimal.Parse((assembly.Version.Major * 100 + assembly.Version.Minor).ToString() + "." + assembly.Version.Build.ToString().PadLeft(5, '0'), CultureInfo.InvariantCulture);
								var installation = Objects.Get(Guid.Empty).OfType<Manager.Model.Installation>().SingleOrDefault(x => x.Key == Serialization.Installation);
								// With no installation record, a new id is reported as a first
								// ping and stored only after the request succeeds. After a failure
								// nothing is stored, and the next hourly ping tries again with
								// another new id.
								if (installation == null) {
									var uuid = Guid.NewGuid();
									try {
										var http2 = new WebClient { Proxy = null };
										var message = "{\n    \"event\": \"Ping\",\n    \"properties\": {\n        \"distinct_id\": \"" + GetShortString(uuid) + "\",\n        \"token\": \"YOUR_MIXPANEL_TOKEN\",\n        \"First\": true,\n        \"Version\": " + version.ToString() + ",\n        \"Platform\": \"" + platform + "\"\n    }\n}";
										// The JSON event is Base64-encoded into the data query
										// parameter of the tracking URL and sent as a GET.
										var uri = new Uri("https://api.mixpanel.com/track/?data=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(message)));
										http2.DownloadString(uri);
										Objects.Put(Guid.Empty, new Manager.Model.Installation { Key = Serialization.Installation, UUID = uuid, Timestamp = DateTime.UtcNow });
									} catch { }
								} else {
									try {
										var http3 = new WebClient { Proxy = null };
										var message = "{\n    \"event\": \"Ping\",\n    \"properties\": {\n        \"distinct_id\": \"" + GetShortString(installation.UUID) + "\",\n        \"token\": \"YOUR_MIXPANEL_TOKEN\",\n        \"First\": false,\n        \"Version\": " + version.ToString() + ",\n        \"Platform\": \"" + platform + "\"\n    }\n}";
										var uri = new Uri("https://api.mixpanel.com/track/?data=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(message)));
										http3.DownloadString(uri);
									} catch { }
								}
							} catch {
							}
						});
						thread.Start();
					}
				}
				// The stored format sets the culture of the request thread, and ISO8601 forces
				// yyyy-MM-dd short dates. An unknown culture name throws and is ignored, leaving
				// the thread culture unchanged.
				var format = Objects.Get(Guid.Empty).OfType<DateNumberFormat>().SingleOrDefault(x => x.Key == Serialization.DateNumberFormat);
				if (format != null) {
					try {
						var culture = new CultureInfo(format.Culture);
						if (format.ISO8601) {
							culture.DateTimeFormat.ShortDatePattern = "yyyy-MM-dd";
						}
						Thread.CurrentThread.CurrentCulture = culture;
					} catch {
					}
				}
				// Outside the local edition the stored time zone id is applied to the static
				// DateTimeWithTimeZone setting, which then holds for later requests. An unknown or
				// invalid id leaves the previous zone in place.
				if (Edition != Edition.Local) {
					var timezone = Objects.Get(Guid.Empty).OfType<Timezone>().SingleOrDefault(x => x.Key == Serialization.Timezone);
					if (timezone != null) {
						TimeZoneInfo tz = null;
						try {
							tz = TimeZoneInfo.FindSystemTimeZoneById(timezone.Value);
						} catch (TimeZoneNotFoundException) {
						} catch (InvalidTimeZoneException) {
						}
						if (tz != null) {
							DateTimeWithTimeZone.TimeZone = tz;
						}
					}
				}
				// Any exception from the handler, the culture setup or the ping setup is turned
				// into the error page below.
				return base.ProcessRequest(request);
			} catch (Exception ex) {
				// The cloud edition emails a report with the method, URL, exception and headers,
				// leaving out Cookie and Authorization. All values are HTML-encoded, and a send
				// failure is swallowed so the 500 page is still returned.
				if (Edition == Edition.Cloud) {
					try {
						var body = "<html><body><pre>" + WebUtility.HtmlEncode(request.HttpMethod) + " " + WebUtility.HtmlEncode(request.Url.ToString()) + "<br /><br />" + WebUtility.HtmlEncode(ex.ToString()) + "<br /><br />";
						foreach (var key in request.Headers.AllKeys) {
							if (string.Equals(key, "Cookie", StringComparison.OrdinalIgnoreCase) || string.Equals(key, "Authorization", StringComparison.OrdinalIgnoreCase))
								continue;
							body += "<br /><br />" + WebUtility.HtmlEncode(key) + ": " + WebUtility.HtmlEncode(request.Headers[key]);
						}
						body += "</pre></body></html>";
						var client = new MyManager.Client();
						client.SendEmail(new MyManager.SendEmailRequest {
							To = new[] { "bugs@vendor.example" },
							Subject = request.Url.Host + ": " + ex.Message,
							Body = body,
							From = "no-reply@vendor.example",
							IsBodyHtml = true
						});
					} catch (Exception) {
					}
				}
				// The page reports the three-part assembly version, the edition and the encoded
				// exception text.
				var response = new HttpResponse { StatusCode = 500 };
				response.Write("<html><head><title>Internal Error</title></head><body><h1>Internal Error</h1><p>Sorry, something went wrong.</p><p>Please report this error to <b>bugs@vendor.example</b>.</p>");
				try {
					// The backup link is offered only when a file id was parsed. Building it is
					// wrapped so that a failure there still lets the rest of the page be written.
					if (fileID != Guid.Empty) {
						response.Write("<p>If possible, please attach your <a href=\"" + new Backup { FileID = fileID }.ToUrl() + "\">Manager backup file</a> so we can reproduce this problem internally.</p>");
					}
				} catch { }
				response.Write("<p>Also, please include the following information in your error report:</p><p><pre>" + typeof(HttpApplication).Assembly.GetName().Version.ToString(3).ToString() + " (" + Edition.ToString() + ")</pre></p><pre><b>" + WebUtility.HtmlEncode(ex.ToString()) + "</b></pre>");
				response.Write(@"
<!--
512 bytes of padding to suppress Internet Explorer's ""Friendly error messages""

Several frequently-seen status codes have ""friendly"" error messages 
that Internet Explorer 5.x displays and that effectively mask the 
actual text message that the server sends.
However, these ""friendly"" error messages are only displayed if the 
response that is sent to the client is less than or equal to a 
specified threshold.
For example, to see the exact text of an HTTP 500 response, 
the content length must be greater than 512 bytes.
-->");
				response.Write("</body></html>");
				response.ContentType = "text/html";
				return response;
			}
		}
	}
}
