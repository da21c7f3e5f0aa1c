/*
 * Renders one stored email as a read-only page and deletes it on POST. Get looks up the email by
 * Key among the objects of FileID. If none matches, it redirects to the Emails list and writes
 * nothing else. Otherwise it HTML-encodes the subject, sender, recipients and body before writing
 * them, shows the date in local time, and emits a delete form. Submitting that form comes back to
 * Post, which removes the object by Key and redirects to the same list.
 */
using ManagerServer.Extensions;
using Manager.Model;
using System;
using System.Linq;
using Manager;
using HttpFramework;
using Manager.Globalization;
namespace ManagerServer.HttpHandlers.Businesses.Business.Emails
{
	sealed class EmailView : HtmlResource
	{
		#region Properties

		/// <summary>
		/// Identifies the email within the file; Get and Post both rely on it, and Emails sets it
		/// when building each row's view.
		/// </summary>
		public Guid Key;

		#endregion

		#region Methods

		public override void Get()
		{
			using (new Template(this, "Email"))
			{
				// SingleOrDefault throws if two emails in the file share this Key; with no match
				// it yields null, handled below.
				var email = Objects
					.Get(FileID.Value)
					.OfType<Manager.Model.Email>()
					.SingleOrDefault(x => x.Key == Key);

				if (email == null)
				{
					// A missing email sends the user back to the list of the same file instead of
					// rendering an empty page.
					Response.RedirectLocation = new Emails
					{
						FileID = FileID,
					}.ToUrl();

					return;
				}

				// Print-only rule for headings inside div.frame; the screen layout is unaffected.
				using (Style())
					Write("@media print { div.frame h3 { text-align: left; font-size: 24pt } }");

				using (Div(@class: "panel panel-default"))
				{
					using (Div(@class: "panel-heading"))
					using (Span(@class: "header"))
						Write("Email");

					using (Div(@class: "panel-body well"))
					{
						using (Div(@class: "panel", style: "max-width: 800px; font-size: 12px; padding: 30px"))
						{
							using (H1(style: "margin-bottom: 20px; margin-top: 0px"))
								Write(System.Net.WebUtility.HtmlEncode(email.Subject));

							using (Table(style: "border-spacing: 5px; border-collapse: separate"))
							{
								using (Tr())
								{
									using (Td(style: "font-weight: bold; text-align: right; padding-right: 10px"))
										Write(Strings.From + ":");
									using (Td())
									{
										// A blank or whitespace-only sender shows a fixed default
										// address in grey instead of an empty cell.
										if (string.IsNullOrWhiteSpace(email.From))
											using (Span(style: "color: #666"))
												Write("no-reply@mailer.example");
										else
											Write(System.Net.WebUtility.HtmlEncode(email.From));
									}
								}

								using (Tr())
								{
									using (Td(style: "font-weight: bold; text-align: right; padding-right: 10px"))
										Write(Strings.To + ":");
									using (Td())
										Write(System.Net.WebUtility.HtmlEncode(string.Join(", ", email.To)));
								}

								using (Tr())
								{
									using (Td(style: "font-weight: bold; text-align: right; padding-right: 10px"))
										Write(Strings.Date + ":");
									using (Td())
										Write(DateTimeWithTimeZone.ToLocalTime(email.Date).ToLongDateString() + " " + DateTimeWithTimeZone.ToLocalTime(email.Date).ToShortTimeString());
								}
							}

							if (!string.IsNullOrWhiteSpace(email.Body))
							{
								Hr();
								// Encoding first and then replacing line breaks keeps the inserted
								// br tags as markup while any markup in the body stays escaped.
								// The "\r\n" replacement must run before the single "\n" and "\r"
								// ones, or each Windows line end would produce two breaks.
								Write(System.Net.WebUtility.HtmlEncode(email.Body).Replace("\r\n", "<br />").Replace("\n", "<br />").Replace("\r", "<br />"));
							}
						}
					}

					using (Div(@class: "panel-footer", style: "padding: 10px"))
						using (var form = Form(method: "POST", style: "text-align: right"))
							InputSubmit(value: Strings.Delete, @class: "btn btn-danger btn-xs", onclick: "return ConfirmDelete();");
				}

				using (Script())
					Write("function ConfirmDelete() { return confirm(" + Strings.Are_you_sure.EncodeJsString() + "); }");
			}
		}

		public override void Post()
		{
			// Removes the object by file and Key, then redirects to the list of the same file.
			Objects.Remove(FileID.Value, Key);

			Response.RedirectLocation = new Emails
			{
				FileID = FileID,
			}.ToUrl();
		}

		#endregion
	}
}
