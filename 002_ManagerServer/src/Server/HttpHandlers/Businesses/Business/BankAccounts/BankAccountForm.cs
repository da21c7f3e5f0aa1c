/*
 * Renders the body of the bank account form as HTML. Each input carries a client-side binding
 * expression that ties it to a field of the bound model, such as Name, Currency,
 * HasStartingBalance or StartingBalance. The currency picker appears only when a base currency
 * exists. The content of the starting balance section depends on whether the file has a start
 * date. Elements are opened inside using blocks, so the nesting of the code follows the nesting of
 * the markup.
 */
using ManagerServer.Extensions;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Master;
using Manager.Query;
using System;

namespace ManagerServer.HttpHandlers.Businesses.Business.BankAccounts
{
    sealed class BankAccountForm : Form<BankAccount>
    {
        public Guid? Type;

        protected override string Text => Strings.BankAccount;

        protected override void InnerGet()
        {
            // The credit limit group is emitted first and floated right by its class, ahead of the
            // name group.
            using (Div(@class: "form-group pull-right"))
            {
                using (Label()) Write(Strings.CreditLimit);
                InputText(@class: "form-control input-sm", style: "width: 100px", placeholder: Strings.Optional, dataBindValue: "value: CreditLimit");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Name);
                InputText(@class: "form-control input-sm", style: "width: 300px", dataBindValue: "value: Name");
                using (P(@class: "help-block")) Write(Strings.BankAccountNameExamples);
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.AccountNumber);
                InputText(@class: "form-control input-sm", style: "width: 300px", placeholder: Strings.Optional, dataBindValue: "value: AccountNumber");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.FinancialInstitution);
                InputText(@class: "form-control input-sm", style: "width: 300px", placeholder: Strings.Optional, dataBindValue: "value: FinancialInstitution");
            }

            // The base currency can be null. In that case the whole currency group is left out,
            // and the balance input gets no currency addon.
            var baseCurrency = this.GetBaseCurrency();

            if (baseCurrency != null)
            {
                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Strings.Currency);

                    using (var div = Div(@class: "controls"))
                    {
                        // The placeholder names the base currency and the first option is empty,
                        // so leaving the picker blank stands for the base currency.
                        using (Select(style: "width: 300px", dataBindValue: "select2data: Currency", placeholder: $"{baseCurrency.Code} - {baseCurrency.Name}"))
                        {
                            Option();

                            foreach (var currency in Manager.Model.Master.Currencies.Values)
                            {
                                // The base currency is skipped because the blank option already
                                // represents it. Listing it again would give two choices for the
                                // same currency.
                                if (currency.Key == baseCurrency.Key)
                                    continue;

                                // Each option has the currency key as its value, "Code - Name" as
                                // its label, and the code in a "currency" attribute.
                                Option(value: currency.Key.ToString(), attributes: Tuple.Create("currency", currency.Code), name: $"{currency.Code} - {currency.Name}");
                            }
                        }
                    }
                }
            }

            // A null start date means the file has none set. That changes both the checkbox
            // caption and what the hidden section shows.
            var startDate = Manager.Query.StartDate.GetStartDate(Objects, FileID.Value);

            using (Div(@class: "form-group"))
            {
                using (Label("checkbox", style: "margin-bottom: 5px"))
                {
                    InputCheckbox(style: "margin-top: 3px", dataBindValue: "checked: HasStartingBalance");

                    if (startDate == null)
                        Write(Strings.StartingBalance);
                    else
                        Write(string.Format(Strings.StartingBalanceAsAt, startDate.Value.ToLocalShortDisplayString()));
                }

                // The client shows this section only while HasStartingBalance is checked. The
                // server renders its content either way.
                using (Div(@class: null, style: null, dataBindValue: "visible: HasStartingBalance"))
                {
                    if (startDate == null)
                    {
                        using (Span(style: "padding: 5px; border: 1px solid #ccc; background-color: #ffffdb; font-size: 12px; color: #555; line-height: 150%; border-radius: 3px"))
                            Write(Strings.StartingBalanceNoStartDate);
                        // Returning here ends InnerGet early and skips the balance table and help
                        // text. The enclosing using blocks still dispose as the method exits.
                        return;
                    }

                    using (Table())
                    {
                        using (Tr())
                        {
                            // The start date appears in a disabled input, so the balance is always
                            // dated at the file's start date and cannot be changed here.
                            using (Td())
                                InputText(@class: "form-control input-sm", style: "width: 100px; margin-bottom: 0px; text-align: center", value: startDate.Value.ToLocalShortDisplayString(), disabled: true);

                            using (Td())
                            using (Div(@class: "input-group", style: "margin-bottom: 0px"))
                            {
                                InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right", placeholder: "0", dataBindValue: "value: StartingBalance");
                                if (baseCurrency != null)
                                {
                                    // The client evaluates this text. It shows Currency().currency
                                    // once a currency is selected, and otherwise shows the base
                                    // currency code written into the expression at render time.
                                    using (Span(@class: "input-group-addon input-sm", dataBindValue: "text: (Currency() != null ? Currency().currency : '" + baseCurrency.Code + "')"))
                                    {
                                    }
                                }
                            }
                        }
                    }

                    using (P("help-block", style: "width: 350px"))
                        Write(Strings.StartingBalanceBankAccountDescription);
                }
            }
        }
    }
}
