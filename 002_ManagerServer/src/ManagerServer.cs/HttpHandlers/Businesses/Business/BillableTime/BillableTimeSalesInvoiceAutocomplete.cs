/*
 * Returns one page of sales invoices as JSON autocomplete results: each sales invoice from
 * Objects.Get for FileID is labelled with its reference, optionally filtered by Term, then paged
 * in tens.
 */
using Manager.Globalization;
using Manager.Model;
using ManagerServer.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.BillableTime
{
    internal sealed class BillableTimeSalesInvoiceAutocomplete : HtmlResource
    {
        public string Term;
        public int Page;

        public override void Get()
        {
            Response.ContentType = "text/json";
            var list = new List<Tuple<Guid, string>>();
            list.AddRange(Objects.Get(FileID.Value).OfType<SalesInvoice>().Select(x => new Tuple<Guid, string>(x.Key, Strings.SalesInvoice + " #" + x.Reference)));
            if (!string.IsNullOrWhiteSpace(Term))
            {
                // The filter matches against the whole label, so the term can also hit the
                // localized prefix, not just the reference.
                list = list.Where(x => x.Item2.Contains(Term, StringComparison.CurrentCultureIgnoreCase)).ToList();
            }
            // Page is 1-based, so page 3 skips 20 entries.
            list = list.Skip((Page - 1) * 10).ToList();
            // "more" is true whenever at least ten entries remain from this page's start.
            Write("{ \"more\": " + (list.Count < 10 ? "false" : "true") + ", \"results\": [");
            Write(string.Join(", ", list.Take(10).Select(x => "{ \"id\": \"" + x.Item1.ToString() + "\", \"text\": " + x.Item2.EncodeJsString() + " }").ToArray()));
            Write("]}");
        }
    }
}
