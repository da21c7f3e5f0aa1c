/*
 * Returns a JSON array of up to ten name suggestions. The names come from payment payees, receipt
 * payers, and active customers and suppliers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.BankAccounts
{
	sealed class ContactAutocomplete : HtmlResource
	{
		public string query;

		public override void Get()
		{
			Response.ContentType = "application/json";

			var l = new List<string>();
			l.AddRange(Objects.Get(FileID.Value).OfType<Manager.Model.Payment>().Where(x => !string.IsNullOrWhiteSpace(x.Payee)).Select(x => x.Payee));
			l.AddRange(Objects.Get(FileID.Value).OfType<Manager.Model.Receipt>().Where(x => !string.IsNullOrWhiteSpace(x.Payer)).Select(x => x.Payer));
			l.AddRange(Objects.Get(FileID.Value).OfType<Manager.Model.Customer>().Where(x => !x.Inactive).Where(x => !string.IsNullOrWhiteSpace(x.Name)).Select(x => x.Name));
			l.AddRange(Objects.Get(FileID.Value).OfType<Manager.Model.Supplier>().Where(x => !x.Inactive).Where(x => !string.IsNullOrWhiteSpace(x.Name)).Select(x => x.Name));
			// Duplicates are dropped before sorting, so a name used both as a payee and as a
			// customer appears once.
			l = l.Distinct().OrderBy(x => x).ToList();

			// A blank or whitespace-only query skips filtering, which returns the first ten names
			// alphabetically.
			if (!string.IsNullOrWhiteSpace(query))
				l = l.Where(x => x.Contains(query, StringComparison.CurrentCultureIgnoreCase)).ToList();

			Write("[ ");
			// The limit of ten is applied after filtering; an empty list produces "[  ]".
			Write(string.Join(", ", l.Take(10).Select(x => x.EncodeJsString()).ToArray()));
			Write(" ]");
		}
	}
}
