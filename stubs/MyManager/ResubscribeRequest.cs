// Stand-in for the maker's cloud account and billing service (MyManager), used by the Cloud edition pages.
// It reaches no network: see Client for what it answers.
namespace MyManager
{
    // Reactivates an expired subscription with a credit card (Reactivation).
    public sealed class ResubscribeRequest
    {
        public string CustomerToken;

        public string CardNumber;

        public string CardExpiryMonth;

        public string CardExpiryYear;

        public string CardCVC;
    }
}
