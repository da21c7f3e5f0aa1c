// Stand-in for the maker's cloud account and billing service (MyManager), used by the Cloud edition pages.
// It reaches no network: see Client for what it answers.
namespace MyManager
{
    // OK: the subscription is paid.
    public sealed class GetSubscriptionStatusResponse
    {
        public bool OK;
    }
}
