/*
 * Renders the tax code form, whose model on the page switches between two shapes. While Components
 * is empty a single Rate field shows. Once components exist, that field hides and a table of
 * component rows shows instead. Each row has a name, a rate and a select of the business's
 * liability accounts. The AddComponents and RemoveComponents bindings change the component list
 * without a round trip.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.TaxCodes
{
    using System;
    using System.Globalization;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;

    // A custom tax code: one rate, or components each with its rate and the tax liability account it posts to
    // (none: the built-in tax liability account).
    sealed class TaxCodeForm : Form<TaxCode>
    {
        protected override string Text
        {
            get { return Strings.TaxCode; }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Name);
                InputText(@class: "form-control input-sm", style: "width: 300px", dataBindValue: "value: Name");
            }

            using (Div(@class: "form-group", dataBindValue: "visible: Components().length == 0"))
            {
                using (Label()) Write(Strings.Rate);
                using (Div(@class: "input-group", style: "width: 120px"))
                {
                    InputText(@class: "form-control input-sm", style: "text-align: right", dataBindValue: "value: Rate");
                    // The percent sign follows the current culture, marking the rate as a
                    // percentage.
                    using (Span(@class: "input-group-addon")) Write(CultureInfo.CurrentCulture.NumberFormat.PercentSymbol);
                }
            }

            // Liability accounts ordered by code, with uncoded accounts last because a null Code
            // becomes int.MaxValue, then by name.
            var accounts = Objects.Get(FileID.Value).OfType<GeneralLedgerAccount>().Where(x => x.Category == ChartOfAccountsCategory.Liability).OrderBy(x => x.Code ?? int.MaxValue).ThenBy(x => x.Name).ToArray();

            using (Div(@class: "form-group", dataBindValue: "visible: Components().length > 0"))
            using (Table())
            {
                using (THead())
                using (Tr())
                {
                    using (Th()) using (Label()) Write(Strings.ComponentName);
                    using (Th()) using (Label()) Write(Strings.Rate);
                    using (Th()) using (Label()) Write(Strings.LiabilityAccount);
                    using (Th()) { }
                }

                // The server writes one row; the foreach binding repeats it per component, so the
                // inner value bindings refer to that component's Name, Rate and Account. The
                // account options are therefore written only once.
                using (TBody("foreach: Components"))
                using (Tr())
                {
                    using (Td(style: "padding-right: 5px")) InputText(@class: "form-control input-sm", style: "width: 200px", dataBindValue: "value: Name");
                    using (Td(style: "padding-right: 5px")) InputText(@class: "form-control input-sm", style: "width: 80px; text-align: right", dataBindValue: "value: Rate");
                    using (Td(style: "padding-right: 5px"))
                    using (Select(style: "width: 250px", dataBindValue: "select2data: Account", attributes: new[] { Tuple.Create("placeholder", Strings.Tax_liability), Tuple.Create("width", "250px") }))
                    {
                        // The blank option shows the Tax liability placeholder and leaves Account
                        // unset.
                        Option();
                        foreach (var account in accounts)
                            Option(value: account.Key.ToString(), name: account.NameWithCode);
                    }
                    // $root is needed because inside foreach the binding context is the component,
                    // not the form's model.
                    using (Td()) using (A(href: "#", @class: "close", style: "font-size: 24px; float: none", dataBindValue: "click: $root.RemoveComponents")) Write("&times;");
                }
            }

            using (Button(@class: "btn btn-default btn-sm", dataBindValue: "click: AddComponents")) Write(Strings.AddComponent);
        }
    }
}
