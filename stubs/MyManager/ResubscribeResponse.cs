// Stand-in for the maker's cloud account and billing service (MyManager), used by the Cloud edition pages.
// It reaches no network: see Client for what it answers.
namespace MyManager
{
    // OK: the subscription is active again; otherwise Error says why.
    public sealed class ResubscribeResponse
    {
        public bool OK;

        public string Error;
    }
}
