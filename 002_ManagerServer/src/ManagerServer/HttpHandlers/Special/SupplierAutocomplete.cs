/*
 * Serves active suppliers of the current file as a JSON autocomplete page. They are sorted by name
 * and, when Term is not blank, narrowed to names containing it regardless of case.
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
	internal sealed class SupplierAutocomplete : HtmlResource {

		public string Term;
		public int Page;

		override public void Get () {
			Response.ContentType = "text/json";
			var baseCurrency = Manager.Query.BaseCurrency.GetBaseCurrency (Objects, FileID.Value);
			var currencies = Manager.Model.Master.Currencies.Values.ToDictionary (x => x.Key, x => x.Code);
			var items = Objects.Get (FileID.Value).OfType<Supplier> ().Where (x => !x.Inactive).OrderBy (x => x.Name).ToArray ();
			if (!string.IsNullOrWhiteSpace (Term)) {
				items = items.Where (x => x.Name.Contains (Term, StringComparison.CurrentCultureIgnoreCase)).ToArray ();
			}
			items = items.Skip ((Page - 1) * 10).ToArray ();
			// Currency is the supplier's own code, falling back to the base currency's code, and
			// is null when the file has no base currency. more is set when ten or more remain
			// after paging.
			WriteJson (new {
				more = items.Length >= 10,
				results = items.Take (10).Select (x => new {
					id = x.Key.ToString (),
					text = x.Name,
					currency = (baseCurrency.HasValue) ? currencies [x.Currency ?? baseCurrency.Value] : null
				}).ToArray ()
			});
		}
	}
}
