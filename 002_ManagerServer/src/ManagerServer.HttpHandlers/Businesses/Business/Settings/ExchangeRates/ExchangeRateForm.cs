/*
 * Edits one dated set of exchange rates against the base currency. PreGet dates new records and
 * rebuilds the Rates array with one entry per active foreign currency, ordered by code, keeping
 * any stored rate. InnerGet renders the date and a rate input for each Rates entry through a
 * foreach binding, labelled with the base currency code.
 */
using System;
using System.Linq;
using HttpFramework.Html;
using ManagerServer.Extensions;
using Manager.Model;
using Manager;
using Manager.Query;
using Globalization=Manager.Globalization;
using ExchangeRatesModel=Manager.Model.ExchangeRates;


namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.ExchangeRates {
    internal sealed class ExchangeRateForm: Form<ExchangeRatesModel> {
        /// <summary>
        /// Read only when the record is new (empty Key). If it is null, today's date is used.
        /// </summary>
        public DateTime? Date;

        protected override string Text => $"{Globalization.Strings.ExchangeRates}";

        protected override void PreGet(ExchangeRatesModel o) {
            //Set the date
            if (o.Key==Guid.Empty) o.Date=Date??DateTimeWithTimeZone.Today;

            //If there is no currentcy set - return
            var currency=this.GetBaseCurrency();

            //Get currencies
            var currencies=Currencies.GetActiveForeignCurrencies(Objects, FileID.Value).OrderBy(x => x.Code).ToArray();

            // With no base currency or no active foreign currency, Rates becomes empty, so any
            // stored rates are dropped from the object.
            if (currency==null || currencies.Length==0) { o.Rates=new ExchangeRatesModel.ExchangeRate[0]; return; }

            //Existing exchange rates
            var existingRates=(o.Rates??new ExchangeRatesModel.ExchangeRate[0]).Where(x => x.Rate.HasValue).ToDictionary(x => x.Currency, x => x.Rate.Value);

            //Loop through the rates (this will ensure that there is a rate for all entries)
            o.Rates=new ExchangeRatesModel.ExchangeRate[currencies.Length];

            for (var a=0; a<currencies.Length; a+=1) {
                //Get this currency
                var cx=currencies[a];

                //Create the entry
                o.Rates[a]=new ExchangeRatesModel.ExchangeRate { Currency=cx.Key };

                //Find an existing entry
                if (existingRates.ContainsKey(cx.Key)) o.Rates[a].Rate=existingRates[cx.Key];
            }
        }

        protected override void InnerGet() {
            //Date
            using (Div(@class: "form-group")) {
                using (Label())
                    Write(Globalization.Strings.Date);
                using (Div(@class: "controls"))
                    InputDate("Date");
            }

            //Get currency
            var currency=this.GetBaseCurrency();

            // Without a base currency, only the date field is rendered.
            if (currency==null) return;

            //Exchange rate
            using (Div(@class: "form-group", style: "width: 300px")) {
                //Title
                using (Label())
                    Write(Globalization.Strings.ExchangeRates);

                //Textboxes
                using (Div(@class: "controls", style: "margin-bottom: 5px", dataBindValue: "foreach: Rates")) {
                    //Textbox
                    using (Div(@class: "input-group input-group-sm", style: "padding: 0px")) {
                        //Label
                        using (Span(@class: "input-group-addon"))
                            Write("1 "+currency.Code+" =");

                        //Input rate
                        InputText(@class: "form-control", style: "text-align: right", dataBindValue: "value: Rate");

                        //Close label
                        using (Span(@class: "input-group-addon", dataBindValue: "text: Currency().currency"))
                            return;
                    }
                }
            }
        }
    }
}
