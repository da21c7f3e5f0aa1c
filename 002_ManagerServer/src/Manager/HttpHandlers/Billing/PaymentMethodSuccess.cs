/*
 * Confirmation page the payment script opens after card details are accepted. It always shows a
 * success notice. A Continue button to Billing appears only when GetCurrentUser returns a user, so
 * anyone without a current user sees the notice alone.
 */
using HttpFramework;
using HttpFramework.Html;
using ManagerServer.Extensions;
using Manager.Query;
using Manager.Globalization;

namespace ManagerServer.HttpHandlers.Billing
{
    sealed class PaymentMethodSuccess : HtmlResource
    {
        public override void Get()
        {
            using (new Template(this, "Payment Method"))
            {
                using (Div(style: "padding: 50px; margin-left: auto; margin-right: auto; max-width: 600px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc; line-height: 200%"))
                {
                    Write("<b>Success</b>");
                    Br();
                    Write("Your card details have been updated.");

                    if (this.GetCurrentUser () != null)
					{
						Br ();
						Br ();

						using (A (href: new Billing ().ToUrl (), @class: "btn btn-primary", style: "font-weight: bold"))
							Write ("Continue");
					}
                }
            }
        }
    }
}
