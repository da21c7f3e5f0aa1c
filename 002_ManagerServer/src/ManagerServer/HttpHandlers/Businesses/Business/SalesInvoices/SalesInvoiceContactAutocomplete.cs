/*
 * JSON endpoint behind the customer picker on the sales invoice form. It takes active customers in
 * name order, filters them by a search term, pages them ten at a time, and returns each one with a
 * display text and currency code. The currency becomes the invoice lines' currency through the
 * form's "To().currency" expression.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices
{
    using System;
    using System.Linq;
    using Manager.Model;

    // The active customers for a sales invoice's customer picker (select2: more, results of id, text and currency).
    sealed class SalesInvoiceContactAutocomplete : HtmlResource
    {
        /// <summary>
        /// Search text matched against customer name or code; blank or whitespace means no
        /// filtering.
        /// </summary>
        public string Term;

        /// <summary>
        /// One-based page number; zero or negative values are treated as the first page.
        /// </summary>
        public int Page;

        public override void Get()
        {
            Response.ContentType = "text/json";

            var baseCurrency = Manager.Query.BaseCurrency.GetBaseCurrency(Objects, FileID.Value);
            var currencyCodes = Manager.Model.Master.Currencies.Values.ToDictionary(x => x.Key, x => x.Code);

            // Inactive customers are left out, so they cannot be picked for a new invoice.
            var customers = Objects.Get(FileID.Value).OfType<Customer>().Where(x => !x.Inactive).OrderBy(x => x.Name).ToArray();

            if (!string.IsNullOrWhiteSpace(Term))
            {
                // Case-insensitive under the current culture; a customer matches on either name or
                // code, and a null name or code matches nothing.
                customers = customers.Where(x => (x.Name ?? string.Empty).Contains(Term, StringComparison.CurrentCultureIgnoreCase) || (x.Code ?? string.Empty).Contains(Term, StringComparison.CurrentCultureIgnoreCase)).ToArray();
            }

            // Drops the earlier pages. For example, Page 3 skips 20 customers.
            customers = customers.Skip(Math.Max(Page - 1, 0) * 10).ToArray();

            // "more" is true when over ten customers remain after skipping, which tells the picker
            // another page exists. Only the first ten are returned.
            WriteJson(new
            {
                more = customers.Length > 10,
                results = customers.Take(10).Select(x => new
                {
                    id = x.Key.ToString(),
                    text = (string.IsNullOrWhiteSpace(x.Code) ? string.Empty : x.Code + " - ") + x.Name,
                    currency = baseCurrency == null ? null : currencyCodes[x.Currency ?? baseCurrency.Value]
                }).ToArray()
            });
        }
    }
}
