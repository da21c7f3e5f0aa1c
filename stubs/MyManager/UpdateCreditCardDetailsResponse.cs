// Stand-in for the maker's cloud account and billing service (MyManager), used by the Cloud edition pages.
// It reaches no network: see Client for what it answers.
namespace MyManager
{
    // OK: the card was accepted; otherwise Error says why.
    public sealed class UpdateCreditCardDetailsResponse
    {
        public bool OK;

        public string Error;
    }
}
