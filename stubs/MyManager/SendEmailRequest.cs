// Stand-in for the maker's cloud account and billing service (MyManager), used by the Cloud edition pages.
// It reaches no network: see Client for what it answers.
namespace MyManager
{
    // An e-mail to send through the cloud service (Email, ResetPassword, HttpApplication error reports).
    public sealed class SendEmailRequest
    {
        public string From;

        public string[] To;

        public string[] Bcc;

        public string Subject;

        public string Body;

        public bool IsBodyHtml;

        public byte[] Attachment;

        public string Filename;
    }
}
