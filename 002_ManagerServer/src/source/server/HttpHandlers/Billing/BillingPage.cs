/*
 * Renders the billing page from customer data that the MyManager client fetches with the stored
 * customer token. A delinquency notice comes first when the customer is delinquent. A card with
 * the Billing header follows it. Restricted users see only a notice in that card. Other users see
 * the contact email, card details, billing address and upcoming invoice, each with a link to its
 * own update or cancel page. Whether UpcomingDate is set decides what the card and invoice
 * sections show.
 */
namespace ManagerServer.HttpHandlers.Billing;
using Manager.Globalization;
using Manager.Model;
using ManagerServer.Extensions;

internal sealed class Billing : HtmlResource
{
    public override void Get()
    {
        using (new Template(this, "Billing"))
        {
            var currentUser = this.GetCurrentUser();
            // This is false when there is no current user, because the property pattern fails on
            // null. Only an existing user of type Restricted is blocked.
            var isRestricted = currentUser is { Type: UserType.Restricted };

            // The customer is fetched before the role check. Restricted users therefore still
            // cause the lookup and can still see the delinquency banner above the restriction
            // notice.
            var client = new MyManager.Client();
            var customerData = client.GetCustomer(new MyManager.GetCustomerRequest
            {
                CustomerToken = Objects.CustomerToken
            });

            using (Div(style: "margin-left: auto; margin-right: auto; width: 600px"))
            {
                if (customerData.Delinquent)
                {
                    using (Div(style: "padding: 20px; line-height: 175%; font-size: 12px; background-color: #ffffdb; border: 1px solid #ccc; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); margin-bottom: 20px"))
                    {
                        Write("<b>We've been unable to collect payment for your subscription</b>");
                        Br();
                        Write("Can you please take a moment to update your credit card details? We will try to collect the payment again. If we are not successful and we don't hear from you, your subscription will be cancelled and you will lose access to Manager Cloud. Please contact us at <u>billing@support.example</u> if you require assistance.");
                    }
                }

                using (Div(style: "padding: 50px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc"))
                {
                    using (Div(@class: "page-header", style: "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;"))
                    using (H3(style: "margin: 0px"))
                        Write("Billing");

                    if (isRestricted)
                    {
                        using (Div(style: "margin-top: 40px; text-align: center; color: red; font-weight: bold; line-height: 175%"))
                            Write("This section is available to administrators only.");
                        // Returning here skips the rest of the page. Dispose still runs for each
                        // enclosing using block, from the header card out to the template, in
                        // reverse order.
                        return;
                    }

                    using (Div(style: "line-height: 200%"))
                    {
                        using (Div(style: "font-weight: bold"))
                            Write("Contact Email");
                        using (Table(style: "font-size: 12px"))
                        using (Tr())
                        {
                            using (Td())
                                Write(customerData.Email);
                            using (Td())
                                using (A(href: new UpdateEmailForm().ToUrl(), @class: "btn btn-default btn-xs", style: "margin-left: 5px"))
                                    Write(Strings.Update);
                        }
                        Br();

                        // Card details appear only when an upcoming invoice date exists, which the
                        // invoice section below treats as an active subscription. Without that
                        // date the whole credit card block, including its link, is left out.
                        if (customerData.UpcomingDate.HasValue)
                        {
                            using (Div(style: "font-weight: bold"))
                                Write("Credit Card");

                            // A blank or whitespace Last4 counts as no card on file. In that case
                            // a prominent button to the payment method page replaces the card row.
                            if (!string.IsNullOrWhiteSpace(customerData.Last4))
                            {
                                using (Table(style: "font-size: 12px"))
                                using (Tr())
                                {
                                    using (Td())
                                        Write(customerData.Brand + " <b>····</b> " + customerData.Last4 + " &minus; " + customerData.ExpirationMonth + "/" + customerData.ExpirationYear);
                                    using (Td())
                                        using (A(href: new PaymentMethod().ToUrl(), @class: "btn btn-default btn-xs", style: "margin-left: 5px"))
                                            Write(Strings.Update);
                                }
                            }
                            else
                            {
                                using (Div(style: "font-size: 12px; color: #666"))
                                    Write("You have currently no credit card on file");

                                using (Div(style: "margin-top: 10px"))
                                using (A(href: new PaymentMethod().ToUrl(), @class: "btn btn-primary btn-sm", style: "font-weight: bold"))
                                    Write("Enter My Credit Card Details");
                            }
                            Br();
                        }

                        using (Div(style: "font-weight: bold"))
                            Write("Billing Address");
                        using (Table(style: "font-size: 12px"))
                        using (Tr())
                        {
                            using (Td())
                            {
                                if (!string.IsNullOrWhiteSpace(customerData.BillingAddress))
                                {
                                    // Only CRLF pairs become line breaks, so 1 Main St\r\nTown
                                    // renders on two lines. A lone \n is left as is and collapses
                                    // to a space in HTML.
                                    Write(customerData.BillingAddress.Replace("\r\n", "<br />"));
                                }
                                else
                                {
                                    using (Span(style: "color: #666"))
                                        Write("No billing address");
                                }
                            }
                            // Top alignment keeps the Update button level with the first address
                            // line when the address spans several lines.
                            using (Td(style: "vertical-align: top"))
                                using (A(href: new UpdateBillingAddress().ToUrl(), @class: "btn btn-default btn-xs", style: "margin-left: 5px"))
                                    Write(Strings.Update);
                        }
                        Br();

                        using (Div(style: "font-weight: bold"))
                            Write("Upcoming Invoice");
                        if (customerData.UpcomingDate.HasValue)
                        {
                            // The date prints as a two-digit day, an abbreviated month name and a
                            // four-digit year, and the currency code is upper-cased, so usd
                            // becomes USD. UpcomingTotal is assumed to be set whenever
                            // UpcomingDate is. The ! only silences the compiler, so a missing
                            // total throws InvalidOperationException.
                            using (Span(style: "font-size: 12px; color: #666"))
                                Write(customerData.UpcomingDate.Value.ToString("dd MMM yyyy") + " &minus; " + (customerData.UpcomingTotal!.Value / 100).ToString() + " " + customerData.Currency.ToUpperInvariant());
                            Br();
                            // The cancel link appears only next to an upcoming invoice, so
                            // customers without an active subscription are not offered it.
                            using (A(href: new CancelSubscription().ToUrl(), style: "font-size: 11px"))
                                Write("Cancel subscription");
                        }
                        else
                        {
                            using (Div(style: "font-size: 12px; color: #666"))
                                Write("You have no active subscription so there is no upcoming invoice.");
                        }
                    }
                }
            }
        }
    }
}
