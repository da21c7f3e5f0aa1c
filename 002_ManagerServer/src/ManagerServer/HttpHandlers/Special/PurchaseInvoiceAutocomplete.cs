/*
 * Serves purchase invoices of the current file, with no inactive filter, as a JSON autocomplete
 * page of ten. Each label is the localized document name, the reference, and the supplier's name
 * in parentheses when that supplier is found. Labels are sorted in descending order and filtered
 * by Term regardless of case.
 */
using System;
using System.Linq;
using Manager.Model;
using ManagerServer.Extensions;
using HttpFramework;
using Manager.Query;
using Manager.Model.Master;
using Manager.Globalization;

namespace ManagerServer.HttpHandlers.Special {
	internal sealed class PurchaseInvoiceAutocomplete : HtmlResource {

		public string Term;
		public int Page;

		override public void Get () {
			Response.ContentType = "text/json";
			var baseCurrency = Manager.Query.BaseCurrency.GetBaseCurrency (Objects, FileID.Value);
			var currencies = Manager.Model.Master.Currencies.Values.ToDictionary (x => x.Key, x => x.Code);
			// Suppliers are keyed by Key so that each invoice's From can be resolved. A missing or
			// unknown From leaves the name off the label and the currency null.
			var suppliers = Objects.Get (FileID.Value).OfType<Supplier> ().ToDictionary (x => x.Key);
			var items = Objects.Get (FileID.Value).OfType<PurchaseInvoice> ()
				.Select (x => new {
					x.Key,
					Supplier = x.From,
					Text = Strings.PurchaseInvoice + " #" + x.Reference + (x.From.HasValue && suppliers.ContainsKey (x.From.Value) ? " (" + suppliers [x.From.Value].Name + ")" : "")
			}).OrderByDescending (x => x.Text).ToArray ();
			if (!string.IsNullOrWhiteSpace (Term)) {
				items = items.Where (x => x.Text.Contains (Term, StringComparison.CurrentCultureIgnoreCase)).ToArray ();
			}
			items = items.Skip ((Page - 1) * 10).ToArray ();
			// Currency is given only when the file has a base currency and the invoice's supplier
			// is found with its own currency set. Otherwise it is null, even if a base currency
			// exists.
			WriteJson (new {
				more = items.Length >= 10,
				results = items.Take (10).Select (x => new {
					id = x.Key.ToString (),
					text = x.Text,
					currency = (baseCurrency.HasValue && x.Supplier.HasValue && suppliers.ContainsKey (x.Supplier.Value) && suppliers[x.Supplier.Value].Currency.HasValue) ? currencies [suppliers[x.Supplier.Value].Currency ?? baseCurrency.Value] : null
				}).ToArray ()
			});
		}
	}
}
