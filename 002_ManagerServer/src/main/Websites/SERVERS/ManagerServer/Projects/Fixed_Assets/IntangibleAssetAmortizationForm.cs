/*
 * Provides the edit form for a single intangible asset amortization entry. It prefills a new entry
 * with the owning asset and today's date. It then renders date, amount and description fields
 * bound by name to the record, plus a tracking code choice when the file has any tracking codes.
 * The record's Date is reported as its transaction date.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.IntangibleAssets
{
    using Manager;
    using Manager.Globalization;
    using HttpFramework.Html;
    using System.Linq;
    using System;
    using Manager.Model;

    internal sealed class IntangibleAssetAmortizationForm : Form<IntangibleAssetAmortization>
    {
        /// <summary>
        /// Set by the caller only when creating an entry; it is copied into a new record and
        /// ignored when editing.
        /// </summary>
        public Guid IntangibleAsset;
        
        protected override string Text { get { return Strings.IntangibleAssetAmortization; } }
        
        protected override DateTime? GetTransactionDate(IntangibleAssetAmortization o) { return o.Date; }
        
        /// <summary>
        /// Key has no value only for a new record, so existing entries keep their stored asset and
        /// date.
        /// </summary>
        protected override void PreGet(IntangibleAssetAmortization o)
        {
            if(!Key.HasValue)
            {
                o.IntangibleAsset = IntangibleAsset;
            }
            
            if(!Key.HasValue)
            o.Date = DateTimeWithTimeZone.Today;
        }
        protected override void InnerGet()
        {
            using(Div(null, "form-group", null, null))
            {
                using(Label(null, null, null, null, null, null))
                {
                    Write(Strings.Date);
                }
                using(Div(null, "controls", null, null))
                {
                    InputDate("Date", null);
                }
            }
            
            using(Div(null, "form-group", null, null))
            {
                using(Label(null, null, null, null, null, null))
                {
                    Write(Strings.Amount);
                }
                // Binds to the record's Amount through the data binding string, right-aligned for
                // numbers.
                InputText(null, "form-control input-sm", null, "width: 100px; text-align: right", null, null, false, null, "value: Amount", null, false, null);
            }
            
            using(Div(null, "form-group", null, null))
            {
                using(Label(null, null, null, null, null, null))
                {
                    Write(Strings.Description);
                }
                InputText(null, "form-control input-sm", null, "width: 400px", null, null, false, null, "value: Description", null, false, null);
            }
            
            // The tracking code field is rendered only when the file has at least one tracking
            // code.
            if(Objects.Get(FileID.Value).OfType<TrackingCode>().Any())
            using(Div(null, "form-group", null, null))
            {
                using(Label(null, null, null, null, null, null))
                {
                    Write(Strings.TrackingCode);
                }
                // Binds the selection to TrackingCode and shows the Strings.NoTax text as its
                // placeholder.
                using(Div(null, "controls", null, null))
                using(var select = Select(null, null, "width: 200px", "select2data: TrackingCode", null, null, false, new Tuple<string, string>("placeholder", Strings.NoTax)))
                {
                    // The empty first option lets the entry be saved with no tracking code.
                    Option(null, null, null, null, null, null, null, null, null);
                    
                    foreach(var x in
                        Objects.Get(FileID.Value).OfType<TrackingCode>()
                        .OrderBy(x => x.Name)
                    )
                    Option(null, null, null, x.Key.ToString(), null, x.Name, null, null, null);
                }
            }
        }
    }
}
