/*
 * Configures the Netherlands VAT return form, titled "VAT Return", so that a new return starts
 * with a default reporting period.
 */
using ManagerServer.Extensions;
using Manager.Model.Regional.Netherlands;
using HttpFramework.Html;

using Strings = Manager.Globalization.Strings;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CountryNetherlandsValueAddedTax
{
    internal sealed class NetherlandsVatReturnForm : TaxReturnForm<CountryNetherlandsVatReturn>
    {
        protected override string Text { get { return "VAT Return"; } }

        protected override void PreGet(CountryNetherlandsVatReturn o)
        {
            // Only a new return, which has no Key, gets defaults: From is the earliest transaction
            // date and To is today.
            if (!this.Key.HasValue)
            {
                var minDate = this.GetMinTransactionDate();
				o.From = minDate;
				o.To = Manager.DateTimeWithTimeZone.Today;
            }
        }
    }
}
