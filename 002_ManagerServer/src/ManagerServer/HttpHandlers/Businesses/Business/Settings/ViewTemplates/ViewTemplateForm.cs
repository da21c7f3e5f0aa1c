/*
 * Builds the page for creating or editing an invoice view template. PreGet seeds new templates
 * with a default layout. InnerGet then renders a Name box, an Ace code editor that reads and
 * writes the view model's Markup, and a Preview button with a sales-invoice picker. Preview sends
 * the chosen invoice key and the current markup to SalesInvoiceAjaxView and shows the returned
 * HTML in a modal. The element ids used by the inline scripts and their emit order have to stay in
 * step.
 */
using System.Web;
using Manager.Globalization;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.ViewTemplates
{
    internal sealed class ViewTemplateForm : Form<global::Manager.Model.ViewTemplate>
    {
        protected override string Text
        {
            get
            {
                return "View Template";
            }
        }

        /// <summary>
        /// Called with the record before the form renders. Only a record without a Key, meaning a
        /// new template, gets seeded markup, so an existing template keeps its stored Markup.
        /// </summary>
        protected override void PreGet(global::Manager.Model.ViewTemplate o)
        {
            // The seed is a full invoice layout written with Liquid-style tags. It has the
            // business logo and details, the customer and billing address, dates and references,
            // and a line-item table. The totals depend on amounts_include_tax: when true, tax
            // components follow the total; otherwise a subtotal (only if there are tax components)
            // and the components come before rounding and the total.
            if (!Key.HasValue)
                o.Markup = "<table style=\"width: 100%\">\n    <thead>\n        <tr>\n            <td style=\"font-size: 36px; font-weight: bold; vertical-align: top; line-height: 36px\">INVOICE</td>\n            <td style=\"text-align: right\">{% if business.logo != empty %}<img src=\"{{ business.logo }}\" style=\"max-width: 300px; max-height: 150px\">{% endif %}</td>\n        </tr>\n        <tr>\n            <td colspan=\"2\" style=\"padding: 20px 0px\">\n                <table style=\"width: 100%\">\n                    <tr>\n                        <td style=\"vertical-align: top; font-weight: bold; width: 1px; white-space: nowrap; padding-right: 10px\">\n                            To\n                        </td>\n                        <td style=\"vertical-align: top\">\n                            <div>{{ customer.name }}</div>\n                            <div>{{ billing_address | newline_to_br }}</div>\n                            <div>{{ customer.identifier }}</div>\n                        </td>\n                        <td style=\"vertical-align: top; width: 100px; padding-right: 20px; vertical-align: top; text-align: right\">\n                            <div style=\"font-weight: bold\">Issue date</div>\n                            <div>{{ issue_date | date_to_string }}</div>\n                            {% if due_date != null %}\n                            <div style=\"font-weight: bold; margin-top: 10px\">Due date</div>\n                            <div>{{ due_date | date_to_string }}</div>\n                            {% endif %}\n                            <div style=\"font-weight: bold; margin-top: 10px; white-space: nowrap\">Invoice number</div>\n                            <div>{{ reference }}</div>\n                            {% if sales_quote != empty %}\n                            <div style=\"font-weight: bold; margin-top: 10px; white-space: nowrap\">Sales quote</div>\n                            <div>{{ sales_quote }}</div>\n                            {% endif %}\n                            {% if purchase_order != empty %}\n                            <div style=\"font-weight: bold; margin-top: 10px; white-space: nowrap\">Purchase order</div>\n                            <div>{{ purchase_order }}</div>\n                            {% endif %}\n                        </td>\n                        <td style=\"vertical-align: top; width: 100px; border-left: 1px solid #000; padding-left: 20px; vertical-align: top\">\n                            <div style=\"font-weight: bold; white-space: nowrap\">{{ business.name }}</div>\n                            <div style=\"white-space: nowrap\">{{ business.contact_information | newline_to_br }}</div>\n                            <div style=\"white-space: nowrap\">{{ business.identifier }}</div>\n                        </td>\n                    </tr>\n                </table>\n            </td>\n        </tr>\n    </thead>\n    <tbody>\n        <tr>\n            <td colspan=\"2\">\n                <div style=\"font-weight: bold; padding-bottom: 20px; font-size: 14px\">{{ summary }}</div>\n                <table style=\"width: 100%\">\n                    <tr>\n                        <th style=\"border: 1px solid #000; padding: 5px 10px\">Item</th>\n                        <th style=\"border: 1px solid #000; padding: 5px 10px\">Description</th>\n                        <th style=\"width: 40px; border: 1px solid #000; padding: 5px 10px; text-align: center\">Qty</th>\n                        <th style=\"width: 80px; border: 1px solid #000; padding: 5px 10px; text-align: center\">Unit price</th>\n                        <th style=\"width: 60px; border: 1px solid #000; padding: 5px 10px; text-align: center\">Discount</th>\n                        <th style=\"width: 100px; border: 1px solid #000; padding: 5px 10px; text-align: center\">Amount</th>\n                    </tr>\n                    {% for line in lines %}\n                    <tr>\n                        <td style=\"border: 1px solid #000; padding: 5px 10px; border-bottom: none; border-top: none; vertical-align: top\">{{ line.item.name }}</td>\n                        <td style=\"border: 1px solid #000; padding: 5px 10px; border-bottom: none; border-top: none\">{{ line.description | newline_to_br }}</td>\n                        <td style=\"border: 1px solid #000; padding: 5px 10px; border-bottom: none; border-top: none; text-align: center; vertical-align: top\">{{ line.qty }}</td>\n                        <td style=\"border: 1px solid #000; padding: 5px 10px; border-bottom: none; border-top: none; text-align: right; vertical-align: top\">{{ line.unit_price | money_without_currency }}</td>\n                        <td style=\"border: 1px solid #000; padding: 5px 10px; border-bottom: none; border-top: none; text-align: center; vertical-align: top\">{{ line.discount }}</td>\n                        <td style=\"border: 1px solid #000; padding: 5px 10px; text-align: right; border-bottom: none; border-top: none; vertical-align: top; white-space: nowrap\">{{ line.total | money_without_currency }}</td>\n                    </tr>\n                    {% endfor %}\n                    <tr>\n                        <td style=\"border: 1px solid #000; padding: 5px 10px; border-top: none\">&nbsp;</td>\n                        <td style=\"border: 1px solid #000; padding: 5px 10px; border-top: none\">&nbsp;</td>\n                        <td style=\"border: 1px solid #000; padding: 5px 10px; border-top: none\">&nbsp;</td>\n                        <td style=\"border: 1px solid #000; padding: 5px 10px; border-top: none\">&nbsp;</td>\n                        <td style=\"border: 1px solid #000; padding: 5px 10px; border-top: none\">&nbsp;</td>\n                        <td style=\"border: 1px solid #000; padding: 5px 10px; border-top: none\">&nbsp;</td>\n                    </tr>\n\n                  {% if amounts_include_tax %}\n                    {% if rounding != 0 %}\n                    <tr>\n                        <td colspan=\"5\" style=\"text-align: right; padding: 5px 10px\">Round off</td>\n                        <td style=\"border: 1px solid #000; text-align: right; padding: 5px 10px; white-space: nowrap\">{{ rounding | money }}</td>\n                    </tr>\n                    {% endif %}\n                    <tr>\n                        <td colspan=\"5\"  style=\"text-align: right; padding: 5px 10px; font-weight: bold\">Total</td>\n                        <td style=\"border: 1px solid #000; text-align: right; padding: 5px 10px; font-weight: bold; white-space: nowrap\">{{ total | money }}</td>\n                    </tr>\n                    {% for tax_component in tax_components %}\n                    <tr>\n                        <td colspan=\"5\"  style=\"text-align: right; padding: 5px 10px\">{{ tax_component.code }}</td>\n                        <td style=\"border: 1px solid #000; text-align: right; padding: 5px 10px; white-space: nowrap\">{{ tax_component.amount | money }}</td>\n                    </tr>\n                  {% endfor %}\n                  {% else %}\n                    {% assign tax_components_count = tax_components | size %}\n                    {% if tax_components_count > 0 %}\n                    <tr>\n                      <td colspan=\"5\" style=\"text-align: right; padding: 5px 10px; font-weight: bold\">Subtotal</td>\n                      <td style=\"border: 1px solid #000; text-align: right; padding: 5px 10px; font-weight: bold; white-space: nowrap\">{{ subtotal | money }}</td>\n                    </tr>\n                    {% endif %}\n                    {% for tax_component in tax_components %}\n                    <tr>\n                        <td colspan=\"5\"  style=\"text-align: right; padding: 5px 10px\">{{ tax_component.code }}</td>\n                        <td style=\"border: 1px solid #000; text-align: right; padding: 5px 10px; white-space: nowrap\">{{ tax_component.amount | money }}</td>\n                    </tr>\n                    {% endfor %}\n                    {% if rounding != 0 %}\n                    <tr>\n                        <td colspan=\"5\"  style=\"text-align: right; padding: 5px 10px\">Round off</td>\n                        <td style=\"border: 1px solid #000; text-align: right; padding: 5px 10px; white-space: nowrap\">{{ rounding | money }}</td>\n                    </tr>\n                    {% endif %}\n                    <tr>\n                        <td colspan=\"5\"  style=\"text-align: right; padding: 5px 10px; font-weight: bold\">Total</td>\n                        <td style=\"border: 1px solid #000; text-align: right; padding: 5px 10px; font-weight: bold; white-space: nowrap\">{{ total | money }}</td>\n                    </tr>\n                    {% endif %}\n                </table>\n                <div>{{ notes }}</div> \n            </td>\n        </tr>\n    </tbody>\n</table>";
        }

        /// <summary>
        /// Emits elements in the order the scripts depend on: name row and preview controls, editor
        /// container, ace.js, editor set-up, preview modal, then the ready handler. Both URLs in
        /// the last script read FileID.Value, which throws if FileID is unset.
        /// </summary>
        protected override void InnerGet()
        {
            using (Table())
            {
                using (Tr())
                {
                    using (var cell = Td(style: "padding: 0px"))
                    {
                        using (Div(@class: "form-group"))
                        {
                            using (Label())
                                Write(Strings.Name);

                            InputText(@class: "form-control input-sm", style: "width: 300px", dataBindValue: "value: Name");
                        }
                    }
                    // A width of 1px with nowrap shrinks this cell to its contents, so the name
                    // cell takes the remaining width.
                    using (var cell = Td(style: "padding: 0px; width: 1px; white-space: nowrap; vertical-align: top"))
                    {
                        // The hidden input with id salesInvoice becomes a select2 autocomplete in
                        // the last script. Its selected value is the Key posted when previewing.
                        InputHidden("salesInvoice");
                        // The non-breaking space keeps a gap between the picker and the button.
                        Write("&nbsp;");
                        // Setting type to button stops it acting as a submit button. Its click
                        // handler is attached in the last script by the id previewButton.
                        using (Button("previewButton", @class: "btn btn-default btn-sm", type: "button"))
                            Write("Preview");
                    }
                }
            }
            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write("Markup");

                // The empty pre is the element Ace turns into the editor, so its id must match
                // ace.edit('editor'). The fixed 500px height gives the editor its size.
                using (Pre("editor", style: "width: 100%; height: 500px; font-family: Monaco,Menlo,'Ubuntu Mono',Consolas,source-code-pro,monospace"))
                {
                }
            }

            // ace.js has to load before the next script, because that script calls ace.edit.
            Script("resources/ace/ace.js");

            using (Script())
            {
                Write("var editor = ace.edit('editor');");
                // Turns off Ace's background worker, which would otherwise run checks for the
                // chosen mode.
                Write("editor.getSession().setUseWorker(false);");
                // HTML mode gives highlighting for the markup; the Liquid tags are treated as
                // plain text.
                Write("editor.getSession().setMode('ace/mode/html');");
                // Loads the view model's markup into the editor. The -1 argument moves the cursor
                // to the start instead of leaving the whole text selected.
                Write("editor.setValue(viewModel.Markup(), -1);");
                // Edits reach viewModel.Markup only when the editor loses focus. Until then, the
                // view model holds the text from the last blur.
                Write("editor.on('blur', function(e) { viewModel.Markup(editor.getValue()); });");

                // Runs only in the Desktop edition, and only where window.clipboardData exists.
                // After a copy in the editor, the copied value is written to clipboardData 100 ms
                // later.
                if (Application.Edition == global::ManagerServer.Edition.Desktop)
                    Write(@"
if (window.clipboardData) {
    editor.on('copy', function(e) { setTimeout(function(){ window.clipboardData.setData('Text', e); }, 100); });
};");
            }

            // In the preview dialog, the loader image stays visible while the request runs, and
            // modalContent receives the rendered HTML.
            using (Div(id: "previewModal", @class: "modal"))
            using (Div(@class: "modal-dialog", style: "width: 800px"))
            using (Div(@class: "modal-content"))
            using (Div(@class: "modal-body", style: "font-size: 12px; padding: 30px"))
            {
                using (Div(id: "modalLoader", style: "text-align: center"))
                    Img("resources/ajax-loader.gif");

                using (Div(id: "modalContent"))
                {
                }
            }

            // Runs on document ready, so #salesInvoice, the button and the modal already exist.
            // Localized strings pass through EncodeJsString to become JS string literals. The
            // picker sends the typed term and page number to the SalesInvoiceAutocomplete URL and
            // reads results plus a more flag for paging. Clicking Preview shows the loader, POSTs
            // the picked key (empty after allowClear) with the current markup, and swaps in the
            // response on success.
            using (Script())
                Write(@"$(function() {
                    $('#salesInvoice').select2({
                        allowClear: true,
                        width: '300px',
                        placeholder: " + Strings.SalesInvoice.EncodeJsString() + @",
                        formatNoMatches: function() { return " + Strings.NoMatchesFound.EncodeJsString() + @"; },
                        formatSearching: function() { return " + Strings.Searching.EncodeJsString() + @"; },
                        ajax:
                        {
                            url: '" + new Special.SalesInvoiceAutocomplete { FileID = FileID.Value }.ToUrl() + @"',
                            dataType: 'json',
                            width: 'copy',
                            data: function (term, page) { return { Term: term, Page: page } },
                            results: function(data, page) { return { results: data['results'], more: data['more'] } }
                        }
                    });
                    $('#previewButton').click(function() {
                        $('#modalContent').hide();
                        $('#modalLoader').show();
                        $('#previewModal').modal('show');
                        $.ajax({
                            type: 'POST',
                            url: '" + new SalesInvoiceAjaxView { FileID = FileID.Value }.ToUrl() + @"',
                            data: {
                                Key: $('#salesInvoice').select2('val'),
                                Markup: viewModel.Markup()
                            },
                            success: function(data) {
                                $('#modalContent').html(data);
                                $('#modalLoader').hide();
                                $('#modalContent').show();
                            }
                        });
                    });
                });");
        }
    }
}
