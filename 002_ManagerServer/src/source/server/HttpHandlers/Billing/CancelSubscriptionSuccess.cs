/*
 * Shows a fixed confirmation that the subscription was cancelled, reached by redirect after a
 * successful cancel request, with a Continue button back to the billing page.
 */
namespace ManagerServer.HttpHandlers.Billing;

internal sealed class CancelSubscriptionSuccess : HtmlResource
{
    public override void Get()
    {
        using (new Template(this, "Cancel Subscription"))
        using (Div(style: "padding: 50px; margin-left: auto; margin-right: auto; max-width: 600px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc; line-height: 200%"))
        {
            Write("<b>Success</b>");
            Br();
            Write("Your subscription has been cancelled.");
            Br();
            Br();
            using (A(new Billing().ToUrl(), @class: "btn btn-primary", style: "font-weight: bold"))
                Write("Continue");
        }
    }
}
