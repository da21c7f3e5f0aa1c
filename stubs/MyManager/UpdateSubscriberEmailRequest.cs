// Stand-in for the maker's cloud account and billing service (MyManager), used by the Cloud edition pages.
// It reaches no network: see Client for what it answers.
namespace MyManager
{
    // Changes the contact e-mail of a customer (UpdateEmailForm).
    public sealed class UpdateSubscriberEmailRequest
    {
        public string CustomerToken;

        public string Email;
    }
}
