// Stand-in for the maker's cloud account and billing service (MyManager), used by the Cloud edition pages.
// It reaches no network: see Client for what it answers.
namespace MyManager
{
    // HTML to turn into a PDF (Email).
    public sealed class PostHtmlRequest
    {
        public string Html;
    }
}
