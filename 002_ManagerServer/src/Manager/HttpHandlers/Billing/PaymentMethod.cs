/*
 * Shows a card entry form to customers who are delinquent, already have a stored card, or are
 * viewed by an administrator; anyone else sees an empty Template. Get first fetches the customer
 * from MyManager.Client by CustomerToken to make that choice. The form is not submitted natively.
 * An inline script serializes its inputs and posts them by AJAX to this same resource. Post
 * forwards the fields to UpdateCreditCardDetails and replies with an empty success on OK. On
 * failure it replies with an HTML error message and status 400. The script then either navigates
 * to PaymentMethodSuccess or shows that message under the form.
 */
using System;
using HttpFramework;
using HttpFramework.Html;
using ManagerServer.Extensions;
using Manager.Query;
using Manager.Globalization;
using MyManager;

namespace ManagerServer.HttpHandlers.Billing
{
    sealed class PaymentMethod : HtmlResource
    {
        public sealed class FormData
        {
            public string CardNumber;
            public string CardExpiryMonth;
            public string CardExpiryYear;
            public string CardCVC;
        }

        public override void Get()
        {
            using (new Template(this, "Payment Method"))
            {
                // A new client is created for each request and used for a single customer lookup.
                var client = new MyManager.Client();

                var customer = client.GetCustomer(new GetCustomerRequest
                {
                    CustomerToken = this.Objects.CustomerToken,
                });

                // Any one of the three checks below is enough to show the form.
                bool show = false;

                if (customer.Delinquent)
                    show = true;

                if (!string.IsNullOrWhiteSpace(customer.Last4))
                    show = true;

                // The current user is looked up only when neither billing condition already
                // applies.
                if (show == false)
                {
                    var user = this.GetCurrentUser();
                    if (user != null && user.Type == Manager.Model.UserType.Administrator)
                        show = true;
                }

                if (show)
                {
                    using (Style())
                    {
                        Write(".form-horizontal .control-label { width: 180px; }");
                        Write(".form-horizontal .controls { margin-left: 200px; }");
                        Write("div.thumbnail { padding: 20px 40px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc }");
                    }

                    using (Div(style: "margin: 0 auto; width: 700px"))
                    {
                        using (Div(@class: "thumbnail"))
                        {
                            // The inline script gathers fields with $('#form'), so this wrapper
                            // and the script must agree on that identifier.
                            using (Div("form", @class: "form-horizontal"))
                            {
                                using (Table(style: "border-spacing: 10px; border-collapse: separate; width: 100%"))
                                {
                                    using (Tr())
                                    {
                                        using (Td(colspan: 2))
                                        {
                                            using (H4())
                                                Write("Payment Method");

                                            Hr();
                                        }
                                    }

                                    using (Tr())
                                    {
                                        // The empty first cell keeps the logos aligned with the
                                        // input column rather than the labels.
                                        using (Td()) { }
                                        using (Td())
                                        {
                                            Img("resources/creditcards/visa.png");
                                            Img("resources/creditcards/mastercard.png");
                                            Img("resources/creditcards/americanexpress.png");
                                        }
                                    }

                                    using (Tr())
                                    {
                                        using (Td(style: "text-align: right"))
                                        using (Label(@class: "control-label"))
                                            Write("Card Number");

                                        // Input names match the FormData field names that Post
                                        // parses from the request form.
                                        using (Td())
                                            InputText(name: "CardNumber", @class: "form-control", style: "width: 300px");
                                    }

                                    using (Tr())
                                    {
                                        using (Td(style: "text-align: right"))
                                        using (Label(@class: "control-label"))
                                            Write("Expiration Date");

                                        using (Td())
                                        {
                                            using (var m = Select(name: "CardExpiryMonth", @class: "form-control", style: "width: 80px; display: inline"))
                                            {
                                                // The blank first option leaves no month
                                                // preselected. Months post as two-digit strings "01"
                                                // to "12".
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

                                            using (var y = Select(name: "CardExpiryYear", @class: "form-control", style: "width: 80px; display: inline"))
                                            {
                                                Option();

                                                // Starting from the current UTC year Y, the loop
                                                // emits options Y to Y+9, ten years in total. The
                                                // bound re-reads UtcNow on every pass.
                                                var year = DateTime.UtcNow.Year;

                                                for (; year < DateTime.UtcNow.Year + 10; year++)
                                                    Option(value: year.ToString());
                                            }
                                        }
                                    }

                                    using (Tr())
                                    {
                                        using (Td(style: "text-align: right"))
                                        using (Label(@class: "control-label"))
                                            Write("Card Security Code (CVC)");

                                        using (Td())
                                        {
                                            InputText(name: "CardCVC", @class: "form-control", style: "width: 100px; display: inline");
                                            Write("&nbsp;");
                                            Img("resources/creditcards/cvc.gif");
                                        }
                                    }

                                    using (Tr())
                                    {
                                        using (Td(colspan: 2))
                                            Hr();
                                    }

                                    using (Tr())
                                    {
                                        using (Td()) { }
                                        using (Td())
                                        {

                                            // The spinner stays hidden until the script shows it
                                            // during a submission.
                                            Img(id: "ajaxIndicator", style: "margin-right: 20px; display: none", src: "resources/ajax-loader.gif");
                                            // This is a plain button, not a submit, so clicking it
                                            // posts nothing by itself; the click handler below
                                            // does the posting.
                                            InputButton(id: "btnSubmit", value: "Submit", @class: "btn btn-primary", style: "font-weight: bold");
                                        }
                                    }

                                    // The error row starts hidden and is filled from the response
                                    // body when a post fails.
                                    using (Tr(id: "errorRow", style: "display: none"))
                                    {
                                        using (Td()) { }
                                        using (Td(style: "color: red; font-weight: bold"))
                                        {
                                            using (Span(id: "errorMessage"))
                                                Write("Error");
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The URL carries the assembly version, so it changes when that version does
                    // and a cached copy from another version isn't reused.
                    Script("resources/jquery/jquery-1-8-2-min.js?v=" + typeof(Template).Assembly.GetName().Version);

                    // Single quotes in this resource's URL are escaped because the URL is embedded
                    // in a single-quoted JavaScript string. A click shows the spinner, disables
                    // the button to block repeat posts, and hides any old error. On success the
                    // browser moves to PaymentMethodSuccess. On error the script restores the
                    // button and inserts responseText as HTML, which is why Post builds its
                    // message with markup.
                    using (Script())
                        Write(@"
$(function()
{
    function ajaxSubmit(data)
	{
		$.ajax({
			url: '" + ToUrl().Replace("'", @"\'") + @"',
			type: 'POST',
			data: data,
	        // callback handler that will be called on success
			success: function(response, textStatus, jqXHR){
                window.location = '" + new PaymentMethodSuccess().ToUrl() + @"';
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
        }

        public override void Post()
        {
            // Form fields are mapped by name onto FormData, so the inputs above must keep those
            // names.
            var formData = Serialization.Parse<FormData>(Request.Form);

            var client = new MyManager.Client();

            var customerToken = this.Objects.CustomerToken;
            string error = null;

            { // check/update card details
                // One service call both checks the card and stores it for this customer.
                var response = client.UpdateCreditCardDetails(new UpdateCreditCardDetailsRequest
                {
                    CardCVC = formData.CardCVC,
                    CardExpiryMonth = formData.CardExpiryMonth,
                    CardExpiryYear = formData.CardExpiryYear,
                    CardNumber = formData.CardNumber,
                    CustomerToken = customerToken,
                });

                // Returning without writing anything lets the AJAX success handler run and
                // navigate away.
                if (response.OK)
                    return;

                error = response.Error;
            }

            // Falls back to a generic message when the service gives no error text.
            if (string.IsNullOrWhiteSpace(error))
                error = "Your credit card details could not be accepted.";

            // HTML markup is safe to use here because the script inserts the response as HTML.
            error += "<br><br>Please contact <u>billing@vendor.example</u> if you require assistance.";

            Response.Write(error);
            // Status 400 makes the script take its error path and show this text instead of
            // navigating.
            Response.StatusCode = 400;
        }
    }
}
