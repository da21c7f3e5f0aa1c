/*
 * Serves the JSON for the sales-invoice picker, drawing on every sales invoice in the file. Each
 * invoice becomes an id and a label built from the SalesInvoice string, " #" and its Reference.
 * Labels are filtered by Term case-insensitively and returned ten per page with a more flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagerServer.Extensions;
using Manager.Globalization;
using Manager.Model;

namespace ManagerServer.HttpHandlers.Businesses.Business.BillableExpenses
{
    internal sealed class BillableExpenseSalesInvoiceAutocomplete : HtmlResource
    {
        public string Term;
        public int Page;

        public override void Get()
        {
            Response.ContentType = "text/json";

            List<Tuple<Guid, string>> results = new();

            results.AddRange
            (
                Objects!
                    .Get(FileID.Value)
                    .OfType<SalesInvoice>()
                    .Select(x => new Tuple<Guid, string>(x.Key, Strings.SalesInvoice + " #" + x.Reference))
            );

            if (!string.IsNullOrWhiteSpace(this.Term))
            {
                results = results.Where(x => x.Item2.Contains(this.Term!, StringComparison.CurrentCultureIgnoreCase)).ToList();
            }

            // Page is 1-based: Page 2 skips 10 and Page 1 skips none.
            results = results.Skip((this.Page - 1) * 10).ToList();

            // The flag is true when at least 10 items remain after skipping. With exactly 10 left
            // it still says true, and the next page comes back empty.
            Write("{ \"more\": " + (results.Count < 10 ? "false" : "true") + ", \"results\": [");
            Write(string.Join
            (
                ", ", results
                    .Take(10)
                    .Select(x => "{ \"id\": \"" + x.Item1.ToString() + "\", \"text\": " + x.Item2.EncodeJsString() + " }")
                    .ToArray()
            ));

            Write("]}");
        }
    }
}
