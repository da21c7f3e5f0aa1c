/*
 * Serves one page of JSON autocomplete results for cash accounts in the current file, sorted by
 * name and filtered by a case-insensitive substring match on Term; each result carries the key,
 * the name and a currency code.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ManagerServer.Extensions;
using Manager.Model;
using Manager.Model.Master;
using Manager.Query;
using HttpFramework;

namespace ManagerServer.HttpHandlers.Special
{
    /// <summary>
    /// Autocomplete handler for cash accounts.
    /// </summary>
    internal sealed class CashAccountAutocomplete : HtmlResource
    {
        public string Term;
        public int Page;

        public override void Get()
        {
            this.Response.ContentType = "text/json";

            var baseCurrency = Manager.Query.BaseCurrency.GetBaseCurrency(this.Objects, this.FileID.Value);
            var currencies = Manager.Model.Master.Currencies.Values.ToDictionary(x => x.Key, x => x.Code);

            IEnumerable<CashAccount> query = from x in this.Objects.Get(this.FileID.Value).OfType<CashAccount>() orderby x.Name select x;

            // A null, empty or whitespace Term skips the filter, so every cash account is listed.
            if (!string.IsNullOrWhiteSpace(this.Term))
                query = query.Where(x => x.Name.Contains(this.Term, StringComparison.CurrentCultureIgnoreCase));

            var queryArray = query.ToArray();
            // Page 3 with 25 matches skips 20 and leaves 5, so more is false; a page of 0 or below
            // gives a negative skip, which Skip treats as none.
            queryArray = queryArray.Skip((this.Page - 1) * 10).ToArray();

            this.WriteJson(new
            {
                more = queryArray.Length >= 10,

                results = queryArray.Take(10)
                    .Select(x => new
                    {
                        id = x.Key.ToString(),
                        text = x.Name,
                        additional = (baseCurrency == null) ? null : currencies[x.Currency ?? baseCurrency.Value],
                    }).ToArray(),
            });
        }
    }
}
