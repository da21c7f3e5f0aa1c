/*
 * Serves active PurchaseInvoiceItem records of the current file as a JSON autocomplete page of
 * ten, sorted by name. Each result carries the values stored on the record: account, tax code and
 * unit price, plus tracking code and inventory item as both key and display name.
 */
using System;
using System.Linq;
using HttpFramework;
using Manager.Model;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Special {
	internal sealed class PurchaseInvoiceItemAutocomplete : HtmlResource {

		public string Term;
		public int Page;

		override public void Get () {
			Response.ContentType = "text/json";

			// Tracking codes and inventory item names are loaded once as lookups so that each
			// result can show the referenced record's name.
			var trackingCodes = Objects.Get (FileID.Value).OfType<TrackingCode> ().ToDictionary (x => x.Key);
			var inventoryItems = Objects.Get (FileID.Value).OfType<InventoryItem> ().ToDictionary (x => x.Key, x => x.Name);
			var items = Objects.Get (FileID.Value).OfType<PurchaseInvoiceItem> ().Where (x => !x.Inactive).OrderBy (x => x.Name).ToArray ();
			if (!string.IsNullOrWhiteSpace (Term)) {
				// Name and description are joined without a separator, so name Bolt with
				// description steel becomes Boltsteel and the term tst matches.
				items = items.Where (x => (x.Name + x.Description).Contains (Term, StringComparison.CurrentCultureIgnoreCase)).ToArray ();
			}
			items = items.Skip ((Page - 1) * 10).ToArray ();
			// Tracking code and inventory item fields are filled only when the reference resolves
			// in this file. A dangling key yields empty strings for both the key and the text.
			WriteJson (new {
				more = items.Length >= 10,
				results = items.Take (10).Select (x => new {
					id = x.Key.ToString (),
					text = x.Name,
					description = x.Description ?? string.Empty,
					accountId = x.AccountID.HasValue ? x.AccountID.Value.ToString () : string.Empty,
					taxCode = x.TaxCode.HasValue ? x.TaxCode.Value.ToString () : string.Empty,
					trackingCodeKey = x.TrackingCode.HasValue && trackingCodes.ContainsKey (x.TrackingCode.Value) ? x.TrackingCode.Value.ToString () : string.Empty,
					trackingCodeText = x.TrackingCode.HasValue && trackingCodes.ContainsKey (x.TrackingCode.Value) ? trackingCodes[x.TrackingCode.Value].Name : string.Empty,
					inventoryItemKey = x.InventoryItem.HasValue && inventoryItems.ContainsKey (x.InventoryItem.Value) ? x.InventoryItem.Value.ToString () : string.Empty,
					inventoryItemText = x.InventoryItem.HasValue && inventoryItems.ContainsKey (x.InventoryItem.Value) ? inventoryItems[x.InventoryItem.Value] : string.Empty,
					unitPrice = x.UnitPrice.HasValue ? x.UnitPrice.Value.ToNumberString () : string.Empty
				}).ToArray ()
			});
		}
	}
}
