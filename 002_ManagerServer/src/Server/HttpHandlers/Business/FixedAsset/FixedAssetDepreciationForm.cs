/*
 * Edit form for a single depreciation record of a fixed asset. PreGet fills in defaults only for a
 * new record (no Key): it links the record to the asset in the FixedAsset field and dates it
 * today, while an existing record keeps its stored values. InnerGet writes date, amount and
 * description inputs bound by name to the record's properties. It adds a tracking-code picker only
 * when the file has tracking codes.
 */
using System;
using System.Linq;
using HttpFramework.Html;
using Manager;
using Manager.Globalization;
using Manager.Model;

namespace ManagerServer.HttpHandlers.Businesses.Business.FixedAssets
{
    sealed class FixedAssetDepreciationForm : Form<FixedAssetDepreciation>
    {
        /// <summary>
        /// Asset key used only when creating a record; the accumulated depreciation table's
        /// new-entry button sets it.
        /// </summary>
        public Guid FixedAsset;

        protected override string Text { get { return Strings.FixedAssetDepreciation; } }

        /// <summary>
        /// The record's own Date is reported to the base form as the transaction date.
        /// </summary>
        protected override DateTime? GetTransactionDate(FixedAssetDepreciation o)
        {
            return o.Date;
        }

        protected override void PreGet(FixedAssetDepreciation o)
        {
            // No Key means a new record. Without this check, opening an existing record would
            // overwrite its stored asset and date.
            if (!Key.HasValue)
            {
                o.FixedAsset = FixedAsset;
                o.Date = DateTimeWithTimeZone.Today;
            }
        }

        protected override void InnerGet()
        {
            // Date
            using (var div = Div(null, "form-group"))
            {
                using (var label = Label())
                    Write(Strings.Date);
                using (var div2 = Div(null, "controls"))
                    InputDate("Date", null);
            }

            // Amount
            using (Div(null, "form-group"))
            {
                using (Label())
                    Write(Strings.Amount);
                InputText(null, "form-control input-sm", null, "width: 100px; text-align: right", null, null, false, null, "value: Amount");
            }

            // Description
            using (Div(null, "form-group"))
            {
                using (Label())
                    Write(Strings.Description);
                InputText(null, "form-control input-sm", null, "width: 400px", null, null, false, null, "value: Description");
            }

            // The tracking-code group is skipped entirely when the file has no tracking codes.
            if (Objects.Get(FileID.Value).OfType<TrackingCode>().Any())
            {
                using (Div(null, "form-group"))
                {
                    using (Label())
                        Write(Strings.TrackingCode);

                    using (Div(null, "controls"))
                    using (Select(null, null, "width: 200px", "select2data: TrackingCode", null, null, false, new[] { Tuple.Create("placeholder", Strings.NoTax) }))
                    {
                        // An empty first option lets the user leave the tracking code unset, with
                        // the placeholder shown instead.
                        Option();

                        // Codes are listed by name, and each option's value is the code's key as a
                        // string.
                        foreach (var i in Objects.Get(FileID.Value).OfType<TrackingCode>().OrderBy(x => x.Name))
                            Option(value: i.Key.ToString(), name: i.Name);
                    }
                }
            }
        }
    }
}
