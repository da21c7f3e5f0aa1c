/*
 * Serves one page of JSON autocomplete results for intangible assets in the current file, labelled
 * by code and name together, sorted by that label, filtered by Term and paged ten at a time.
 */
using System;
using System.Linq;
using ManagerServer.Extensions;
using Manager.Model;
using Manager.Query;
using HttpFramework;

namespace ManagerServer.HttpHandlers.Special
{
    /// <summary>
    /// Autocomplete handler for Intangible Asset.
    /// </summary>
    internal sealed class IntangibleAssetAutocomplete : HtmlResource
    {
        public string Term;
        public int Page;

        public override void Get()
        {
            this.Response.ContentType = "text/json";

            // Example: code IA2 and name Software give the label IA2 Software, which a search for
            // ia2 finds since matching ignores case; sorting on the label orders coded assets by
            // code first.
            var query = from x in this.Objects.Get(this.FileID.Value).OfType<IntangibleAsset>()
                        let name = (x.Code + " " + x.Name).Trim()
                        orderby name
                        select new { x.Key, Name = name };

            if (!string.IsNullOrWhiteSpace(this.Term))
                query = query.Where(x => x.Name.Contains(this.Term, StringComparison.CurrentCultureIgnoreCase));

            var queryArray = query.ToArray();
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
