/*
 * Renders the edit form for a United Kingdom VAT flat rate tax code with three fields: Name,
 * VatRate and FlatRate, each bound by name to the model. Both rates sit in input groups suffixed
 * with the current culture's percent symbol.
 */
using HttpFramework.Html;
using Manager.Globalization;
using Manager.Model;
using System.Globalization;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.TaxCodes
{
	sealed class UnitedKingdomFlatRateTaxForm :  Form<CountryUnitedKingdomVatFlatRateTaxCode>
	{
		protected override string Text
		{
			get { return Strings.TaxCode; }
		}

		protected override void InnerGet()
		{
			using (this.Div(null, "form-group"))
			{
				using (this.Label())
					this.Write(Strings.Name);
				this.InputText(null, "form-control input-sm", null, "width: 150px", null, null, false, null, "value: Name", null, false, null);
			}

			using (this.Div(null, "form-group"))
			{
				using (this.Label())
					this.Write(Strings.Rate);
				using (this.Div(null, "input-group"))
				{
					// VatRate is typed as a number beside the percent sign. The sign comes from
					// CultureInfo.CurrentCulture, so it follows the current thread's culture, not
					// a fixed symbol.
					this.InputText(null, "form-control input-sm", null, "width: 80px; text-align: right", null, null, false, null, "value: VatRate", null, false, null);
					using (this.Span(null, "input-group-addon", "width: auto"))
						this.Write(CultureInfo.CurrentCulture.NumberFormat.PercentSymbol);
				}
			}

			using (this.Div(null, "form-group"))
			{
				using (this.Label())
					this.Write("Payable rate (FRS)");
				using (this.Div(null, "input-group"))
				{
					// FlatRate is bound and shown like VatRate under the "Payable rate (FRS)"
					// label, so both rates are edited in the same right-aligned percent format.
					this.InputText(null, "form-control input-sm", null, "width: 80px; text-align: right", null, null, false, null, "value: FlatRate", null, false, null);
					using (this.Span(null, "input-group-addon", "width: auto"))
						this.Write(CultureInfo.CurrentCulture.NumberFormat.PercentSymbol);
				}
			}
		}
	}
}
