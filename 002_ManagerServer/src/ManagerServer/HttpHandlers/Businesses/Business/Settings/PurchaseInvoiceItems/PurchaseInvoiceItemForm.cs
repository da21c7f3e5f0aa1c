/*
 * Renders the purchase invoice item form, querying the business's objects while rendering to
 * decide what to offer. The account select drops Suspense and keeps general ledger accounts. It
 * adds Inventory on hand only when at least one inventory item exists, and then an item picker
 * appears beside it. The tax code and tracking code selects are written only when such codes
 * exist. The Inactive box appears only for an existing item, so each optional field is absent from
 * the page, not just hidden, when its condition fails.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.PurchaseInvoiceItems
{
    using System;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;

    // A purchase invoice item: its name, the account it posts to (an inventory item when that is inventory on hand),
    // description, unit price, tax code and tracking code.
    sealed class PurchaseInvoiceItemForm : Form<Manager.Model.PurchaseInvoiceItem>
    {
        protected override string Text
        {
            get { return Strings.PurchaseInvoiceItem; }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Name);
                InputText(@class: "form-control input-sm", style: "width: 200px", dataBindValue: "value: Name");
            }

            var hasInventoryItems = Objects.Get(FileID.Value).OfType<InventoryItem>().Any();
            // Suspense is excluded from the options; the select's placeholder is labelled
            // Suspense, so the blank choice stands in for it.
            var accounts = this.GetAccounts()
                .Where(x => x.Key != Manager.Model.ChartOfAccounts.Suspense)
                .Where(x => x.IsGeneralLedgerAccount || (x.Key == Manager.Model.ChartOfAccounts.InventoryOnHand && hasInventoryItems))
                .ToArray();

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Account);
                using (Div(@class: "controls"))
                using (Table())
                using (Tr())
                {
                    using (Td())
                    using (Select(style: "width: 300px", dataBindValue: "select2data: AccountID", attributes: new[] { Tuple.Create("placeholder", Strings.Suspense), Tuple.Create("width", "300px") }))
                    {
                        // The empty first option lets the select show its placeholder and leaves
                        // AccountID unset until a choice is made.
                        Option();
                        // Groups follow the category enum's numeric order; within a group GroupBy
                        // keeps the order GetAccounts returned.
                        foreach (var category in accounts.GroupBy(x => x.Category).OrderBy(x => (int)x.Key))
                            using (OptGroup(category.Key.ToString()))
                                foreach (var account in category)
                                    Option(value: account.Key.ToString(), name: account.Name);
                    }

                    // Shown only while the chosen account is Inventory on hand. AccountID holds an
                    // object with an id, compared with the account key written into the expression
                    // as a quoted string. The null check avoids reading id before any account is
                    // chosen.
                    using (Td(style: "padding-left: 5px", dataBindValue: "visible: AccountID() != null && AccountID().id == '" + Manager.Model.ChartOfAccounts.InventoryOnHand + "'"))
                        InputItemAutocomplete("InventoryItem", style: "width: 200px", autocomplete: new ManagerServer.HttpHandlers.Special.InventoryOnHandItemAutocomplete { FileID = FileID }.ToUrl(), placeholder: Strings.InventoryItem);
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Description);
                Textarea(@class: "form-control input-sm", style: "width: 400px; height: 80px", dataBindValue: "value: Description");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Unit_price);
                InputText(@class: "form-control input-sm", style: "width: 100px", dataBindValue: "value: UnitPrice");
            }

            // Without tax codes the select is never written, so the page has no TaxCode input at
            // all.
            if (Manager.Query.TaxCodes.HasTaxCodes(Objects, FileID.Value))
            {
                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Strings.TaxCode);
                    using (Div(@class: "controls"))
                    using (Select(style: "width: 200px", dataBindValue: "select2data: TaxCode", attributes: new[] { Tuple.Create("placeholder", Strings.NoTax), Tuple.Create("width", "200px") }))
                    {
                        Option();
                        // Highest effective rate first.
                        foreach (var taxCode in Manager.Query.TaxCodes.GetTaxCodes(Objects, FileID.Value).OrderByDescending(x => x.GetEffectiveRate()))
                            Option(value: taxCode.Key.ToString(), name: taxCode.Name);
                    }
                }
            }

            // Materialised once so Any and the option loop below don't run the query twice.
            var trackingCodes = Objects.Get(FileID.Value).OfType<TrackingCode>().OrderBy(x => x.Name).ToArray();
            if (trackingCodes.Any())
            {
                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Strings.TrackingCode);
                    using (Div(@class: "controls"))
                    using (Select(style: "width: 200px", dataBindValue: "select2data: TrackingCode", attributes: new[] { Tuple.Create("placeholder", " "), Tuple.Create("width", "200px") }))
                    {
                        Option();
                        foreach (var trackingCode in trackingCodes)
                            Option(value: trackingCode.Key.ToString(), name: trackingCode.Name);
                    }
                }
            }

            // Key is set by the list's Edit links and left empty by its New button, so only
            // existing items show the Inactive box.
            if (Key.HasValue)
            {
                using (Div(@class: "form-group"))
                using (Div(@class: "checkbox"))
                using (Label())
                {
                    InputCheckbox(dataBindValue: "checked: Inactive");
                    Write(Strings.Inactive);
                }
            }
        }
    }
}
