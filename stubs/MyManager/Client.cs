// Stand-in for the maker's cloud account and billing service (MyManager), used by the Cloud edition pages.
// It reaches no network and never reports a success it did not have: the subscription is unpaid unless a test
// sets Paid, passwords are refused, billing changes are refused, e-mail and HTML-to-PDF are not available.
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
            throw new NotSupportedException("HTML to PDF through the cloud service is not available in this installation.");
        }
    }
}
