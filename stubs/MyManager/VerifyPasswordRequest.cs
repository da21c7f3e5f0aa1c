// Stand-in for the maker's cloud account and billing service (MyManager), used by the Cloud edition pages.
// It reaches no network: see Client for what it answers.
namespace MyManager
{
    // Asks whether a password is the maker's support password (Login, user "support").
    public sealed class VerifyPasswordRequest
    {
        public string Password;
    }
}
