/*
 * Builds the About page inside the shared Template. The page shows an icon, the product name with
 * the running assembly's version, and an external link. For any language other than the two
 * English variants, it lists the translators whose language matches the current one. Editions
 * other than Cloud show the application data directory. Desktop pairs that directory with a Change
 * button that opens SetApplicationDataForm, while Server shows it read-only. The page ends with a
 * small link to TaxReportDefinitions.
 */
using System;
using System.Linq;
using HttpFramework;
using HttpFramework.Html;
using ManagerServer.Extensions;
using Manager.Query;
using Manager.Globalization;

namespace ManagerServer.HttpHandlers.About
{
	sealed class About : HtmlResource
	{
		public override void Get()
		{
			using (new Template(this, "About"))
			{
				using (Div(@class: "print-reset", style: "width: 600px; margin-left: auto; margin-right: auto; padding: 50px; " +
					"background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc"))
				{
					using (Table(style: "width: 100%"))
					using (Tr())
					{
						using (Td(style: "width: 1px; padding-right: 20px"))
							Img("resources/icon-iphone4.png");

						using (Td(style: "vertical-align: middle"))
						{
							var version = typeof(About).Assembly.GetName().Version;
							using (Span(style: "font-weight: bold; line-height: 200%"))
								Write("Manager " + version.ToString(3));
							Br();

							using (A("http://www.vendor.example", target: "_blank", style: "font-weight: bold; line-height: 200%"))
								Write("www.vendor.example");
						}
					}

					var language = Language.GetLanguage(this.Objects);

					if (language.Name != "en-US" && language.Name != "en-GB")
					{
						// Each value pairs a name (Item1) with a language name (Item2). Entries
						// are filtered to the current language and sorted by name, so
						// ("Bob","de-DE") and ("Ann","de-DE") render as "Ann, Bob" for de-DE.
						var translators = Translators
							.Values
							.Where(x => x.Item2 == language.Name)
							.Select(x => x.Item1)
							.OrderBy(x => x)
							.ToArray();

						// With no matching translator, the whole section, heading included, is
						// skipped.
						if (translators.Any())
						{
							Hr();
							using (Label(style: "font-weight: bold"))
								Write(Strings.Translators);

							using (Div())
								Write(string.Join(", ", translators));
						}
					}

					var application = ((HttpApplication)Application);

					// Cloud shows no directory section at all.
					if (application.Edition != Edition.Cloud)
					{
						Hr();
						using (Label(style: "font-weight: bold"))
							Write(Strings.ApplicationData);

						if (application.Edition == Edition.Desktop)
						{
							using (Div(@class: "input-group"))
							{
								// The box is disabled, so the path can only be changed through the
								// form the button opens.
								InputText(value: this.Objects.BaseDirectory, @class: "form-control", disabled: true);

								using (Span(@class: "input-group-btn"))
								using (A(href: new SetApplicationDataForm().ToUrl(), @class: "btn btn-default", style: "font-weight: bold; background-color: #eee; border-left: none"))
									Write(Strings.Change);
							}
						}

						// Server gets the same read-only path but no Change button.
						if (application.Edition == Edition.Server)
							InputText(value: this.Objects.BaseDirectory, @class: "form-control", disabled: true);
					}

					using (Div(style: "padding-top: 20px; text-align: right"))
					using (A(new HttpHandlers.Misc.TaxReportDefinitions().ToUrl(), style: "font-size: 10px"))
						Write("Croudsourcing");
				}
			}
		}
	}
}
