/*
 * Renders the settings form for one custom field attached to a record type, kept in the form's
 * Type field. PreGet aligns that Type with the stored object first. InnerGet then writes the
 * markup with client-side bindings. Which checkboxes appear depends on Type on the server. Which
 * inputs show depends on the FieldType and FieldSize values chosen in the browser.
 */
using System;
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using HttpFramework.Html;


namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.CustomFields {
    internal sealed class CustomFieldForm: Form<CustomField> {
        /// <summary>
        /// Set by whoever creates the form for a new field. For an existing field, PreGet replaces
        /// it with the saved type. InnerGet's type checks read this value.
        /// </summary>
        public Guid Type;

        /// <summary>
        /// Sync runs in both directions. With no Key (a new field), the object takes the form's
        /// Type. Otherwise the stored type wins, so the rendered options match the saved record.
        /// </summary>
        protected override void PreGet(CustomField o) {
            if (Key==null) o.Type=Type;
            else Type=o.Type;
        }

        protected override string Text => $"{Strings.CustomField}";

        protected override void InnerGet() {
            //Position
            using (Div(@class: "form-group pull-right")) {
                //Text box
                using (Label())
                    Write(Strings.Position);
                InputText(@class: "form-control input-sm", style: "width: 80px; text-align: center", placeholder: Strings.Optional, dataBindValue: "value: Position");
            }

            //Label
            using (Div(@class: "form-group")) {
                //Text box
                using (Label())
                    Write(Strings.Label);
                InputText(@class: "form-control input-sm", style: "width: 300px", dataBindValue: "value: Name");
            }

            //Display on list
            if (Type==Serialization.SalesInvoice||Type==Serialization.InventoryItem||Type==Serialization.Customer||Type==Serialization.SalesQuote||Type==Serialization.SalesOrder||Type==Serialization.PurchaseOrder||Type==Serialization.Employee||Type==Serialization.Payslip||Type==Serialization.InventoryWriteOff||Type==Serialization.FixedAsset||Type==Serialization.Supplier||Type==Serialization.ExpenseClaim) {
                using (Div(@class: "form-group")) {
                    using (Label(@class: "checkbox", style: "margin-bottom: 0px; min-height: none")) {
                        InputCheckbox(style: "margin-top: 2px", dataBindValue: "checked: DisplayOnList");
                        Write(Strings.ShowCustomFieldAsColumn);
                    }
                }
            }

            //Display on view
            if (Type==Serialization.SalesInvoice||Type==Serialization.SalesQuote||Type==Serialization.PurchaseOrder||Type==Serialization.Customer||Type==Serialization.WithholdingTaxReceipt||Type==Serialization.Employee||Type==Serialization.Payslip) {
                using (Div(@class: "form-group")) {
                    using (Label(@class: "checkbox", style: "margin-bottom: 0px; min-height: none")) {
                        InputCheckbox(style: "margin-top: 2px", dataBindValue: "checked: DisplayOnView");
                        Write(Strings.ShowCustomFieldOnView);
                    }
                }
            }

            //Style
            using (Div(@class: "form-group")) {
                using (Label())
                    Write(Strings.Type);
                using (Div(@class: "controls"))
                using (var style=Select(dataBindValue: "select2value: FieldType")) {
                    // Option values are the enum names. The visibility expressions below compare
                    // FieldType() against the same interpolated names, so the two must stay
                    // identical.
                    Option(value: $"{CustomFieldStyle.SingleText}", name: Strings.SingleLineText);
                    Option(value: $"{CustomFieldStyle.MultiText}", name: Strings.ParagraphText);
                    Option(value: $"{CustomFieldStyle.DropdownList}", name: Strings.DropdownList);
                }
            }

            //Dropdown options
            using (Div(@class: "form-group", dataBindValue: $"visible: (FieldType() == '{CustomFieldStyle.DropdownList}')")) {
                using (Label())
                    Write(Strings.OptionsForDropdownList);
                using (Div(@class: "controls"))
                    Textarea(@class: "form-control input-sm", style: "height: 100px; width: 250px", placeholder: Strings.OneOptionPerLine, dataBindValue: "value: DropdownValues");
            }

            //Field size
            using (Div(@class: "form-group", dataBindValue: $"visible: (FieldType() == '{CustomFieldStyle.SingleText}' || FieldType() == '{CustomFieldStyle.MultiText}')")) {
                using (Label())
                    Write("Size");
                using (Div(@class: "controls"))
                using (var style=Select(dataBindValue: "select2value: FieldSize")) {
                    Option(value: $"{CustomFieldSize.Small}", name: Strings.Small);
                    Option(value: $"{CustomFieldSize.Medium}", name: Strings.Medium);
                    Option(value: $"{CustomFieldSize.Large}", name: Strings.Large);
                }
            }

            //Add CSS
            using (Style()) {
                Write($".makeSingleText{CustomFieldSize.Small} {{ width: 100px }}");
                Write($".makeSingleText{CustomFieldSize.Medium} {{ width: 300px }}");
                Write($".makeSingleText{CustomFieldSize.Large} {{ width: 500px }}");
                Write($".makeMultiText{CustomFieldSize.Small} {{ width: 300px }}");
                Write($".makeMultiText{CustomFieldSize.Medium} {{ width: 500px }}");
                Write($".makeMultiText{CustomFieldSize.Large} {{ width: 700px }}");
            }

            //Default Text
            using (Div(@class: "form-group", dataBindValue: $"visible: (FieldType() == '{CustomFieldStyle.SingleText}' || FieldType() == '{CustomFieldStyle.MultiText}')")) {
                using (Label())
                    Write("Default text");

                // Both controls bind to the same DefaultValue, and only the one matching the
                // current FieldType is visible.
                using (Div(@class: "controls", dataBindValue: $"visible: (FieldType() == '{CustomFieldStyle.SingleText}')"))
                    InputText(@class: "form-control input-sm", dataBindValue: "value: DefaultValue, css: 'makeSingleText'+FieldSize()");
                using (Div(@class: "controls", dataBindValue: $"visible: (FieldType() == '{CustomFieldStyle.MultiText}')"))
                    Textarea(@class: "form-control input-sm", style: "height: 100px", dataBindValue: "value: DefaultValue, css: 'makeMultiText'+FieldSize()");
            }
        }
    }
}
