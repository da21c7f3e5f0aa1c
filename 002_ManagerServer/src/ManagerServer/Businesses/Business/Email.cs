/*
 * Turns posted HTML into a PDF, emails it and records the email. Post reads the recipients,
 * sender, subject, body and HTML from the form. It replaces the business's logo URLs with base64
 * data URIs and wraps the markup in a full document whose CSS the static constructor loads once.
 * The HTML goes to MyManager.Client.PostHtml, and the PDF is then downloaded from the returned
 * URL. The business's EmailSettings decide whether the PDF goes out through its own SMTP server or
 * through client.SendEmail. An Email record is stored only after sending succeeds, and every
 * failure answers with status 500.
 */
using HttpFramework;
using Manager;
using Manager.Model;
using MyManager;
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Threading;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.Logo;
using System.IO;

namespace ManagerServer.HttpHandlers.Businesses.Business
{
    internal sealed class Email : HtmlResource
    {
        /// <summary>
        /// This CSS text is read once from embedded resources and inlined into every generated
        /// document.
        /// </summary>
        private static string custom;
        private static string bootstrap;

        /// <summary>
        /// It runs once per process before the first use, so the resources are not read again on
        /// each request.
        /// </summary>
        static Email()
        {
            using (Stream stream = typeof(ManagerServer.HttpApplication).Assembly.GetManifestResourceStream("ManagerServer.Resources.custom.css"))
            using (StreamReader reader = new StreamReader(stream))
                custom = reader.ReadToEnd();
            using (Stream stream = typeof(ManagerServer.HttpApplication).Assembly.GetManifestResourceStream("ManagerServer.Resources.bootstrap.css.bootstrap.css"))
            using (StreamReader reader = new StreamReader(stream))
                bootstrap = reader.ReadToEnd();
        }

