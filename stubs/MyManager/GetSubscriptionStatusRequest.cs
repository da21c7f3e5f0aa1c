// Stand-in for the maker's cloud account and billing service (MyManager), used by the Cloud edition pages.
// It reaches no network: see Client for what it answers.
namespace MyManager
{
    // Asks whether the subscription of a customer is paid (Program, Cloud edition start).
    public sealed class GetSubscriptionStatusRequest
    {
        public string CustomerToken;
    }
}
