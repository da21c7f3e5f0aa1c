// Stand-in for the maker's cloud account and billing service (MyManager), used by the Cloud edition pages.
// It reaches no network: see Client for what it answers.
namespace MyManager
{
    // Changes the billing address of a customer (UpdateBillingAddress).
    public sealed class UpdateSubscriberBillingAddressRequest
    {
        public string CustomerToken;

        public string BillingAddress;
    }
}
