/*
 * Asks the customer to confirm cancelling their subscription and then carries out the
 * cancellation. Get renders a form that posts back to this same URL, with a No link back to the
 * billing page. Post asks the MyManager client to cancel, using the stored customer token.
 */
namespace ManagerServer.HttpHandlers.Billing;

internal sealed class CancelSubscription : HtmlResource
{
    public override void Get()
    {
        using (new Template(this, "Cancel Subscription"))
        using (Div(style: "padding: 50px; margin-left: auto; margin-right: auto; max-width: 600px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc; line-height: 200%"))
        {
            using (P(style: "line-height: 175%; text-shadow: 1px 1px 0px #fff; font-weight: bold"))
            {
                using (Div(@class: "page-header", style: "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;"))
                using (H3(style: "margin: 0px"))
                    Write("Cancel Subscription");
                Write("Are you sure you want to cancel your subscription?");
            }
            Br();
            using (Form(ToUrl(), null, "POST"))
            {
                InputSubmit(@class: "btn btn-danger btn-sm", style: "font-weight: bold", value: "Yes");
                Write("&nbsp;");
                using (A(new Billing().ToUrl(), @class: "btn btn-default btn-sm"))
                    Write("No");
            }
        }
    }

    public override void Post()
    {
        var client = new MyManager.Client();
        var result = client.CancelSubscription(new MyManager.CancelSubscriptionRequest()
        {
            CustomerToken = Objects.CustomerToken
        });
        // Success redirects to the confirmation page. Any other outcome redirects back here, which
        // shows the same question again with no error message.
        if (result.OK)
        {
            Response.RedirectLocation = new CancelSubscriptionSuccess().ToUrl();
            return;
        }
        Response.RedirectLocation = ToUrl();
    }
}
