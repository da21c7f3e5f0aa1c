/*
 * Renders and handles the password reset page. Get(email, error) picks its content from the
 * application's Edition. Server shows the path of the password file to delete, and Cloud shows an
 * email form. Post looks up the subscription customer's email through MyManager.Client using the
 * stored customer token. On a match it writes a BCrypt hash of a new random password to that same
 * file, emails the plain password and sets the redirect to ResetPasswordSuccess. Post then renders
 * the form again with the error flag set.
 */
using System;
using System.IO;
using Manager.Globalization;

namespace ManagerServer.HttpHandlers
{
	sealed class ResetPassword : HtmlResource
	{
		// ============================================
		// Overrides
		// ============================================
		
		/// <summary>
		/// Process GET request.
		/// </summary>
		public override void Get()
		{
			Get(null, false);
		}
		
		/// <summary>
		/// email prefills the Cloud form field, and error adds a message that echoes the
		/// HTML-encoded email. Editions other than Server and Cloud get only the empty framed
		/// template.
		/// </summary>
		void Get(string email, bool error)
		{
			using (new Template(this, "Reset Password"))
			using (Div(style: "margin-top: 50px; padding: 50px; margin-left: auto; margin-right: auto; width: 500px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc"))
			{
				var httpApplication = (HttpApplication)Application;
				
				if (httpApplication.Edition == Edition.Server)
				{
					using (Div(@class: "page-header", style: "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;"))
					using (H3(style: "margin: 0px"))
						Write("Reset Password");

					using (P(style: "line-height: 175%; font-size: 12px"))
						Write("To reset <b>administrator</b> password, delete the following file from your server:");

					using (Div(@class: "form-group"))
						InputText(@class: "form-control", style: "width: 100%", value: System.IO.Path.Combine(Objects.BaseDirectory, "password"), readOnly: true);

					using (P(style: "line-height: 175%; font-size: 12px"))
						Write("After you delete the password file, you will be able to log in as <b>administrator</b> without a password.");
					
					using (Div(style: "margin-top: 20px"))
					using (A(new Login().ToUrl(), null, "btn btn-primary", "font-weight: bold"))
						Write(Strings.Back);
				}

				if (httpApplication.Edition == Edition.Cloud)
				{
					using (Form())
	                {
	                    using (Div(@class: "page-header", style: "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;"))
	                    using (H3(style: "margin: 0px"))
	                        Write("Reset Password");

	                    using (Ul())
	                    {
	                        using (Li(style: "padding: " + 3 + "px; font-size: 12px"))
	                            Write("If you are not administrator, please contact your administrator to change your password.");
	                        using (Li(style: "padding: " + 3 + "px; font-size: 12px"))
	                            Write("If you are administrator, enter your email address associated with your subscription and click <i>Reset Password</i> button.");
	                    }

	                    Hr();

	                    using (Div(@class: "form-group"))
	                    {
	                        using (Label())
	                            Write(Strings.EmailAddress);

	                        InputText(@class: "form-control", id: "Email", value: email, tabIndex: 1, autofocus: true);
	                    }

	                    using (Div(@class: "form-group", style: "margin-top: 20px"))
	                        InputSubmit(@class: "btn btn-primary", style: "font-weight: bold", tabIndex: 3, value: "Reset Password");

	                    if (error == true)
	                        using (Div(style: "color: red; font-weight: bold"))
	                            Write(System.Net.WebUtility.HtmlEncode(email) + " is not an email address we have in our database. If you don't know what is your email address associated with your subscription, please contact us at <a href=\"mailto:support@vendor.example\">support@vendor.example</a>");
	                }
				}
            }
		}
	    
	    /// <summary>
	    /// A blank email, a missing customer token or a mismatched email skips the reset entirely,
	    /// leaving only the redisplay at the end.
	    /// </summary>
	    public override void Post()
		{
		    var formData = HttpFramework.Serialization.Parse<FormData>(Request.Form);

			if (!String.IsNullOrWhiteSpace(formData.Email))
			{
				var myManagerClient = new MyManager.Client();

                // If subscription exists
                var customerToken = Objects.CustomerToken;
		        if (!String.IsNullOrWhiteSpace(customerToken))
		        {
                    var getCustomerResponse = myManagerClient.GetCustomer(new MyManager.GetCustomerRequest { CustomerToken = customerToken });
                    // The comparison ignores case by lowering both sides invariantly, and a blank
                    // customer email never matches.
                    if (!String.IsNullOrWhiteSpace(getCustomerResponse.Email) && getCustomerResponse.Email.ToLowerInvariant() == formData.Email.ToLowerInvariant())
                    {
                        // Takes the first 8 characters of a new GUID's lowercase hex with hyphens
                        // removed; for example "3f2a9c1e-…" gives "3f2a9c1e".
                        var password = Guid.NewGuid().ToString().Replace("-", "").ToLowerInvariant().Substring(0, 8);

                        // Only the BCrypt hash is stored, replacing any existing password file;
                        // the plain value goes out only in the email below.
                        File.WriteAllText(Path.Combine(Objects.BaseDirectory, "password"), BCrypt.Net.BCrypt.HashPassword(password));

                        myManagerClient.SendEmail(new MyManager.SendEmailRequest {
                            To = new string[] { formData.Email },
                            From = new System.Net.Mail.MailAddress("support@vendor.example", "Manager Support").ToString(),
                            Bcc = new string[] { "owner@vendor.example" },
                            Subject = "Manager Cloud: Your new administrator password",
                            Body = "Hello,\n\nYour administrator password has been changed.\n\nURL: https://" + Request.Url.Host + "\nUsername: administrator\nPassword: " + password + "\n\nFor security reasons, please log into your administrator account and change your password. You should choose a strong password that will be easy for you to remember, but hard for a computer to guess.\n\nRegards,\nManager Support"
                        });

						Response.RedirectLocation = new ResetPasswordSuccess().ToUrl();
                    }
		        }
            }

            // Runs on every path; for a blank or unmatched email it redisplays the form with the
            // entered address and the error message.
            Get(formData.Email, true);
		}

        /// <summary>
        /// Shape the posted form is parsed into; only Email is read.
        /// </summary>
        public sealed class FormData
        {
            public string Email;
        }
	}
}
