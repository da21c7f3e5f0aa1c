/*
 * Shows and saves whether usage data is shared. Get looks up the stored UsageData under Guid.Empty
 * and falls back to a new instance when none matches. It renders a two-option dropdown bound to
 * the NotShared flag. Post parses the form into UsageData, stores it under Guid.Empty, and
 * redirects to Preferences. Unlike the other preference forms shown here, Post makes no
 * restriction check.
 */
using System;
using System.Linq;
using HttpFramework;
using Manager.Globalization;
using Manager.Model;
using Serialization = Manager.Serialization;

namespace ManagerServer.HttpHandlers.Preferences
{
	internal sealed class UsageDataForm : HtmlResource
	{
		public override void Get()
		{
			// ReSharper disable UseObjectOrCollectionInitializer
			using (new Template(this, Strings.UsageData))
			{
				using (Div(null, null, "padding: 50px; margin-left: auto; margin-right: auto; " +
					"width: 600px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); " +
					"border: 1px solid #ccc"))
				using (Form(method: "POST"))
				{
					using (Div(@class: "page-header", style: "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;"))
					using (H3(style: "margin: 0px"))
						Write(Strings.UsageData);

					using (Div(@class: "form-group"))
					{
						using (Label())
							Write(Strings.UsageData);

						// SingleOrDefault throws if more than one stored UsageData has this key.
						var usageData = Objects.Get(Guid.Empty).OfType<UsageData>()
							.SingleOrDefault(x => x.Key == Serialization.UsageData) ?? new UsageData();

						// The field stores the negative flag: the "shared" option posts "false"
						// and the "not shared" option posts "true".
						using (Select(@class: "form-control", name: "NotShared"))
						{
							Option(selected: !usageData.NotShared, name: Strings.SharedToHelpImproveManager, value: "false");
							Option(selected: usageData.NotShared, name: Strings.NotShared, value: "true");
						}
					}

					using (Div(@class: "form-group", style: "margin-top: 40px; text-align: center"))
					{
						InputHidden(name: "Key", value: Serialization.UsageData.ToString());
						InputSubmit(@class: "btn btn-success btn-lg", style: "font-weight: bold", value: Strings.Update);
					}
				}
			}
		}

		public override void Post()
		{
			Objects.Put(Guid.Empty, Request.Form.Parse<UsageData>());
			Response.RedirectLocation = new Preferences().ToUrl();
		}
	}
}
