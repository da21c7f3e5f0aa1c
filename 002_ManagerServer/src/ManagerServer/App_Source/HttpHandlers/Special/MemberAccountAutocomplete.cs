/*
 * Serves one page of JSON autocomplete results for member accounts, which are the capital
 * subaccounts of the current file. They are sorted by name, narrowed by Term and paged ten at a
 * time with key and name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ManagerServer.Extensions;
using Manager.Model;
using HttpFramework;

namespace ManagerServer.HttpHandlers.Special
{
    /// <summary>
    /// Autocomplete handler for member accounts.
    /// </summary>
    internal sealed class MemberAccountAutocomplete : HtmlResource
    {
        public string Term;
        public int Page;

        public override void Get()
        {
            this.Response.ContentType = "text/json";

            // FileID must hold a value; reading Value on an empty nullable throws
            // InvalidOperationException.
            IEnumerable<CapitalSubaccount> query = from x in this.Objects.Get(this.FileID.Value).OfType<CapitalSubaccount>() orderby x.Name select x;

            if (!string.IsNullOrWhiteSpace(this.Term))
                query = query.Where(x => x.Name.Contains(this.Term, StringComparison.CurrentCultureIgnoreCase));

            var queryArray = query.ToArray();
            // Skipping works on the full matched array, so more reflects what remains from this
            // page onward.
            queryArray = queryArray.Skip((this.Page - 1) * 10).ToArray();

            this.WriteJson(new
            {
                more = queryArray.Length >= 10,

                results = queryArray.Take(10)
                    .Select(x => new
                    {
                        id = x.Key.ToString(),
                        text = x.Name
                    }).ToArray(),
            });
        }
    }
}
