/*
 * Edits the business's name, contact details and identifier through a form bound to one stored
 * BusinessDetails object.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.BusinessDetails
{
    using Manager.Globalization;

    // The business's name, contact details and identifier, as printed on its documents.
    sealed class BusinessDetailsForm : Form<Manager.Model.BusinessDetails>
    {
        /// <summary>
        /// The form is update-only, so it edits the existing details object rather than adding
        /// another one.
        /// </summary>
        protected override bool IsUpdateOnly
        {
            get { return true; }
        }

        protected override string Text
        {
            get { return Strings.BusinessDetails; }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Business_Name);
                InputText(@class: "form-control input-sm", style: "width: 400px", dataBindValue: "value: BusinessName");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.ContactDetails);
                // The contact details are free text over several lines, so a textarea is used,
                // with help text below it.
                Textarea(@class: "form-control input-sm", style: "width: 400px; height: 100px", dataBindValue: "value: BusinessContactInformation");
                using (P(@class: "help-block")) Write(Strings.ContactDetailsDescription);
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.BusinessIdentifier);
                InputText(@class: "form-control input-sm", style: "width: 400px", dataBindValue: "value: BusinessIdentifier");
                // Example identifiers appear as help text under the box.
                using (P(@class: "help-block")) Write(Strings.BusinessIdentifierExamples);
            }
        }
    }
}
