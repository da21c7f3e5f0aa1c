/*
 * Serves a page for adding a tax code to a business file. GET renders a dropdown of built-in tax
 * codes, with an extra UK VAT flat-rate entry, and a link to the custom tax code form. POST stores
 * the chosen code. The dropdown posts its value as "Key", which Post parses into an
 * InBuiltTaxCode. Both methods use FileID to pick where the object is stored and where the
 * redirect goes.
 */
using HttpFramework;
using Manager;
using Manager.Globalization;
using Manager.Model;
using ManagerServer.Extensions;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.TaxCodes
{
	internal sealed class NewTaxCode : HtmlResource
	{

		public override void Get()
		{
			// Builds (key, label) pairs. Each label is the country name, then the description in
			// parentheses only when it isn't blank, then " - " and the code.
			var taxes = Manager.Model.TaxCodes.MasterTaxCodes.Select(x => new Tuple<Guid, string>(x.Key, x.Country.ToDisplayName() + (!string.IsNullOrWhiteSpace(x.Description) ? " (" + x.Description + ")" : string.Empty) + " - " + x.Code)).ToList();

			// add VAT FRS as a special entity
			taxes.Add(new Tuple<Guid, string>(Manager.Serialization.CountryUnitedKingdomVatFlatRateTaxCode, ManagerServer.Extensions.Countries.ToDisplayName(Manager.Model.Enums.Country.UnitedKingdom) + " - " + "VAT FRS"));

			using (new Template(this, Manager.Globalization.Strings.NewTaxCode))
			{
				using (Form())
				using (Div(@class: "panel panel-default"))
				{
					using (Div(@class: "panel-heading")) using (Span(@class: "header")) Write(Manager.Globalization.Strings.NewTaxCode);
					using (Div(@class: "panel-body", style: "background-color: #f9f9f9; padding: 30px; box-shadow: inset 0px 1px 0px #fff;"))
					{
						using (Label()) Write(Manager.Globalization.Strings.SelectInBuiltTaxCode);
						using (Div())
						using (var s = Select(name: "Key", multiple: false))
						{
							// A blank first option gives select2 a slot for its placeholder and
							// lets allowClear show nothing selected.
							s.Option(null);

							// Sorting by label places the added flat-rate entry alphabetically
							// among the master codes.
							foreach (var tax in taxes.OrderBy(x => x.Item2))
							{
								s.Option(value: tax.Item1.ToString(), name: tax.Item2);
							}
						}

						using (Div(style: "padding-top: 5px; font-size: 11px"))
						using (A(href: new TaxCodeForm { FileID = FileID, Referrer = new TaxCodes { FileID = FileID }.ToReferrer() }.ToUrl()))
						{
							Write(Manager.Globalization.Strings.NewCustomTaxCode);
						}
					}
					using (Div(@class: "panel-footer", style: "padding: 15px 30px"))
					{
						InputSubmit(style: "font-weight: bold", @class: "btn btn-primary", value: Manager.Globalization.Strings.Create);
					}
				}
				Script("resources/jquery/jquery-1-8-2-min.js");

				// Appending the assembly version makes browsers fetch fresh files after the
				// version changes.
				Script("resources/select2/select2.js?v=" + typeof(Template).Assembly.GetName().Version.ToString());

				LinkStylesheet("resources/select2/select2.css?" + typeof(Template).Assembly.GetName().Version.ToString());
				LinkStylesheet("resources/select2/select2-bootstrap.css?" + typeof(Template).Assembly.GetName().Version.ToString());

				using (Script())
				{
					Write("$(function() { $('select').select2({ width: '400px', allowClear: true, placeholder: 'In-built tax codes' }) });");
				}
			}
		}

		public override void Post()
		{
			var taxCode = Request.Form.Parse<InBuiltTaxCode>();

			// An empty Key stores nothing, but the request still redirects to the list.
			if (taxCode.Key != Guid.Empty)
			{
				// The flat-rate key is a marker, so a new object with a fresh Guid and fixed rates
				// is stored in its place.
				if (taxCode.Key == Manager.Serialization.CountryUnitedKingdomVatFlatRateTaxCode)
				{
					this.Objects.Put(FileID.Value, new CountryUnitedKingdomVatFlatRateTaxCode
					{
						Key = Guid.NewGuid(),
						Name = "VAT 20% (FRS)",
						VatRate = 20.0m,
						FlatRate = 10.0m,
					});
				}
				else
				{
					this.Objects.Put(FileID.Value, taxCode);
				}
			}

			Response.RedirectLocation = new TaxCodes { FileID = FileID }.ToUrl();
		}

	}

}
