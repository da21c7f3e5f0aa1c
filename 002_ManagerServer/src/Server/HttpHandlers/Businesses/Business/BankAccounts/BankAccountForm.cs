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
            using (Div("form-group pull-right"))
            {
                using (Label()) Write(Strings.CreditLimit);
                InputText(clazz: "form-control input-sm", style: "width: 100px", placeholder: Strings.Optional, bind: "value: CreditLimit");
            }

            using (Div("form-group"))
            {
                using (Label()) Write(Strings.Name);
                InputText(clazz: "form-control input-sm", style: "width: 300px", bind: "value: Name");
                using (P("help-block")) Write(Strings.BankAccountNameExamples);
            }

            using (Div("form-group"))
            {
                using (Label()) Write(Strings.AccountNumber);
                InputText(clazz: "form-control input-sm", style: "width: 300px", placeholder: Strings.Optional, bind: "value: AccountNumber");
            }

            using (Div("form-group"))
            {
                using (Label()) Write(Strings.FinancialInstitution);
                InputText(clazz: "form-control input-sm", style: "width: 300px", placeholder: Strings.Optional, bind: "value: FinancialInstitution");
            }

            var baseCurrency = this.GetBaseCurrency();

            if (baseCurrency != null)
            {
                using (Div("form-group"))
                {
                    using (Label()) Write(Strings.Currency);

                    using (var div = Div("controls"))
                    {
                        using (Select(style: "width: 300px", bind: "select2data: Currency", placeholder: $"{baseCurrency.Code} - {baseCurrency.Name}"))
                        {
                            Option();

                            foreach (var currency in Currencies.Values)
                            {
                                if (currency.Key == baseCurrency.Key)
                                    continue;

                                Option(value: currency.Key, @private: new Tag("currency", currency.Code), text: $"{currency.Code} - {currency.Name}");
                            }
                        }
                    }
                }
            }

            var startDate = StartDate.GetStartDate(Objects, FileID.Value);

            using (Div("form-group"))
            {
                using (Label("checkbox", style: "margin-bottom: 5px"))
                {
                    InputCheckbox(style: "margin-top: 3px", bind: "checked: HasStartingBalance");

                    if (startDate == null)
                        Write(Strings.StartingBalance);
                    else
                        Write(string.Format(Strings.StartingBalanceAsAt, startDate.Value.ToLocalShortDisplayString()));
                }

                using (Div(@class: null, style: null, bind: "visible: HasStartingBalance"))
                {
                    if (startDate == null)
                    {
                        using (Span(style: "padding: 5px; border: 1px solid #ccc; background-color: #ffffdb; font-size: 12px; color: #555; line-height: 150%; border-radius: 3px"))
                            Write(Strings.StartingBalanceNoStartDate);
                        return;
                    }

                    using (Table())
                    {
                        using (Tr())
                        {
                            using (Td())
                                InputText(clazz: "form-control input-sm", style: "width: 100px; margin-bottom: 0px; text-align: center", value: startDate.Value.ToLocalShortDisplayString(), disabled: true);

                            using (Td())
                            using (Div(@class: "input-group", style: "margin-bottom: 0px"))
                            {
                                InputText(clazz: "form-control input-sm", style: "width: 100px; text-align: right", placeholder: "0", bind: "value: StartingBalance");
                                if (baseCurrency != null)
                                {
                                    using (Span(@class: "input-group-addon input-sm", text: "text: (Currency() != null ? Currency().currency : '" + baseCurrency.Code + "')"))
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
