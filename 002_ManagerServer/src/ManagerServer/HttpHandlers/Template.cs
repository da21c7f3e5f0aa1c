/*
 * Wraps the output of another HtmlResource in the shared page frame. The constructor opens the
 * html, head and body elements, writes the title, styles and navigation bar, and for an open
 * business file adds a header, a tab sidebar and a content cell. It leaves those elements open in
 * fields so the wrapped resource's content is written inside them. Dispose must run after that
 * content is written: it closes the open elements innermost first and adds trailing styles and a
 * render-time note. The stopwatch started in the constructor is read in Dispose, so the two calls
 * bracket the whole page.
 */
#pragma warning disable 1591

using System;
using System.Linq;
using System.IO;
using System.Reflection;
using HttpFramework;
using HttpFramework.Html;
using Manager.Model;

using ManagerServer.Extensions;
using ManagerServer.HttpHandlers.Businesses;
using ManagerServer.HttpHandlers.Preferences;
using ManagerServer.HttpHandlers.Users;
using ManagerServer.HttpHandlers.Forum;

namespace ManagerServer.HttpHandlers
{
	sealed class Template : HtmlResource, System.IDisposable
	{
		/// <summary>
		/// Copies FileID, Response, Request and Application from the wrapped resource so that
		/// helpers called on this object work on the same request, response and business file as
		/// the page being wrapped.
		/// </summary>
		public Template(HtmlResource resource, string title)
		{
			// Started before anything is written, so the milliseconds printed in Dispose cover the
			// frame, the wrapped content and the closing of the inner table.
			this.stopwatch.Start();
			this.resource = resource;

			this.FileID = resource.FileID;
			this.Response = resource.Response;
			this.Request = resource.Request;
			this.Application = resource.Application;

			// A FileID that matches no Business stored under Guid.Empty sets a redirect to the
			// business list and stops here. The html, body and other element fields then stay
			// null, and nothing of the frame is written.
			if (this.FileID.HasValue && !this.Objects.Get (Guid.Empty).OfType<Business> ().Any (x => x.Key == this.FileID.Value)) {
				this.Response.RedirectLocation = new Businesses.Businesses ().ToUrl ();
				return;
			}

			var application = (HttpApplication)this.Application;

			// The wrapped resource's full type name is matched against namespace prefixes further
			// down to mark the active navigation cell and the active business tab.
			var name = resource.GetType().FullName;

			this.title = title;

			// Stays empty unless a file is open. It feeds both the browser title and the business
			// heading shown above the tabs.
			var subtitle = "";

			this.html = Html();

			using (Head())
			{
				Write("<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge,chrome=1\" >");
				Write("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />");

				// Titles are built outward from the product name. For example, title "Customers"
				// with business "Shop" and no whitelabel gives "Customers - Shop - Manager"; with
				// a null title and no file it is just "Manager".
				var htmlTitle = application.Whitelabel ? "Accounting" : "Manager";

				if (this.FileID.HasValue)
				{
					subtitle = this.GetBusinessName();
					htmlTitle = subtitle + " - " + htmlTitle;
				}

				if (title != null)
					htmlTitle = title + " - " + htmlTitle;

				Title(htmlTitle);

				if (!application.Whitelabel)
				{
					Write("<link rel=\"shortcut icon\" href=\"/resources/favicon.ico\">");
					Write("<link rel=\"apple-touch-icon\" href=\"/resources/icon-iphone.png\">");
					Write("<link rel=\"apple-touch-icon\" sizes=\"72x72\" href=\"/resources/icon-ipad.png\">");
					Write("<link rel=\"apple-touch-icon\" sizes=\"114x114\" href=\"/resources/icon-iphone4.png\">");
				}

				// The assembly version is appended as a query string, so after an upgrade browsers
				// request the new stylesheet instead of reusing a cached copy.
				LinkStylesheet("resources/bootstrap/css/bootstrap.css?" + typeof(Template).Assembly.GetName().Version.ToString());
				LinkStylesheet("resources/theme.css?" + typeof(Template).Assembly.GetName().Version.ToString());

				Script("resources/respond/respond-min.js?" + typeof(Template).Assembly.GetName().Version.ToString());

				using (var style = Style())
				{
					// Layout direction rules come first, followed by the styles for the tab
					// sidebar built later in the constructor.
					Write(GetInlineCss());

					Write("a.file-close:hover { color: #999; }");

					Write("div.tab { padding: 0px; background-color: #fafafa; box-shadow: inset 1px 1px 0px #fff; }");
					Write("div.tab img { opacity: 0.4; margin-right: 10px; vertical-align: top; width: 16px; height: 16px }");
					Write("div.tab-active { background-color: #fff; border-right: none }");
					Write("div.tab a, div.tab span { line-height: 16px; display: block; white-space: nowrap; padding: 12px; padding-right: 24px; font-size: 11px; font-weight: bold; }");
					Write("div.tab table { border: 1px solid #ccc; border-top: none; font-family: 'Lucida Grande',Verdana,sans-serif; border-spacing: 0px; width: 100% }");
					Write("div.tab-active table { border-right: 1px solid #fff }");
					Write("div.tab a:hover { text-decoration: none }");
					Write("div.tab a:hover img { opacity: 0.6 }");
					Write("div.tab-active img { opacity: 0.6 }");
					Write("div.tab span.count { background-color: #FFFFFF; border: 1px solid #CCCCCC; border-radius: 3px 3px 3px 3px; color: #666666; font-size: 10px; font-weight: bold; padding: 3px 6px; }");
					Write("div.tab span.count-zero { border: 1px solid #EEEEEE; color: #DDDDDD }");

                    Write("@media print { body { -webkit-print-color-adjust: exact !important; } }");
                }

				// Linked after the built-in styles, so under the CSS cascade its rules override
				// earlier ones of equal specificity.
				LinkStylesheet("resources/custom.css?" + typeof(Template).Assembly.GetName().Version.ToString());
			}

			var rtl = "";

			// Only a language named "dv" switches the body to right-to-left. GetInlineCss
			// separately decides its mirrored rules from the thread culture.
			if (Manager.Query.Language.GetLanguage(this.Objects).Name == "dv") {
				rtl = "; direction: rtl";
			}

			// Kept open in a field. Everything that follows, including the wrapped content, is
			// nested inside it until Dispose closes it.
			body = Body("background: #eee url('resources/noise.png')" + rtl);

			Write("<noscript><div class=\"print-display-none\" style=\"background-color: yellow; padding: 10px; text-align: center; font-weight: bold; border-bottom: 1px solid #ccc; font-size: 16px\">Javascript Error</div></noscript>");


			// The login and password-reset pages get no reminder banner and no navigation bar,
			// only the body and wrapper.
			if (!(resource is Login || resource is ResetPassword || resource is ResetPasswordSuccess))
			{
				if (application.Edition == Edition.Server) {
					// In the server edition, the evaluation reminder appears when no License with
					// the license key is stored under Guid.Empty. SingleOrDefault throws if more
					// than one matches.
					if (this.Objects.Get (Guid.Empty).OfType<License> ().SingleOrDefault (x => x.Key == Manager.Serialization.License) == null) {
						using (Div(null, "print-display-none", "text-align: center; background-color: #ffffdb; padding: 10px; font-size: 12px; border-bottom: 1px solid #ccc; color: #444")) {
							Write ("<b>Reminder</b> &minus;This is an evaluation version only. Please ");

							using (A ("https://my.vendor.example/purchase", style: "font-weight: bold")) {
								Write ("purchase a license now");
							}

							Write (", and then ");

							using (A (new About.License().ToUrl(), style: "font-weight: bold")) {
								Write ("enter your product key");
							}

							Write (" to continue using the software without this notice.");
						}
					}
				}

				using (var style = Style())
				{
					// The cloud edition pins the navbar to the top of the window. This is why the
					// wrapper's top padding is raised from 35 to 85 pixels below.
					if (application.Edition == Edition.Cloud)
						Write("#navbar { z-index: 1000; position: fixed; right: 0; left: 0; top: 0; margin: 0px; }");

					Write("#navbar { font-size: 12px; background-color: #FAFAFA; background-image: -moz-linear-gradient(top, #ffffff, #f2f2f2); background-image: -webkit-gradient(linear, 0 0, 0 100%, from(#ffffff), to(#f2f2f2)); background-image: -webkit-linear-gradient(top, #ffffff, #f2f2f2); background-image: -o-linear-gradient(top, #ffffff, #f2f2f2); background-image: linear-gradient(to bottom, #ffffff, #f2f2f2); filter: progid:DXImageTransform.Microsoft.gradient(startColorstr='#ffffffff', endColorstr='#fff2f2f2', GradientType=0); *zoom: 1; background-repeat: repeat-x; border: 1px solid #D4D4D4; font-weight: bold; border-width: 0 0 1px 0; box-shadow: 0 1px 10px rgba(0, 0, 0, 0.1); -webkit-box-shadow: 0 1px 10px rgba(0, 0, 0, 0.1); -moz-box-shadow: 0 1px 10px rgba(0, 0, 0, 0.1); }");
					Write("#navbar table { width: 100%; border-collapse: collapse; }");
					Write("#navbar td { width: 1px; white-space: nowrap; }");
					Write("#navbar td.active { color: #555555; background-color: #e5e5e5; -webkit-box-shadow: inset 0 3px 8px rgba(0, 0, 0, 0.125); -moz-box-shadow: inset 0 3px 8px rgba(0, 0, 0, 0.125); box-shadow: inset 0 3px 8px rgba(0, 0, 0, 0.125); }");
					Write("#navbar a { color: #777777; display: block; padding: 15px }");
					Write("#navbar a:hover { color: #333; text-decoration: none }");
					Write("#navbar a img { margin-right: 6px; margin-top: -4px; opacity: 0.4;}");
					Write("#navbar a:hover img { opacity: 0.8 }");

				}

				using (Div("navbar", "print-display-none"))
				{
					using (Div(null, null, "padding-right: 15px"))
					{
						using (var table = Table())
						using (Tr())
						{							
							var currentUser = this.GetCurrentUser();

							// Prefix tests on the type name. For example, a resource of type
							// ManagerServer.HttpHandlers.Users.Something gives the Users cell the
							// "active" class.
							var isProfile = name.StartsWith("ManagerServer.HttpHandlers.Profile.");
							var isBusinesses = name.StartsWith("ManagerServer.HttpHandlers.Businesses.");
							var isAbout = name.StartsWith("ManagerServer.HttpHandlers.About.");
							var isUsers = name.StartsWith("ManagerServer.HttpHandlers.Users.");
							var isBilling = name.StartsWith("ManagerServer.HttpHandlers.Billing.");
							var isPreferences = name.StartsWith("ManagerServer.HttpHandlers.Preferences.");
							var isForum = name.StartsWith("ManagerServer.HttpHandlers.Forum.");

							// Back uses the browser history rather than a server URL, so it
							// returns to whatever page came before.
							using (Td()) using (A("javascript:window.history.back();")) { Img("resources/webalys/_16px/triangle-big-3-01.png", style: "margin-top: -2px"); Write(Manager.Globalization.Strings.Back); }
							using (Td(@class: isBusinesses ? "active" : null)) using (A(new Businesses.Businesses().ToUrl())) { Img("resources/webalys/_16px/places-11.png", style: "margin-top: -2px"); Write(Manager.Globalization.Strings.Businesses); }
							using (Td(@class: isUsers ? "active" : null)) using (A(new Users.Users().ToUrl())) { Img("resources/webalys/_16px/users-23.png", style: "margin-top: -2px"); Write(Manager.Globalization.Strings.Users); }
							using (Td(@class: isPreferences ? "active" : null)) using (A(new Preferences.Preferences().ToUrl())) { Img("resources/webalys/_16px/setting-2.png", style: "margin-top: -2px"); Write(Manager.Globalization.Strings.Preferences); }

							if (application.Edition == Edition.Cloud)
								using (Td(@class: isBilling ? "active" : null)) using (A(new Billing.Billing().ToUrl())) { Img("resources/webalys/_16px/business-32.png", style: "margin-top: -2px"); Write("Billing"); }

							if (!application.Whitelabel)
							{
								// Guides, Forum and About appear only when not whitelabel and when
								// there is no current user or the user is an administrator.
								if (currentUser == null || currentUser.Type == Manager.Model.UserType.Administrator)
								{
									using (Td()) using (A("http://guides.vendor.example", target: "_blank")) { Img("resources/webalys/_16px/objects-59.png", style: "margin-top: -2px"); Write(Manager.Globalization.Strings.Guides); }
									using (Td(@class: isForum ? "active" : null)) using (A(new Forum.Forum().ToUrl())) { Img("resources/webalys/_16px/communication-100.png", style: "margin-top: -2px"); Write(Manager.Globalization.Strings.Forum); }
									using (Td(@class: isAbout ? "active" : null)) using (A(new About.About().ToUrl())) { Img("resources/m.png", style: "margin-top: -2px"); Write(Manager.Globalization.Strings.AboutManager); }
								}
							}

							// The navbar's other cells are 1px wide and nowrap, so they shrink to
							// fit their content. This auto-width empty cell takes the remaining
							// space and pushes the user name and Logout to the right edge.
							using (Td(style: "width: auto")) { }

							if (currentUser != null) {

								// The user name is HTML-encoded because Write emits raw markup.
								using (Td(@class: isProfile ? "active" : null)) using (A(new Profile.ChangePasswordForm().ToUrl())) { Img("resources/webalys/_16px/users-4.png", style: "margin-top: -2px"); Write(System.Net.WebUtility.HtmlEncode(currentUser.Name)); }
								using (Td()) using (A(new Logout().ToUrl())) { Img("resources/webalys/_16px/interface-13.png", style: "margin-top: -2px"); Write(Manager.Globalization.Strings.Logout); }
							}

						}
					}
				}
			}

			var padding = 35;
			if (application.Edition == Edition.Cloud)
				padding = 85;

			// Kept open in a field so the content stays inside the padded area. Dispose closes it
			// after the timing note.
			wrapper = Div(@class: "print-reset", style: "padding: 35px; padding-top: " + padding + "px");

			// The business header and tab sidebar are skipped when no file is open, and on the
			// NewVersionRequired and FileCorruped pages.
			if (FileID.HasValue && !(resource is Businesses.Business.NewVersionRequired || resource is Businesses.Business.FileCorruped))
			{
				var isAdministrator = this.IsAdministrator();

				table = Table(@class: "print-reset", style: "width: 100%; border-collapse: separate");

				using (Tr())
				{

					using (Td(@class: "print-reset", style: "border: 1px solid #ccc; padding-left: 20px; padding-right: 20px; background-color: #f3f3f3; box-shadow: inset 1px 1px 0px #fff;", colspan: 2))
					{
						using (Div(null, "print-display-none", "line-height: 54px"))
						{
							using (var table_ = Table(style: "width: 100%"))
							using (Tr())
							{
								using (var td = Td(style: "vertical-align: middle; width: 1px; padding-right: 10px"))
								{
									using (A(new Businesses.Businesses().ToUrl(), @class: "text-decoration-none file-close", style: "color: #ccc; font-size: 24px; display: block; font-weight: bold")) Write("&times;");
								}

								using (Td(style: "vertical-align: middle"))
								{
									using (Span(style: "text-shadow: 1px 1px 0 #FFFFFF; color: #555555; font-size: 18px; font-weight: bold")) Write(System.Net.WebUtility.HtmlEncode(subtitle));

									if (isAdministrator)
									{
										// Passing the current page as Referrer lets the rename
										// form go back to where the user was.
										var editUrl = new Businesses.Business.BusinessNameForm() { FileID = FileID.Value, Referrer = resource.ToUrl() }.ToUrl();
										using (A(editUrl, style: "font-size: 11px; margin-left: 10px; color: #999; text-shadow: 1px 1px 0px #fff")) Write(Manager.Globalization.Strings.Rename);
									}
								}

								var currentUserPermissions = this.GetCurrentUserPermissions();
								// The Backup button is shown only to users with FullAccess to this
								// file.
								var canBackUp = currentUserPermissions.AccessType == Manager.Model.AccessType.FullAccess;

								if (canBackUp)
								{
									using (Td(style: "width: 1px; white-space: nowrap"))
									{
										// The tooltip shows the file's path on disk, BaseDirectory
										// plus FileID plus ".manager". The cloud edition passes
										// null instead of the path.
										var fileName = Path.Combine(application.Objects.BaseDirectory, this.FileID.Value + ".manager");

										if (application.Edition == Edition.Cloud)
											fileName = null;
										
										var url = new Businesses.Business.Backup() { FileID = FileID.Value }.ToUrl();
										using (A(url, @class: "btn btn-default btn-sm", style: "font-weight: bold", title: fileName)) Write(Manager.Globalization.Strings.Backup);
									}
								}

							}
						}
					}
				}

				// Second row of the outer table, left open: it holds the tab sidebar and the
				// content cell, and is closed in Dispose.
				tr = Tr();
				using (Td(@class: "print-reset", style: "width: 1px; vertical-align: top; padding: 0; background-image: url('resources/graypixel.png'); background-repeat:repeat-y; background-position: right top"))
				{
					using (Div(null, "print-display-none"))
					{
						var tabs = Extensions.Tabs.GetTabs(this, true);

						int countHidden = 0;

						foreach (var item in tabs.GetAll()) {

							string fadeVisible = null;

							// On the tab customization page, every tab is listed as plain grey
							// text with a data-bind value naming the tab, so client-side script
							// can fade it. Summary, JournalEntries, Reports, Settings and any tab
							// with a positive count get no binding. On all other pages, tabs that
							// are not Visible are skipped.
							if ((resource is Businesses.Business.Tabs)) {

								fadeVisible = "fadeVisible: " + item.Name;

								if (item.Name == "Summary")
									fadeVisible = null;
								if (item.Name == "JournalEntries")
									fadeVisible = null;
								if (item.Name == "Reports")
									fadeVisible = null;
								if (item.Name == "Settings")
									fadeVisible = null;

								if (item.Count.HasValue && item.Count > 0)
									fadeVisible = null;
							
							} else if (!item.Visible) {
								countHidden++;
								continue;
							}

							// A tab is active when the resource's type lies under its namespace.
							// For example, item "Customers" is active for
							// ...Business.Customers.Edit. The trailing dot keeps "Customers" from
							// matching a longer name such as "CustomersX".
							using (Div(@class: "tab" + (name.StartsWith("ManagerServer.HttpHandlers.Businesses.Business." + item.Name + ".") ? " tab-active" : ""), style: null, dataBindValue: fadeVisible))
							using (var table_ = Table())
							using (Tr())
							{
								using (Td())
								{
									if (resource is Businesses.Business.Tabs) {
										using (Span(style: "color: #999; text-shadow: 1px 1px 0px #fff"))
										{
											Img("resources/webalys/_16px/" + item.Icon + ".png");
											Write(item.DisplayName);
										}
									} else {
										using (A(item.HttpHandler))
										{
											Img("resources/webalys/_16px/" + item.Icon + ".png");
											Write(item.DisplayName);
										}
									}
								}

								// Tabs without a count get no badge. A count of exactly zero adds
								// "count-zero" for the faded style.
								if (item.Count.HasValue) {
									using (Td(style: "text-align: right; padding-right: 10px; width: 1px"))
									using (Span(@class: "count" + (item.Count.Value == 0 ? " count-zero" : "")))
										Write(item.Count.Value.ToLocalString());
								}
							}
						}

						using (Div(style: "height: 100px"))
						{
							// Administrators outside the customization page get a Customize link.
							// The arrow image is shown while the file holds no Tabs object with
							// the tabs key, that is, until the tabs have been customized once.
							if (isAdministrator && !(resource is Businesses.Business.Tabs)) {

								using (Div(null, style: "text-align: center; padding-top: 10px"))
									using (A(new Businesses.Business.Tabs() { FileID = FileID.Value, Key = Manager.Serialization.Tabs, Referrer = resource.ToReferrer() }.ToUrl(), @class: "btn btn-link btn-xs", style: "font-weight: bold; text-shadow: 1px 1px 0px #fff")) {
										Write (Manager.Globalization.Strings.Customize);
									}

								if (!this.Objects.Get(FileID.Value).OfType<Manager.Model.Tabs>().Any(x => x.Key == Manager.Serialization.Tabs)) {
									using (Div(null, style: "text-align: center; padding-top: 10px"))
										Img("resources/arrow.png");
								}

							}

						}
					}
				}

				// Left open: this is the cell the wrapped resource's content is written into.
				// Dispose closes it first.
				td = Td(@class: "print-reset", style: "vertical-align: top; background-color: #fff; border-bottom: 1px solid #ccc; border-right: 1px solid #ccc; padding: 30px");

			}
		}

