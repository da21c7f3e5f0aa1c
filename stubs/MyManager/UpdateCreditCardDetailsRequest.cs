// Stand-in for the maker's cloud account and billing service (MyManager), used by the Cloud edition pages.
// It reaches no network: see Client for what it answers.
namespace MyManager
{
    // Replaces the credit card of a customer (PaymentMethod).
    public sealed class UpdateCreditCardDetailsRequest
    {
        public string CustomerToken;

        public string CardNumber;

        public string CardExpiryMonth;

        public string CardExpiryYear;

        public string CardCVC;
    }
}
