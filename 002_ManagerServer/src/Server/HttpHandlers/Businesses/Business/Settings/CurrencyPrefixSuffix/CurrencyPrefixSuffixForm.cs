/*
 * Renders the update-only form for text shown before and after currency amounts. Inputs bound to
 * Prefix and Suffix sit on either side of a sample amount, and a hint below suggests the current
 * culture's currency symbol.
 */
using ManagerServer.Extensions;
using Manager.Query;
using System;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.CurrencyPrefixSuffix
{
    sealed class CurrencyPrefixSuffixForm : Form<Manager.Model.CurrencyPrefixSuffix>
    {
        protected override bool IsUpdateOnly => true;

        protected override string Text => "Currency Prefix / Suffix";

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write("Currency symbol");
                }

                using (Table())
                {
                    using (Tr())
                    {
                        using (Td())
                        {
                            using (Div(@class: "input-group"))
                            {
                                InputText(@class: "form-control input-sm", style: "text-align: center; width: 60px", dataBindValue: "value: Prefix");

                                // The fixed sample amount between the two boxes previews where the
                                // prefix and suffix will sit.
                                using (Span(@class: "input-group-addon")) Write(1234.56m.ToCurrencyString(null, true));

                                InputText(@class: "form-control input-sm", style: "text-align: center; width: 60px", dataBindValue: "value: Suffix");
                            }
                        }
                    }
                }

                string symbol = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
                // If the current culture's symbol is empty or whitespace, "$" is used in the hint
                // instead.
                if (string.IsNullOrWhiteSpace(symbol)) symbol = "$";

                using (Span(@class: "help-block"))
                {
                    // The symbol is wrapped in bold markup so it stands out within the hint
                    // sentence.
                    Write(string.Format("Enter currency symbol prefix and/or suffix such as {0} if required to be shown on invoices", "<b>" + symbol + "</b>"));
                }
            }
        }
    }
}
