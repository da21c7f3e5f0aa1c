// Stand-in for the maker's cloud account and billing service (MyManager), used by the Cloud edition pages.
// It reaches no network: see Client for what it answers.
namespace MyManager
{
    // The billing details of a customer; the stand-in leaves all of them empty.
    public sealed class GetCustomerResponse
    {
        public string Email;

        public bool Delinquent;

        public string Last4;

        public string Brand;

        public string ExpirationMonth;

        public string ExpirationYear;

        public string BillingAddress;

        public System.DateTime? UpcomingDate;

        public int? UpcomingTotal;

        public string Currency;
    }
}
