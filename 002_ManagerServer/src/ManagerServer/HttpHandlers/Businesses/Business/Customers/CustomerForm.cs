/*
 * Builds the Customer form in two steps. PreGet adjusts the customer object the form shows, and
 * InnerGet writes the HTML. Each input's data-bind string ties it to a view-model property named
 * after a Customer field. The currency picker appears only when a base currency is found, and the
 * starting-balance amount only when a start date is set. The Inactive checkbox is written only
 * while an existing customer is edited, that is when Key is set.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Customers
{
    using System;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using ManagerServer.Extensions;

    // A customer: name, code, currency (once a base currency is set), contact details, credit limit and the available
    // credit they start with (once a start date is set).
    sealed class CustomerForm : Form<Customer>
    {
        /// <summary>
        /// The form's title, taken from the localized strings.
        /// </summary>
        protected override string Text
        {
            get { return Strings.Customer; }
        }

        /// <summary>
        /// Runs for both new and existing customers; only the first step depends on Key.
        /// </summary>
        protected override void PreGet(Customer o)
        {
            // a new customer starts on "available credit", the only kind of starting balance entered here
            if (!Key.HasValue)
            {
                // No Key means the customer is not saved yet, so Credit becomes the starting
                // choice of the starting-balance select.
                o.StartingBalanceType = StartingBalanceType.Credit;
            }

            // a negative starting balance is not kept: what the customer owes is entered as sales invoices
            if (o.StartingBalance < 0)
            {
                // Example: a stored StartingBalance of -200 shows as 0 with type Debit. The form
                // then opens on "Balance due", which has no amount box, only the explanation
                // written further down.
                o.StartingBalance = 0;
                o.StartingBalanceType = StartingBalanceType.Debit;
            }
        }

        protected override void InnerGet()
        {
            // Code and credit limit are written first, in a right-floated block, so they sit
            // beside the name and the fields below it.
            using (Div(style: "float: right"))
            {
                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Strings.Code);
                    InputText(@class: "form-control input-sm", style: "width: 100px", placeholder: Strings.Optional, dataBindValue: "value: Code");
                }

                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Strings.CreditLimit);
                    InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right", placeholder: Strings.Optional, dataBindValue: "value: CreditLimit");
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Name);
                InputText(@class: "form-control input-sm", style: "width: 300px", dataBindValue: "value: Name");
            }

            // A null base currency means no currency picker and no currency addon next to the
            // starting balance.
            var baseCurrency = this.GetBaseCurrency();

            if (baseCurrency != null)
            {
                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Strings.Currency);
                    using (Div(@class: "controls"))
                    using (Select(style: "width: 300px", dataBindValue: "select2data: Currency", attributes: new[] { Tuple.Create("placeholder", baseCurrency.Code + " - " + baseCurrency.Name) }))
                    {
                        Option();
                        foreach (var currency in Manager.Model.Master.Currencies.Values)
                        {
                            if (currency.Key != baseCurrency.Key)
                            {
                                // Each option also carries the currency code in a "currency"
                                // attribute. The starting-balance addon reads Currency().currency
                                // to show the chosen code.
                                Option(value: currency.Key.ToString(), name: currency.Code + " - " + currency.Name, attributes: new[] { Tuple.Create("currency", currency.Code) });
                            }
                        }
                    }
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Billing_address);
                Textarea(@class: "form-control input-sm", style: "width: 300px; height: 100px", dataBindValue: "value: BillingAddress");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.EmailAddress);
                InputText(@class: "form-control input-sm", style: "width: 300px", dataBindValue: "value: Email");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Telephone);
                InputText(@class: "form-control input-sm", style: "width: 200px", dataBindValue: "value: Telephone");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Fax);
                InputText(@class: "form-control input-sm", style: "width: 200px", dataBindValue: "value: Fax");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Mobile_number);
                InputText(@class: "form-control input-sm", style: "width: 200px", dataBindValue: "value: Mobile");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.BusinessIdentifier);
                InputText(@class: "form-control input-sm", style: "width: 300px", placeholder: Strings.Optional, dataBindValue: "value: BusinessIdentifier");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Additional_information);
                Textarea(@class: "form-control input-sm", style: "width: 500px; height: 100px", dataBindValue: "value: Notes");
            }

            // starting balance: available credit as at the start date
            var startDate = Manager.Query.StartDate.GetStartDate(Objects, FileID.Value);

            using (Div(@class: "form-group"))
            {
                using (Label(@class: "checkbox", style: "margin-bottom: 5px"))
                {
                    // HasStartingBalance shows or hides the block below through that block's
                    // visible binding.
                    InputCheckbox(style: "margin-top: 3px", dataBindValue: "checked: HasStartingBalance");

                    // With a start date, the label is the StartingBalanceAsAt text formatted with
                    // that date in local short form.
                    if (startDate == null)
                        Write(Strings.StartingBalance);
                    else
                        Write(string.Format(Strings.StartingBalanceAsAt, startDate.Value.ToLocalShortDisplayString()));
                }

                using (Div(dataBindValue: "visible: HasStartingBalance"))
                {
                    // Without a start date only a notice is shown, and no amount can be entered.
                    if (startDate == null)
                    {
                        using (Span(style: "padding: 5px; border: 1px solid #ccc; background-color: #ffffdb; font-size: 12px; color: #555; line-height: 150%; border-radius: 3px"))
                            Write(Strings.StartingBalanceNoStartDate);
                    }
                    else
                    {
                        using (Table())
                        using (Tr())
                        {
                            using (Td())
                            using (Select(dataBindValue: "select2value: StartingBalanceType"))
                            {
                                // The option values are the enum names, which the visible bindings
                                // below compare against as strings.
                                Option(value: StartingBalanceType.Credit.ToString(), name: Strings.AvailableCredit);
                                Option(value: StartingBalanceType.Debit.ToString(), name: Strings.Balance_due);
                            }

                            // The binding compares the select's value with the enum name spliced
                            // into the string, so the amount box shows only while Credit is
                            // chosen.
                            using (Td(dataBindValue: "visible: StartingBalanceType() == '" + StartingBalanceType.Credit + "'"))
                            using (Div(@class: "input-group", style: "margin-bottom: 0px"))
                            {
                                InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right", placeholder: "0", dataBindValue: "value: StartingBalance");

                                if (baseCurrency != null)
                                {
                                    // Shows the chosen currency's code, or the base currency's
                                    // code while Currency is null.
                                    using (Span(@class: "input-group-addon input-sm", dataBindValue: "text: (Currency() != null ? Currency().currency : '" + baseCurrency.Code + "')"))
                                    {
                                    }
                                }
                            }
                        }

                        // Choosing Debit shows only an explanation; no amount is entered for it
                        // here.
                        using (Div(dataBindValue: "visible: StartingBalanceType() == '" + StartingBalanceType.Debit + "'"))
                        using (Div(style: "margin-top: 10px; padding: 5px; border: 1px solid #ccc; background-color: #ffffdb; font-size: 12px; color: #555; line-height: 150%; border-radius: 3px; max-width: 400px"))
                            Write(Strings.StartingBalanceCustomerDescription);
                    }
                }
            }

            // Only a saved customer can be marked inactive.
            if (Key.HasValue)
            {
                using (Div(@class: "form-group"))
                using (Div(@class: "checkbox"))
                using (Label())
                {
                    InputCheckbox(value: "true", dataBindValue: "checked: Inactive");
                    Write(Strings.Inactive);
                }
            }
        }
    }
}
