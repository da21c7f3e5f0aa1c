/*
 * Renders the body of the cash account edit form as three form groups: a name field, an optional
 * currency picker and a starting-balance section. Each input ties to a client-side model property
 * (Name, Currency, HasStartingBalance, StartingBalance) through its data-bind string, so values
 * move between page and model on the client, not in this method. The currency group needs a base
 * currency. The starting-balance input needs the business file's start date.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.CashAccounts
{
    using System;
    using HttpFramework;
    using HttpFramework.Html;
    using ManagerServer.Extensions;
    using Manager;
    using Manager.Model;
    using Manager.Model.Master;
    using Manager.Query;
    using Manager.Globalization;

    internal sealed class CashAccountForm : Form<CashAccount>
    {
        public Guid? Type;

        protected override string Text
        {
            get
            {
                return Strings.CashAccount;
            }
        }

        protected override void InnerGet()
        {
            using (var p = Div(null, "form-group"))
            {
                using (Label())
                    Write(Strings.Name);

                InputText(null, "form-control input-sm", null, "width: 300px", null, null, false, null, "value: Name");

                using (P(null, "help-block"))
                    Write(Strings.CashAccountNameExamples);
            }

            // When no base currency is returned, the whole currency group is left out, and the
            // balance addon further down is also skipped.
            var baseCurrency = this.GetBaseCurrency();

            if (baseCurrency != null)
            {
                using (var p = Div(null, "form-group"))
                {
                    using (Label())
                        Write(Strings.Currency);

                    using (Div(null, "controls"))
                    using (var select = Select(null, null, "width: 300px", "select2data: Currency", null, null, false, Tuple.Create("placeholder", baseCurrency.Code + " - " + baseCurrency.Name)))
                    {
                        // The leading empty option lets select2 show the base currency as its
                        // placeholder, so an unset Currency means the base currency.
                        Option();

                        foreach (var currency in Manager.Model.Master.Currencies.Values)
                        {
                            // The base currency is left out of the list because the empty option
                            // already stands for it.
                            if (currency.Key != baseCurrency.Key)
                            {
                                // The extra "currency" attribute carries the currency code, which
                                // the addon binding below reads as Currency().currency.
                                Option(null, null, null, currency.Key.ToString(), null, currency.Code + " - " + currency.Name, null, null,
                                        Tuple.Create("currency", currency.Code)
                                    );
                            }
                        }
                    }
                }
            }

            // The start date can be absent, and that decides both the checkbox label and whether
            // an amount can be typed at all.
            var startDate = Manager.Query.StartDate.GetStartDate(Objects, FileID.Value);

            using (var p = Div(null, "form-group"))
            {
                using (Label(null, "checkbox", "margin-bottom: 5px"))
                {
                    InputCheckbox(null, null, "margin-top: 3px", null, null, null, null, "checked: HasStartingBalance");

                    if (!startDate.HasValue)
                        Write(Strings.StartingBalance);
                    else
                        Write(string.Format(Strings.StartingBalanceAsAt, startDate.Value.ToLocalShortDisplayString()));
                }

                using (Div(null, null, null, "visible: HasStartingBalance"))
                {
                    if (!startDate.HasValue)
                    {
                        using (Span(null, null, "padding: 5px; border: 1px solid #ccc; background-color: #ffffdb; font-size: 12px; color: #555; line-height: 150%; border-radius: 3px"))
                            Write("You will be able to enter starting balance once you set <b>Start date</b> under <b>Settings</b> tab.");

                        // Returning here skips the amount input; the using blocks still dispose
                        // and close the open elements.
                        return;
                    }

                    using (var table = Table())
                    using (Tr())
                    using (Td())
                    using (Div(null, "input-group", "margin-bottom: 0px"))
                    {
                        // The field starts at "0" so an enabled balance never begins empty.
                        InputText(null, "form-control input-sm", null, "width: 100px; text-align: right", null, null, false, "0", "value: StartingBalance");

                        if (baseCurrency != null)
                            using (Span(null, "input-group-addon input-sm", null, dataBindValue: "text: (Currency() != null ? Currency().currency : '" + baseCurrency.Code + "')"))
                            { }
                    }
                }
            }
        }
    }
}
