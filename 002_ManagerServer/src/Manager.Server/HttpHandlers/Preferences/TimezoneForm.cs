/*
 * Lets the user choose a time zone. Get lists the system time zones in the order the platform
 * returns them, and selects the one whose Id matches DateTimeWithTimeZone.TimeZone. Each option
 * posts the zone's Id as "Value" together with the hidden serialization key. Post checks the user
 * restriction, stores the parsed Timezone under Guid.Empty, and redirects to Preferences.
 */
using System;
using HttpFramework;
using ManagerServer.Extensions;
using Manager;
using Manager.Globalization;
using Manager.Model;
using Serialization = Manager.Serialization;

namespace ManagerServer.HttpHandlers.Preferences
{
	internal sealed class TimezoneForm : HtmlResource
	{
		public override void Get()
		{
			// ReSharper disable UseObjectOrCollectionInitializer
			using (new Template(this, Strings.Timezone))
			{
				using (Div(null, null, "padding: 50px; margin-left: auto; margin-right: auto; " +
					"width: 600px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); " +
					"border: 1px solid #ccc"))
				using (Form(method: "POST"))
				{
					using (Div(@class: "page-header", style: "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;"))
					using (H3(style: "margin: 0px"))
						Write(Strings.Timezone);

					using (Div(@class: "form-group"))
					{
						using (Label())
							Write(Strings.Timezone);

						using (Select(@class: "form-control", name: "Value"))
						{
							// Options use the zone Id as their value and its DisplayName as their
							// text.
							foreach (var timezone in TimeZoneInfo.GetSystemTimeZones())
								Option(selected: DateTimeWithTimeZone.TimeZone.Id == timezone.Id,
									name: timezone.DisplayName, value: timezone.Id);
						}
					}

					using (Div(@class: "form-group", style: "margin-top: 40px; text-align: center"))
					{
						InputHidden(name: "Key", value: Serialization.Timezone.ToString());
						InputSubmit(@class: "btn btn-success btn-lg", style: "font-weight: bold", value: Strings.Update);
					}
				}
			}
		}

		public override void Post()
		{
			HttpHandlerExtensions.EnsureCurrentUserNotRestricted(this);
			// Restriction check comes first, so the Put only happens once it returns.
			Objects.Put(Guid.Empty, Request.Form.Parse<Timezone>());
			Response.RedirectLocation = new Preferences().ToUrl();
		}
	}
}
