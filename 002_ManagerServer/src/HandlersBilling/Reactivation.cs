/*
 * Serves the page shown while the application's NoSubscription flag is set, and takes the card
 * details that page posts in order to reactivate the subscription. Get reads the flag on the
 * HttpApplication: when it is clear, Get redirects to ReactivationSuccess; otherwise it renders a
 * card form and an inline jQuery script. The script serializes the form's inputs and posts them
 * back to this resource. It then navigates to ReactivationSuccess on a successful reply, or shows
 * the response text in the error row. Post parses the fields into FormData and sends them with the
 * customer token to MyManager.Client.Resubscribe. It clears the flag only when the service reports
 * OK.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using HttpFramework;
using HttpFramework.Html;
using Manager.Globalization;
using Manager.Model;
using ManagerServer.Extensions;
using MyManager;

namespace ManagerServer.HttpHandlers.Billing
{
	/// <summary>
	/// Get and Post both read the NoSubscription flag held on the application object, so once Post
	/// clears it, later Get calls redirect away from this form.
	/// </summary>
	sealed class Reactivation : HtmlResource
	{
		/// <summary>
		/// Filled by Serialization.Parse in Post; its field names match the name attributes of the
		/// CardNumber, CardExpiryMonth, CardExpiryYear and CardCVC controls rendered by Get.
		/// </summary>
		public sealed class FormData
		{
			public string CardNumber = string.Empty;
			public string CardExpiryMonth = string.Empty;
			public string CardExpiryYear = string.Empty;
			public string CardCVC = string.Empty;
		}

		public override void Get()
		{
			// Only a set flag shows the form; with the flag clear there is nothing to reactivate,
			// so the request is sent to the success page instead.
			if (!((HttpApplication)Application).NoSubscription)
			{
				Response.RedirectLocation = new ReactivationSuccess().ToUrl();
				return;
			}

			using (new Template(this, "Reactivation")) {
                using (Div(@class: "thumbnail", style: "border-radius: 10px; width: 600px; margin: 0 auto; padding: 20px 40px"))
                {
                    using (Div("form", "form-horizontal", "padding-top: 20px")) {
                        using (Table(style: "border-spacing: 10px; border-collapse: separate; width: 100%"))
                        {
                            using (Tr())
                            {
                                using (Td(colspan: 2)) {
                                    using (Div(style: "font-size: 125%; text-align: center; padding-bottom: 10px; font-weight: bold; color: #999")) {
                                        Write(Request.Url.Host);
                                    }
                                    using (Div(style: "font-size: 200%; text-align: center; padding-bottom: 30px; font-weight: bold")) {
                                        Write("Reactivate Subscription");
                                    }
                                    using (Ul())
                                    {
                                        using (Li(style: "padding: 3px")) {
                                            Write("<b>Your subscription to Cloud edition has expired.</b>");
                                        }
                                        using (Li(style: "padding: 3px")) {
                                            Write("Your accounting data has been ");
                                            using (Span(style: "background-color: #ffffcc; padding: 2px 4px")) {
                                                Write("archived.");
                                            }
                                        }
                                        using (Li(style: "padding: 3px")) {
                                            Write("To restore your data, you will need to reactivate your subscription.");
                                        }
                                        using (Li(style: "padding: 3px")) {
                                            Write("Subscription to Cloud edition costs $19 USD per month.");
                                        }
                                        using (Li(style: "padding: 3px")) {
                                            Write("Contact us at <u>billing@vendor.example</u> if you require assistance.");
                                        }
                                    }
                                    Hr();
                                }
                            }
                            using (Tr()) {
                                using (Td())
                                {
                                }
                                using (Td()) {
                                    Img("/resources/creditcards/visa.png");
                                    Img("/resources/creditcards/mastercard.png");
                                    Img("/resources/creditcards/americanexpress.png");
                                }
                            }
                            using (Tr()) {
                                using (Td()) {
                                    using (Label(@class: "control-label")) {
                                        Write("Card Number");
                                    }
                                }
                                using (Td()) {
                                    InputText(@class: "form-control", style: "width: 300px", name: "CardNumber");
                                }
                            }
                            using (Tr()) {
                                using (Td()) {
                                    using (Label(@class: "control-label")) {
                                        Write("Expiration Date");
                                    }
                                }
                                using (Td()) {
                                    using (Select(@class: "form-control", style: "width: 80px; display: inline", name: "CardExpiryMonth")) {
                                        // The leading empty option leaves no month selected by
                                        // default, so an untouched select posts an empty
                                        // CardExpiryMonth.
                                        Option();
                                        Option(value: "01");
                                        Option(value: "02");
                                        Option(value: "03");
                                        Option(value: "04");
                                        Option(value: "05");
                                        Option(value: "06");
                                        Option(value: "07");
                                        Option(value: "08");
                                        Option(value: "09");
                                        Option(value: "10");
                                        Option(value: "11");
                                        Option(value: "12");
                                    }
                                    Write("&nbsp;/&nbsp;");
                                    using (Select(@class: "form-control", style: "width: 80px; display: inline", name: "CardExpiryYear")) {
                                        Option();
                                        // Offers ten years starting at the current UTC year: if
                                        // that year is Y, the options run from Y through Y+9,
                                        // after one blank option.
                                        for (int i = DateTime.UtcNow.Year; i < DateTime.UtcNow.Year + 10; i++)
                                        {
                                            Option(value: i.ToString());
                                        }
                                    }
                                }
                            }
                            using (Tr()) {
                                using (Td()) {
                                    using (Label(@class: "control-label", style: "text-align: left")) {
                                        Write("Card Security Code (CVC)");
                                    }
                                }
                                using (Td()) {
                                    InputText(@class: "form-control", style: "width: 100px; display: inline", name: "CardCVC");
                                    Write("&nbsp;");
                                    Img("/resources/creditcards/cvc.gif");
                                }
                            }
                            using (Tr()) {
                                using (Td(colspan: 2)) {
                                    Hr();
                                }
                            }
                            using (Tr()) {
                                using (Td(colspan: 2, style: "text-align: center")) {
                                    // Hidden spinner that the script shows while the post is in
                                    // flight; its id, like btnSubmit, errorRow and errorMessage,
                                    // is a hook the inline script selects by.
                                    Img("/resources/ajax-loader.gif", style: "margin-right: 20px; display: none", id: "ajaxIndicator");
                                    InputButton(id: "btnSubmit", @class: "btn btn-primary btn-lg", style: "font-weight: bold", value: "Reactivate Subscription");
                                }
                            }
                            // Stays hidden until a post fails; the script then fills errorMessage
                            // with the response text as HTML, which is the string Post wrote.
                            using (Tr(id: "errorRow", style: "display: none")) {
                                using (Td(colspan: 2, style: "text-align: center; color: red; font-weight: bold")) {
                                    using (Span(id: "errorMessage")) {
                                        Write("Error");
                                    }
                                }
                            }
                        }
                    }
                }
			}
			// jQuery is loaded before the inline script, which needs $ to be defined when it runs.
			Script("//code.jquery.com/jquery-1.11.1.min.js");
			using (Script())
			{
				// ToUrl() is escaped for single quotes because it is spliced into a single-quoted
				// JavaScript string. The click handler disables the button and hides old errors,
				// then posts the serialized inputs and selects inside #form. The error callback
				// re-enables the button so the customer can retry.
				Write(@"
$(function()
{
    function ajaxSubmit(data)
	{
		$.ajax({
			url: '/" + ToUrl().Replace("'", "\\'") + @"',
			type: 'POST',
			data: data,
	        // callback handler that will be called on success
			success: function(response, textStatus, jqXHR){
                window.location = '/" + new ReactivationSuccess().ToUrl() + @"';
			},
			// callback handler that will be called on error
			error: function(jqXHR, textStatus, errorThrown){
				$('#ajaxIndicator').hide();
		        $('#btnSubmit').removeAttr('disabled');
                $('#errorRow').show();
                $('#errorMessage').html(jqXHR.responseText);
			}
		});
	};

	$('#btnSubmit').click(function(){
		$form = $('#form');
		$inputs = $form.find('input, select');
		$('#ajaxIndicator').show();
		$('#btnSubmit').attr('disabled', 'disabled');
        $('#errorRow').hide();
		ajaxSubmit($inputs.serialize());
	});
});
");
			}
		}

		public override void Post()
		{
			// Starts at 400 so the early return after a refused Resubscribe leaves an error
			// status, which sends the browser into the script's error callback with the written
			// text.
			Response.StatusCode = 400;

			// Already active: answer 200 with no body, which the script treats as success, sending
			// the browser to the success page.
			if (!((HttpApplication)Application).NoSubscription)
			{
				Response.StatusCode = 200;
				return;
			}

			MyManager.Client client = new MyManager.Client();
			try {
                // Parsing sits inside the try, so a form that cannot be parsed also ends in the
                // 500 branch instead of escaping the handler.
                var data = Serialization.Parse<Reactivation.FormData>(Request.Form);			

				// The customer token comes from Objects, not from the posted form.
				var resubscribeResonse = client.Resubscribe(new ResubscribeRequest()
                    {
                        CardCVC = data.CardCVC,
                        CardExpiryMonth = data.CardExpiryMonth,
                        CardExpiryYear = data.CardExpiryYear,
                        CardNumber = data.CardNumber,
                        CustomerToken = Objects.CustomerToken,
                    }
                );

                // A refused request keeps the 400 set above; the service's message, or the word
                // Error when that message is blank, becomes the text shown in the error row.
                if (!resubscribeResonse.OK)
                {
					if (!string.IsNullOrWhiteSpace(resubscribeResonse.Error))
					    Write(resubscribeResonse.Error);
					else
						Write("Error");
                    return;
                }

                ((HttpApplication)Application).NoSubscription = false;

				// Set only after the flag is cleared, so a 200 reply means later Get calls
				// redirect to the success page.
				Response.StatusCode = 200;
			}
			catch (Exception ex)
			{
				// The notification has its own try and empty catch, so a failure to send mail
				// still leaves the 500 response below in place.
				try {
					// send error email
					var wc = new WebClient();
					// A null Proxy makes WebClient connect directly instead of using the system
					// proxy settings.
					wc.Proxy = null;
					wc.Credentials = new NetworkCredential("api", "YOUR_MAILGUN_API_KEY");
					var mailgunValues = new NameValueCollection();
					mailgunValues.Add("from", "Billing.Web.Services <no-reply@vendor.example>");
					mailgunValues.Add("domain", "mg.vendor.example");
					mailgunValues.Add("subject", ex.Message);
					mailgunValues.Add("to", "administrator@vendor.example");
					mailgunValues.Add("text", ex.ToString());
					// Posts the values as a form to the mail service's messages endpoint using the
					// basic credentials set above; the exception message becomes the subject and
					// the full ToString text, stack trace included, becomes the body.
					wc.UploadValues("https://api.mailgun.net/v2/vendor.example/messages", mailgunValues);
				}
				catch { }

				// The browser gets only this fixed text in the error row; the exception details go
				// only into the mail.
				Response.Write("Internal Server Error");
				Response.StatusCode = 500;
			}
		}
	}
}
