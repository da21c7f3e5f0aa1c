/*
 * Renders a static confirmation page that the reactivation script navigates to after a successful
 * post, and that Reactivation.Get redirects to when nothing needs reactivating; its Continue
 * button links to the site root.
 */
namespace ManagerServer.HttpHandlers.Billing
{
	using Manager.Globalization;
	using HttpFramework;
	using MyManager;
    using Manager.Model;
	using Extensions;

	sealed class ReactivationSuccess : HtmlResource
	{
		public override void Get()
		{
			using (new Template(this, "Reactivation"))
			{
				using (Div(style: "padding: 50px; margin-left: auto; margin-right: auto; max-width: 600px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc; line-height: 200%"))
				{
					using (Div(@class: "page-header", style: "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;")) {
						using (H3(style: "margin: 0px")) {
							Write("Success");
						}
					}
					Write("Your subscription has been reactivated.");
					Br();
					Br();
					using (A("/", @class: "btn btn-primary", style: "font-weight: bold")) {
						Write("Continue");
					}
				}
			}
		}
	}
}
