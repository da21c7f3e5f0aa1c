// Stand-in for the maker's cloud account and billing service (MyManager), used by the Cloud edition pages.
// It reaches no network: see Client for what it answers.
namespace MyManager
{
    // Asks for the billing details of a customer (Billing, PaymentMethod, ResetPassword).
    public sealed class GetCustomerRequest
    {
        public string CustomerToken;
    }
}
