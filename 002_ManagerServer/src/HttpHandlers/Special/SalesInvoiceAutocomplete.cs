/*
 * Serves JSON autocomplete results for sales invoices. It labels each invoice with its reference
 * and its customer's name, filters the labels by Term, and returns one 10-item page selected by
 * the 1-based Page. Each result also carries the customer's currency code when the file has a base
 * currency.
 */
using ManagerServer.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManagerServer.HttpHandlers.Special
{
	internal sealed class SalesInvoiceAutocomplete : HtmlResource
	{
		public string Term;
		public int Page;

        public override void Get()
        {
            Response.ContentType = "text/json";

            System.Guid? baseCurrency = Manager.Query.BaseCurrency.GetBaseCurrency(Objects, FileID.Value);
            Dictionary<System.Guid, string> currencies = Manager.Model.Master.Currencies.Values.ToDictionary(x => x.Key, x => x.Code);

            Dictionary<System.Guid, Manager.Model.Customer> customers = Objects.Get(FileID.Value).OfType<Manager.Model.Customer>().ToDictionary(x => x.Key);
            // The customer name is appended only when To refers to a known customer; otherwise the
            // label is just the invoice text and reference.
            var xs = Objects.Get(FileID.Value).OfType<Manager.Model.SalesInvoice>().Select(x => new { Key = x.Key, Customer = x.To, Name = Manager.Globalization.Strings.SalesInvoice + " #" + x.Reference + (x.To.HasValue && customers.ContainsKey(x.To.Value) ? " (" + customers[x.To.Value].Name + ")" : "") }).ToArray();

            if (!string.IsNullOrWhiteSpace(Term))
                xs = xs.Where(x => x.Name.Contains(Term, StringComparison.CurrentCultureIgnoreCase)).ToArray();

            // For 25 matches, Page 2 skips 10 and leaves 15, so 10 are returned with more true;
            // Page 3 leaves 5 and more is false.
            xs = xs.Skip((Page - 1) * 10).ToArray();

            WriteJson(new
            {
                more = xs.Length >= 10,
                results = xs.Take(10).Select(x => new
                {
                    id = x.Key.ToString(),
                    text = x.Name,
                    Currency = baseCurrency.HasValue && x.Customer.HasValue && customers.ContainsKey(x.Customer.Value) && customers[x.Customer.Value].Currency.HasValue ? currencies[customers[x.Customer.Value].Currency.Value] : (string)null
                }).ToArray()
            });
        }
	}
}
