/*
 * Renders two fields of a bank account form: the date the account is reconciled to, and whether
 * the reconciliation assistant is on.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.BankAccounts
{
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;

    // The first step of a bank reconciliation (BankReconciliationWorkflow): the date the bank account is reconciled to.
    sealed class BankReconciliationDateForm : Form<BankAccount>
    {
        protected override bool IsUpdateOnly
        {
            get { return true; }
        }

        protected override string Text
        {
            get { return Strings.BankReconciliation; }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.ReconciliationDate);
                using (Div(@class: "controls")) InputDate("BankReconciliationDate");
                using (P(@class: "help-block", style: "width: 400px")) Write(Strings.ReconciliationDateDescription);
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.ReconciliationAssistant);
                using (Div(@class: "controls"))
                using (Select(style: "width: 150px", dataBindValue: "select2value: BankReconciliationAssistant"))
                {
                    // Both the values and the shown names are the EnabledDisabled member names, so
                    // the select holds Enabled or Disabled and its options are not localized.
                    Option(value: EnabledDisabled.Enabled.ToString(), name: EnabledDisabled.Enabled.ToString());
                    Option(value: EnabledDisabled.Disabled.ToString(), name: EnabledDisabled.Disabled.ToString());
                }
                using (P(@class: "help-block", style: "width: 400px")) Write(Strings.ReconciliationAssistantDescription);
            }
        }
    }
}
