/*
 * Answers autocomplete requests with currencies whose "code - name" label contains Term, ignoring
 * case, as JSON pages of ten.
 */
using System;
using System.Linq;
using Manager.Model.Master;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business
{
    sealed class CurrencyAutocomplete : HtmlResource
    {
        public string Term;
        public int Page;

        public override void Get()
        {
            base.Response.ContentType = "text/json";
            var options = Currencies.Values.Select(x => new { Key = x.Key, Code = x.Code, Name = x.Code + " - " + x.Name }).ToArray();

            if (!string.IsNullOrWhiteSpace(this.Term))
                options = options.Where(x => x.Name.Contains(this.Term, StringComparison.CurrentCultureIgnoreCase)).ToArray();

            // Page is 1-based: with 25 matches, Page 3 skips 20 and leaves 5, so more is false and
            // five results are sent.
            options = options.Skip((this.Page - 1) * 10).ToArray();

            WriteJson(new
            {
                more = options.Length >= 10,
                results = options.Take(10).Select(x => new
                {
                    id = x.Key.ToString(),
                    text = x.Name,
                    currency = x.Code
                }).ToArray()
            });
        }
    }
}