        public override void Post()
        {
            try
            {
                // This is the key for the stored Email record; it is used only after sending
                // succeeds.
                Guid emailID = Guid.NewGuid();
                // Commas and semicolons both act as separators, blank entries are dropped and the
                // rest are trimmed. For example, "a, ;b" gives ["a", "b"].
                string[] to = Request.Form["To"].Replace(',', ';').Split(';').Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).ToArray();
                string from = Request.Form["From"];
                // A missing or whitespace-only subject becomes "". On the SMTP path that makes the
                // attachment name just ".pdf".
                string subject = Request.Form.ContainsKey("Subject") && Request.Form["Subject"].Length > 0 && !string.IsNullOrWhiteSpace(Request.Form["Subject"]) ? Request.Form["Subject"] : "";

                string body = Request.Form.ContainsKey("Body") && Request.Form["Body"].Length > 0 && !string.IsNullOrWhiteSpace(Request.Form["Body"]) ? Request.Form["Body"] : "";
                // inlineBody is the text put in the mail and body is what gets stored in the
                // record. Both hold the same value.
                string inlineBody = body;
                string html = Request.Form["Html"];

                foreach (Manager.Model.Logo logo in Objects.Get(FileID.Value).OfType<Manager.Model.Logo>())
                {
                    if (logo.Content == null ||
                        logo.Content.Length == 0)
                        continue;
                    // The URL is escaped because its ampersands appear as "&amp;" inside the
                    // posted markup. Without the escape, Replace would not match.
                    string key = new BusinessLogo { FileID = FileID, Key = logo.Key }.ToUrl().Replace("&", "&amp;");
                    // Putting the bytes in the markup means the rendered document carries the
                    // image itself instead of a link to it.
                    string inlineContent = "data:" + logo.ContentType + ";base64," + Convert.ToBase64String(logo.Content);
                    html = html.Replace(key, inlineContent);
                }
                // The second style block repeats table headers on each printed page, stops footers
                // from repeating and keeps each row from splitting across a page break.
                html = "<!DOCTYPE html>" +
                       "<html>" +
                       "<head>" +
                       "<meta charset=\"utf-8\">" +
                       "<title>" + subject + "</title>" +
                       "<style>" + Template.GetInlineCss() + bootstrap + custom + "</style>" +
                       "<style>h1, h2, h3 { font-weight: bold; } thead { display: table-header-group !important } tfoot { display: table-row-group !important } tr { page-break-inside: avoid !important }</style>" +
                       "</head>" +
                       "<body>" + html + "</body>" +
                       "</html>";

                MyManager.Client client = new MyManager.Client();
                // The response carries a URL where the rendered PDF can be fetched, not the PDF
                // bytes themselves.
                MyManager.PostHtmlResponse postHtmlResponse = client.PostHtml(
                    new MyManager.PostHtmlRequest
                    {
                        Html = html
                    });
                if (!postHtmlResponse.OK)
                {
                    Response.Write("Internal Server Error (Error 1)");
                    Response.StatusCode = 500;
                    return;
                }

                // Proxy = null makes WebClient connect directly instead of going through a system
                // proxy.
                byte[] content = new WebClient { Proxy = null }.DownloadData(postHtmlResponse.Url);
                if (content.Length == 0)
                {
                    Response.Write("Internal Server Error (Error 2)");
                    Response.StatusCode = 500;
                    return;
                }

                // A new EmailSettings is used when none is stored under this key, and its flags
                // pick the sending path below.
                EmailSettings emailSettings = Objects.Get(FileID.Value).OfType<EmailSettings>().SingleOrDefault(x => x.Key == Manager.Serialization.EmailSettings) ?? new EmailSettings();

                if (emailSettings.UseCustomSmtpServer)
                {
                    MailMessage message = new MailMessage();
                    MailAddress fromMailAddress = new MailAddress("no-reply@app.example");
                    // If From is null or not a valid address, MailAddress throws, and the fixed
                    // sender set just above stays in use.
                    try
                    {
                        fromMailAddress = new MailAddress(from);
                    }
                    catch
                    {
                    }
                    message.From = fromMailAddress;
                    message.ReplyToList.Add(fromMailAddress);
                    // Each recipient is parsed here. An invalid one throws into the outer catch
                    // before anything is sent.
                    foreach (string to2 in to)
                        message.To.Add(new MailAddress(to2));
                    message.Subject = subject ?? "";
                    message.SubjectEncoding = Encoding.UTF8;

                    message.Body = inlineBody;
                    message.BodyEncoding = Encoding.UTF8;

                    // The attachment is named after the subject with ".pdf" appended.
                    Attachment attachment = new Attachment(new MemoryStream(content), subject + ".pdf", "application/pdf");
                    ContentDisposition disposition = attachment.ContentDisposition;
                    disposition.DispositionType = DispositionTypeNames.Attachment;
                    disposition.CreationDate = DateTime.UtcNow;
                    disposition.ModificationDate = DateTime.UtcNow;
                    disposition.ReadDate = DateTime.UtcNow;
                    message.Attachments.Add(attachment);

                    // Port 25 is used when no port is set.
                    SmtpClient smtpClient = new SmtpClient(emailSettings.Host, emailSettings.Port ?? 25);
                    if (emailSettings.RequiresAuthentication)
                    {
                        smtpClient.UseDefaultCredentials = false;
                        smtpClient.Credentials = new NetworkCredential { UserName = emailSettings.Username, Password = emailSettings.Password };
                    }
                    smtpClient.EnableSsl = emailSettings.SSL;
                    // 60 seconds gives a timeout of 60000 ms.
                    smtpClient.Timeout = (int)TimeSpan.FromSeconds(60).TotalMilliseconds;
                    smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                    smtpClient.Send(message);
                }
                else
                {
                    MyManager.SendEmailRequest sendEmailRequest = new MyManager.SendEmailRequest
                                                                  {
                                                                      From = from,
                                                                      Body = inlineBody,
                                                                      Subject = subject,
                                                                      To = to
                                                                  };
                    sendEmailRequest.Attachment = content;
                    // Here the filename is the bare subject, unlike the SMTP path, which appends
                    // ".pdf".
                    sendEmailRequest.Filename = subject;
                    var sendEmailResponse = client.SendEmail(sendEmailRequest);
                    if (!sendEmailResponse.OK)
                    {
                        Response.Write("Internal Server Error (Error 3)");
                        Response.StatusCode = 500;
                        return;
                    }
                }

                // This line is reached only after a send succeeds, since every error branch above
                // returns first.
                Objects.Put(FileID.Value,
                            new Manager.Model.Email
                            {
                                Key = emailID,
                                From = from,
                                To = to,
                                Body = body,
                                Subject = subject,
                                Date = DateTime.UtcNow
                            });
            }
            catch (Exception ex)
            {
                // Any exception, including a failed download or SMTP send, returns its message
                // with status 500, and no record is stored.
                Response.Write(ex.Message);
                Response.StatusCode = 500;
            }
        }
    }
}