		/// <summary>
		/// Builds the shared inline CSS as one string. For a right-to-left thread culture, the
		/// float-left/float-right and text-align-left/text-align-right utility classes swap sides,
		/// and table cells and tab items are aligned to the right. Left-to-right cultures get the
		/// literal meanings.
		/// </summary>
		public static string GetInlineCss()
		{
			var result = "";

			result += "ul, ol { padding-left: 10px }";

			if (System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.IsRightToLeft)
			{
				result += ".tabs > li, .pills > li { float: right !important; }";
				result += ".table th, .table td { text-align: right; }";
				result += ".float-left { float: right !important; }";
				result += ".float-right { float: left !important; }";
				result += ".text-align-left { text-align: right !important; }";
				result += ".text-align-right { text-align: left !important; }";
			}
			else
			{
				result += ".float-left { float: left !important; }";
				result += ".float-right { float: right !important; }";
				result += ".text-align-left { text-align: left !important; }";
				result += ".text-align-right { text-align: right !important; }";
			}

			result += "div.content { background-color: #fff; padding: 30px; box-shadow: 0px 0px 5px #ccc; border: 1px solid #ccc; width: auto }";

			return result;
		}

		/// <summary>
		/// Closes elements in the reverse of the order the constructor opened them: td, tr and
		/// table first, then the trailing styles and timing note, then wrapper, body and html. Each
		/// field is null-checked, so this runs the same after the early redirect return or when no
		/// file frame was opened.
		/// </summary>
		public void Dispose()
		{
			if (td != null)
				td.Dispose();

			if (tr != null)
				tr.Dispose();

			if (table != null)
				table.Dispose();

				// Written after the business table is closed but still inside the wrapper and
				// body, so these select2 and panel overrides follow the wrapped content and any
				// styles it linked.
				using (Style())
				{
					Write(".select2-container .select2-choice { height: 30px; line-height: 30px }");
					Write(".select2-container .select2-choice .select2-chosen { font-size: 12px; color: #555 }");
					Write(".select2-container .select2-choice.select2-default .select2-chosen { color: #ccc }");
					Write(".select2-container, .select2-drop { font-size: 12px; font-family: \"Helvetica Neue\",Helvetica,Arial,sans-serif; }");
					Write(".select2-container .select2-choice { background-image: none; box-shadow: 0 1px 1px rgba(0, 0, 0, 0.075) inset }");
					Write(".select2-container .select2-choice { border: 1px solid #ccc }");
					Write(".select2-container-active .select2-choice { border: 1px solid #5897FB }");
					Write(".select2-container .select2-choice .select2-arrow { background: none; border-left: none }");
					Write("table.input td input, table.input td select, table.input td .select2-container { margin-bottom: 0px }");
					Write(".alert { box-shadow: 1px 1px 0 #fff inset; }");
					Write(".panel-heading .label { box-shadow: 0px 1px 2px rgba(0, 0, 0, 0.5) inset; }");
					Write(".panel-default { min-width: 0px; }");
					Write(".tt-suggestions { font-size: 12px; }");
				}

			// Stopped before the timing note is written, so the figure excludes closing the
			// wrapper, body and html.
			stopwatch.Stop();

			using (Div(null, "print-display-none", "text-align: right; font-size: 10px; color: #ccc; padding-top: 3px; padding-right: 3px;  text-shadow: 1px 1px 0px #fff"))
				Write(stopwatch.ElapsedMilliseconds.ToString() + "ms");

			if (this.wrapper != null)
				this.wrapper.Dispose();

			if (body != null)
				body.Dispose();

			if (html != null)
				html.Dispose();

		}

		HttpFramework.Html.Html html;
		HttpFramework.Html.Body body;

		System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

		/// <summary>
		/// Hold elements the constructor left open for Dispose to close. They remain null when the
		/// constructor returned early, when no file was open, or (for the table, row and cell) when
		/// the file frame was skipped.
		/// </summary>
		HttpFramework.Html.Div wrapper;
		HttpFramework.Html.Table table;
		HttpFramework.Html.Tr tr;
		HttpFramework.Html.Td td;

		string title;

		/// <summary>
		/// The wrapped resource, kept alongside the request state copied from it in the
		/// constructor.
		/// </summary>
		HtmlResource resource;
	}
}
