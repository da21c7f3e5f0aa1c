namespace ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices
{
    using System;
    using DotLiquid;
    using ManagerServer.Extensions;

    // The filters of sales invoice view templates (DotLiquid): {{ total | money }}, {{ line.total | money_without_currency }},
    // {{ issue_date | date_to_string }}.
    public static class MoneyFilters
    {
        // an amount in the invoice's currency (the template's "currency" variable)
        public static string Money(Context context, object input)
        {
            return input == null ? null : Convert.ToDecimal(input).ToCurrencyString(context["currency"] as Guid?);
        }

        public static string MoneyWithoutCurrency(object input)
        {
            return input == null ? null : Convert.ToDecimal(input).ToCurrencyString(null);
        }

        public static string DateToString(object input)
        {
            return input is DateTime ? ((DateTime)input).ToLocalShortDisplayString() : null;
        }
    }
}
