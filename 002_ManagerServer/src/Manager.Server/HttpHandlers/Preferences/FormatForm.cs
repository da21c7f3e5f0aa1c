/*
 * Shows and saves the date and number format preference. Get looks up the stored DateNumberFormat
 * among the objects under Guid.Empty and falls back to a new instance when none matches. It then
 * renders a POST form with a culture dropdown and an ISO 8601 checkbox. Post parses the submitted
 * fields into a DateNumberFormat, stores it under the same Guid.Empty, and redirects to the
 * Preferences page.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using HttpFramework;
using ManagerServer.Extensions;
using Manager.Globalization;
using Manager.Model;
using Serialization = Manager.Serialization;

namespace ManagerServer.HttpHandlers.Preferences
{
	internal sealed class FormatForm : HtmlResource
	{
		public override void Get()
		{
			// ReSharper disable UseObjectOrCollectionInitializer
			using (new Template(this, Strings.Preferences))
			{
				// SingleOrDefault throws if more than one stored DateNumberFormat has this key, so
				// at most one may exist.
				var dnf = Objects.Get(Guid.Empty).OfType<DateNumberFormat>()
					.SingleOrDefault(x => x.Key == Serialization.DateNumberFormat) ?? new DateNumberFormat();

				using (Div(null, null, "padding: 50px; margin-left: auto; margin-right: auto; " +
					"width: 600px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); " +
					"border: 1px solid #ccc"))
				using (Form(method: "POST"))
				{
					// Sends the serialization key with the form, so the posted fields include the
					// same key that Get filters on.
					InputHidden(name: "Key", value: Serialization.DateNumberFormat.ToString());

					using (Div(@class: "page-header", style: "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;"))
					using (H3(style: "margin: 0px"))
						Write(Strings.DateAndNumberFormat);

					using (Div(@class: "form-group"))
					{
						using (Label())
							Write(Strings.DateAndNumberFormat);

						using (Select(@class: "form-control", name: "Culture"))
						{
							// The selected option comes from the thread's current culture, not
							// from dnf.
							var currentCulture = Thread.CurrentThread.CurrentCulture;
							var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(x => x.EnglishName).ToArray();

							// If the current culture is not among the specific cultures (for
							// example a neutral one), it is added first and selected so the
							// dropdown still shows it.
							if (cultures.All(x => currentCulture.Name != x.Name))
								Option(selected: true, name: currentCulture.EnglishName, value: currentCulture.Name);

							foreach (var culture in cultures)
								Option(selected: currentCulture.Name == culture.Name, name: culture.EnglishName,
									value: culture.Name);
						}

						using (Label(@class: "checkbox"))
						{
							// Browsers send "true" only when the box is ticked, and send nothing
							// otherwise.
							InputCheckbox(name: "ISO8601", value: "true", @checked: dnf.ISO8601);
							Write(Strings.UseISO8601);
						}
					}

					using (Div(@class: "form-group", style: "margin-top: 40px; text-align: center"))
					{
						InputSubmit(@class: "btn btn-success btn-lg", style: "font-weight: bold", value: Strings.Update);
					}
				}
			}
		}

		public override void Post()
		{
			// Runs before the object is stored, so the store happens only after this check
			// returns.
			HttpHandlerExtensions.EnsureCurrentUserNotRestricted(this);
			Objects.Put(Guid.Empty, Request.Form.Parse<DateNumberFormat>());
			Response.RedirectLocation = new Preferences().ToUrl();
		}
	}
}
