/*
 * Serves the supplier picker on the purchase invoice form as JSON: active suppliers sorted by
 * name, filtered by Term against name or code, ten per Page, each with its key, a display text of
 * "code - name" and a currency code. The supplier's own currency is used when set, otherwise the
 * base currency; with no base currency the code is null.
 */
using Manager;
using Manager.Extensions;
using Manager.Globalization;
using Manager.Model.Master;
using Manager.Query;

using ManagerServer.Extensions;

using System;
using System.Linq;

using Model = Manager.Model;

namespace ManagerServer.HttpHandlers.Businesses.Business.PurchaseInvoices
{
    sealed class PurchaseInvoiceContactAutocomplete : HtmlResource
    {
        public string Term;

        public int Page;

        public override void Get()
        {
            // Return JSON
            Response.ContentType = "text/json";

            var baseCurrency = BaseCurrency.GetBaseCurrency(Objects, FileID.Value);

            var currencyCodes = Manager.Model.Master.Currencies.Values.ToDictionary
            (
                x => x.Key,
                x => x.Code
            );

            // Active suppliers only
            var suppliers = Objects.Get(FileID.Value)
                .OfType<Model.Supplier>()
                .Where(x => !x.Inactive)
                .OrderBy(x => x.Name)
                .ToArray();

            if (!string.IsNullOrWhiteSpace(Term))
            {
                suppliers = suppliers.Where(x => x.Name.Contains(Term, StringComparison.CurrentCultureIgnoreCase) || (x.Code ?? string.Empty).Contains(Term, StringComparison.CurrentCultureIgnoreCase)).ToArray();
            }

            // Paging
            suppliers = suppliers.Skip((Page - 1) * 10).ToArray();

            // Page is one-based: for 25 matches, page 2 skips 10, leaves 15, returns ten and sets
            // more; page 3 leaves 5 and clears more.
            WriteJson(new
            {
                more = suppliers.Length < 10 ? false : true,

                results = suppliers.Take(10).Select(x => new
                {
                    id = x.Key.ToString(),
                    text = (string.IsNullOrWhiteSpace(x.Code) ? string.Empty : x.Code + " - ") + x.Name,
                    currency = baseCurrency == null ? null : currencyCodes[x.Currency ?? baseCurrency.Value]
                }).ToArray()
            });
        }
    }
}
