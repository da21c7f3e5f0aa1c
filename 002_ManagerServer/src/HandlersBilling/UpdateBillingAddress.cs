/*
 * Lets a customer edit the billing address text sent to the billing service. Get renders a
 * textarea form, unless the current user is Restricted, together with a jQuery script. That script
 * posts the serialized fields back to this resource and moves to the Billing page on success. Post
 * parses the field into FormData and sends it with the customer token to
 * MyManager.Client.UpdateSubscriberBillingAddress. If the service refuses, Post writes an
 * explanatory message with status 400.
 */
using System;
using Manager.Model;
using Manager.Globalization;
using MyManager;
using HttpFramework;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Billing
{
	sealed class UpdateBillingAddress : HtmlResource
	{
		public sealed class FormData
		{
            public string BillingAddress;
		}

		public override void Get()
		{
			using (new Template(this, "Billing Address"))
			{
				var user = this.GetCurrentUser();
                // Only a found user of type Restricted is stopped; when no current user is found,
                // the form is still shown. Returning here still disposes the Template.
                if (user != null && user.Type == UserType.Restricted)
				{
					using (Div(style: "text-align: center; padding: 50px 0px; font-size: 18px; font-weight: bold; color: #ccc; text-shadow: 1px 1px 0px #fff")) {
						Write("This section is available to administrators only."); 
					}
					return;
				}
				using (Div(style: "padding: 50px; margin-left: auto; margin-right: auto; width: 600px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc"))
				{
					using (Div(id: "form"))
					{
						using (Div(@class: "page-header", style: "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;")) {
							using (H3(style: "margin: 0px")) {
								Write("Billing Address");
							}
						}

						using (Div(@class: "form-group")) {
							using (Label(forId: "BillingAddress")) {
								Write("Billing Address");
							}
							Textarea(@class: "form-control", style: "width: 100%; height: 100px", name: "BillingAddress");
							using (Div(@class: "help-block")) {
								Write("Add specific contact or tax info to your invoices, like your full business name, tax identification number or address of record here. We'll make sure it shows up on every invoice.");
							}

						}
						// submit button
						using (Div(@class: "form-group", style: "margin-top: 40px; text-align: center")) {
							Img("resources/ajax-loader.gif", style: "margin-right: 20px; display: none", id: "ajaxIndicator");
							InputSubmit(id: "btnSubmit", @class: "btn btn-success btn-lg", style: "font-weight: bold", value: Strings.Update);
						}
					}
				}

				// The assembly version in the query string changes the script URL whenever the
				// build version changes, so browsers fetch it again for a new build.
				Script("resources/jquery/jquery-1-8-2-min.js?v=" + typeof(Template).Assembly.GetName().Version.ToString());
				using (Script()) {
					// The selector includes textarea because the billing field is a textarea;
					// without it, the post would carry no BillingAddress value.
					Write(@"
$(function()
{
    function ajaxSubmit(data)
	{
		$.ajax({
			url: '" + ToUrl().Replace("'", "\\'") + @"',
			type: 'POST',
			data: data,
	        // callback handler that will be called on success
			success: function(response, textStatus, jqXHR){
                window.location = '" + new Billing().ToUrl() + @"';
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
		$inputs = $form.find('input, select, textarea');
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
		var data = Serialization.Parse<FormData>(Request.Form);

		MyManager.Client client = new MyManager.Client();

			string token = Objects.CustomerToken;

		string error = null;

            UpdateSubscriberBillingAddressResponse response = client.UpdateSubscriberBillingAddress(new UpdateSubscriberBillingAddressRequest()
			{
                BillingAddress = data.BillingAddress,
				CustomerToken = token,
			}
		);

		// Success returns an empty body without setting a status, and the script's success
		// callback then sends the browser to Billing.
		if (response.OK)
			return;

		error = response.Error;
		// A blank service error falls back to a generic sentence, and the contact line is appended
		// either way: a null Error yields the generic sentence, two line breaks, then the contact
		// text.
		if (String.IsNullOrWhiteSpace(error))
		    error = "Billing address could not be updated.";

        error += "<br><br>Please contact <u>billing@vendor.example</u> if you require assistance.";

		Response.Write(error);
		// The 400 status makes the script's error callback run and receive this HTML as
		// responseText.
		Response.StatusCode = 400;
		}
	}
}
