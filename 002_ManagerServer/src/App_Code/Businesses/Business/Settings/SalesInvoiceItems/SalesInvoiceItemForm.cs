/*
 * Builds the edit form for a sales invoice item, binding each control through data-bind
 * expressions to Name, AccountID, InventoryItem, Description, UnitPrice, Discount, TaxCode,
 * TrackingCode and Inactive. The account dropdown is fed from a filtered list of accounts, grouped
 * by category. An extra inventory item picker appears only while the inventory sales account is
 * selected. The tax code, tracking code and Inactive sections are rendered only when the file has
 * tax codes, has tracking codes, or the form is editing an existing item.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.SalesInvoiceItems
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using HttpFramework;
    using HttpFramework.Html;
    using Extensions;
    using Manager.Model;
    using Manager.Query;
    using Special;

    internal sealed class SalesInvoiceItemForm : Form<Manager.Model.SalesInvoiceItem>
    {
        protected override string Text
        {
            get
            {
                return Manager.Globalization.Strings.SalesInvoiceItem;
            }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Manager.Globalization.Strings.Name);

                InputText(@class: "form-control input-sm", style: "width: 200px", dataBindValue: "value: Name");
            }

            // Filtered account list for the dropdown: every general ledger account except
            // Suspense, plus the inventory sales account, but only when the file contains at least
            // one InventoryItem. Suspense is left out, and an empty selection shows Suspense as
            // its placeholder instead.
            var accounts = new List<Extensions.Accounts.Account>();

            foreach (var item in Extensions.Accounts.GetAccounts(this))
            {
                if (item.Key == ChartOfAccounts.Suspense)
                {
                    continue;
                }

                if (item.IsGeneralLedgerAccount)
                {
                    accounts.Add(item);

                    continue;
                }
                else if (item.Key == ChartOfAccounts.InventorySales && Objects.Get(FileID.Value).OfType<InventoryItem>().Any())
                {
                    accounts.Add(item);

                    continue;
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Manager.Globalization.Strings.Account);

                using (var controls = Div(@class: "controls"))
                using (var table = controls.Table())
                using (var tr = table.Tr())
                {
                    using (var td = tr.Td())
                    using (var select2 = td.Select(style: "width: 300px", dataBindValue: "select2data: AccountID",  placeholder: Manager.Globalization.Strings.Suspense))
                    {
                        // An empty first option gives select2 a blank choice to show the
                        // placeholder, so no account means Suspense.
                        select2.Option();

                        // Groups are ordered by the category's integer value rather than
                        // alphabetically, and each group is labelled with the category's ToString
                        // text.
                        foreach (var category in accounts.GroupBy(x => x.Category).OrderBy(x => (int)x.Key).ToArray())
                        using (var optGroup = select2.OptGroup(category.Key.ToString()))
                        {
                            foreach (var account in category)
                            {
                                optGroup.Option(value: account.Key.ToString(), name: account.Name);
                            }
                        }
                    }

                    // The cell is shown only when the selected account's id string equals the
                    // inventory sales key. The null check keeps the expression from reading id
                    // when no account is chosen.
                    using (var td = tr.Td(style: "width: 200px", dataBindValue: "visible: (AccountID() != null && (AccountID().id == '" + ChartOfAccounts.InventorySales.ToString() + "'))"))
                    {
                        // A hidden input acts as the inventory item picker. Its autocomplete
                        // attribute carries the URL of SalesOfInventoryItemsItemAutocomplete for
                        // this file, from which the item choices come.
                        td.InputHidden(
                            dataBindValue: "select2data: InventoryItem",
                            attributes: new[] { Tuple.Create("placeholder", Manager.Globalization.Strings.InventoryItem),
                            Tuple.Create("width", "100%"),
                            Tuple.Create("autocomplete", new SalesOfInventoryItemsItemAutocomplete { FileID = FileID }.ToUrl()) }
                            );
                    }
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Manager.Globalization.Strings.Description);

                // Autofocus is placed on Description, not on the first field, Name.
                Textarea(@class: "form-control input-sm", style: "width: 400px; height: 80px", dataBindValue: "value: Description", autofocus: true);
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Manager.Globalization.Strings.Unit_price);

                InputText(@class: "form-control input-sm", style: "width: 100px", dataBindValue: "value: UnitPrice");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Manager.Globalization.Strings.Discount);

                using (var table = Table())
                using (var tr = table.Tr())
                using (var td = tr.Td())
                using (var div = td.Div(@class: "input-group"))
                {
                    // Discount is entered as a percentage next to a "%" addon; the placeholder
                    // shows 0 when it is left blank.
                    div.InputText(@class: "regular form-control input-sm", style: "width: 50px; text-align: center", placeholder: "0", dataBindValue: "value: Discount");

                    using (Span(@class: "input-group-addon", style: "vertical-align: top; padding-left: 5px; padding-right: 5px")) Write("%");
                }
            }

            // The tax code list is built only when the file has tax codes, with options sorted
            // from the highest effective rate to the lowest.
            if (Manager.Query.TaxCodes.HasTaxCodes(Objects, FileID.Value))
            {
                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Manager.Globalization.Strings.TaxCode);

                    using (var controls = Div(@class: "controls"))
                    using (var select2 = controls.Select(style: "width: 200px", dataBindValue: "select2data: TaxCode", placeholder: Manager.Globalization.Strings.NoTax))
                    {
                        select2.Option();

                        foreach (var item in Manager.Query.TaxCodes.GetTaxCodes(Objects, FileID.Value).OrderByDescending(x => x.GetEffectiveRate()))
                        {
                            select2.Option(value: item.Key.ToString(), name: item.Name);
                        }
                    }
                }
            }

            // Tracking codes get a dropdown only when at least one exists, with the options listed
            // in name order.
            if (Objects.Get(FileID.Value).OfType<TrackingCode>().Any())
            {
                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Manager.Globalization.Strings.TrackingCode);

                    using (var controls = Div(@class: "controls"))
                    using (var select2 = controls.Select(style: "width: 200px", dataBindValue: "select2data: TrackingCode", placeholder: Manager.Globalization.Strings.NoTax))
                    {
                        select2.Option();

                        foreach (var item in Objects.Get(FileID.Value).OfType<TrackingCode>().OrderBy(x => x.Name))
                        {
                            select2.Option(value: item.Key.ToString(), name: item.Name);
                        }
                    }
                }
            }

            // A non-null Key means an existing item is being edited, so the Inactive checkbox is
            // never shown when creating a new item.
            if (Key != null)
            using (Div(@class: "form-group"))
            using (var checkboxDiv = Div(@class: "checkbox"))
            using (var label = Label())
            {
                label.InputCheckbox(value: "true", dataBindValue: "checked: Inactive");

                Write(Manager.Globalization.Strings.Inactive);
            }
        }
    }
}
