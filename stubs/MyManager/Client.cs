// Stand-in for the maker's cloud account and billing service (MyManager), used by the Cloud edition pages.
// It reaches no network and never reports a success it did not have: the subscription is unpaid unless a test
// sets Paid, passwords are refused, billing changes are refused, e-mail is not available. HTML to PDF (the maker's
// renderer) is a plain stand-in: the HTML is kept as it is, in a file of the temporary folder, and that file's URL is
// the answer; nothing turns it into a PDF.
namespace MyManager
{
    using System;

    public sealed class Client
    {
        const string BillingNotAvailable = "The billing service is not available in this installation.";

        /// <summary>
        /// Whether GetSubscriptionStatus answers paid. Set only by tests (and reset by them); the program never sets it.
        /// </summary>
        public static bool Paid;

        public GetSubscriptionStatusResponse GetSubscriptionStatus(GetSubscriptionStatusRequest request)
        {
            return new GetSubscriptionStatusResponse { OK = Paid };
        }

        public VerifyPasswordResponse VerifyPassword(VerifyPasswordRequest request)
        {
            return new VerifyPasswordResponse { OK = false };
        }

        // No e-mail, no card, no address, nothing delinquent, no upcoming invoice.
        public GetCustomerResponse GetCustomer(GetCustomerRequest request)
        {
            return new GetCustomerResponse();
        }

        public UpdateCreditCardDetailsResponse UpdateCreditCardDetails(UpdateCreditCardDetailsRequest request)
        {
            return new UpdateCreditCardDetailsResponse { OK = false, Error = BillingNotAvailable };
        }

        public ResubscribeResponse Resubscribe(ResubscribeRequest request)
        {
            return new ResubscribeResponse { OK = false, Error = BillingNotAvailable };
        }

        public UpdateSubscriberEmailResponse UpdateSubscriberEmail(UpdateSubscriberEmailRequest request)
        {
            return new UpdateSubscriberEmailResponse { OK = false, Error = BillingNotAvailable };
        }

        public UpdateSubscriberBillingAddressResponse UpdateSubscriberBillingAddress(UpdateSubscriberBillingAddressRequest request)
        {
            return new UpdateSubscriberBillingAddressResponse { OK = false, Error = BillingNotAvailable };
        }

        public CancelSubscriptionResponse CancelSubscription(CancelSubscriptionRequest request)
        {
            return new CancelSubscriptionResponse { OK = false, Error = BillingNotAvailable };
        }

        public SendEmailResponse SendEmail(SendEmailRequest request)
        {
            throw new NotSupportedException("E-mail through the cloud service is not available in this installation.");
        }

        public PostHtmlResponse PostHtml(PostHtmlRequest request)
        {
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "manager-" + Guid.NewGuid() + ".html");
            System.IO.File.WriteAllText(path, request.Html);
            return new PostHtmlResponse { OK = true, Url = new Uri(path).AbsoluteUri };
        }
    }
}
