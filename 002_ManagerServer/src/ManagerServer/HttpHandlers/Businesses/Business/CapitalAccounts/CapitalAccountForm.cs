/*
 * Renders the body of the capital account form: a name field, then a starting-balance section that
 * appears only when the file has a start date. The inputs carry data-bind expressions (Name,
 * HasStartingBalance, StartingBalance, StartingBalanceType), which tie them to the client-side
 * model of the account being edited.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.CapitalAccounts
{
    using System;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using ManagerServer.Extensions;

    // A member of the business (a capital account): the name and the starting balance, as the employee form asks for its own.
    sealed class CapitalAccountForm : Form<CapitalAccount>
    {
        protected override string Text
        {
            get { return Strings.CapitalAccount; }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Name);
                InputText(@class: "form-control input-sm", style: "width: 300px", dataBindValue: "value: Name");
            }

            // Looked up for this file on every render. When no start date is set, the method
            // returns right after the name field, so no starting balance can be entered: the
            // balance is stated as at that date and has no meaning without it.
            var startDate = Manager.Query.StartDate.GetStartDate(Objects, FileID.Value);
            if (startDate == null)
                return;

            using (Div(@class: "form-group"))
            {
                using (Label(@class: "checkbox", style: "margin-bottom: 5px"))
                {
                    InputCheckbox(style: "margin-top: 3px", dataBindValue: "checked: HasStartingBalance");
                    // The start date is formatted in local short form and put into the localized
                    // label.
                    Write(string.Format(Strings.StartingBalanceAsAt, startDate.Value.ToLocalShortDisplayString()));
                }

                // The visible binding hides the amount and its side until the checkbox sets
                // HasStartingBalance.
                using (Div(dataBindValue: "visible: HasStartingBalance"))
                {
                    InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right; display: inline; margin-right: 5px", dataBindValue: "value: StartingBalance");
                    using (Select(style: "width: 100px", dataBindValue: "select2value: StartingBalanceType"))
                    {
                        // Option values are the enum member names from ToString(), so the bound
                        // StartingBalanceType receives "Credit" or "Debit".
                        Option(value: StartingBalanceType.Credit.ToString(), name: Strings.Credit);
                        Option(value: StartingBalanceType.Debit.ToString(), name: Strings.Debit);
                    }
                }
            }
        }
    }
}
