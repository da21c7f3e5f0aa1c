// Stand-in for the maker's cloud account and billing service (MyManager), used by the Cloud edition pages.
// It reaches no network: see Client for what it answers.
namespace MyManager
{
    // Cancels the subscription of a customer (CancelSubscription).
    public sealed class CancelSubscriptionRequest
    {
        public string CustomerToken;
    }
}
