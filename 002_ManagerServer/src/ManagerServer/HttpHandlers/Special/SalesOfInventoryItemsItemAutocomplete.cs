/*
 * Serves sellable entries of the current file as one JSON autocomplete page: active inventory
 * items plus inventory kits, merged into a single list. The list is sorted by label, filtered by
 * Term and paged ten at a time, and each entry carries its sale price and tax code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HttpFramework;
using Manager.Model;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Special {

	internal sealed class SalesOfInventoryItemsItemAutocomplete : HtmlResource {

		public sealed class Item {
			public Guid Key;
			public string Description;
			public string Name;
			public decimal? UnitPrice;
			public Guid? TaxCode;
		}

		public string Term;
		public int Page;

		override public void Get () {
			Response.ContentType = "text/json";

			var items = new List<Item> ();
			// Item labels lead with the code and are trimmed, so an empty or null code leaves just
			// the name.
			items.AddRange (Objects.Get (FileID.Value).OfType<InventoryItem> ().Where (x => !x.Inactive).Select (x => new Item {
				Key = x.Key,
				Description = x.Description,
				Name = (x.Code + " " + x.Name).Trim (),
				UnitPrice = x.SalePrice,
				TaxCode = x.TaxCode
			}));
			// Kits are added with no inactive check and are labelled by name alone. After sorting
			// they interleave with items by label text.
			items.AddRange (Objects.Get (FileID.Value).OfType<InventoryKit> ().Select (x => new Item {
				Key = x.Key,
				Description = x.Description,
				Name = x.Name.Trim (),
				UnitPrice = x.SalePrice,
				TaxCode = x.TaxCode
			}));

			var list = items.OrderBy (x => x.Name).ToArray ();
			if (!string.IsNullOrWhiteSpace (Term)) {
				list = list.Where (x => (x.Name + x.Description).Contains (Term, StringComparison.CurrentCultureIgnoreCase)).ToArray ();
			}
			list = list.Skip ((Page - 1) * 10).ToArray ();
			WriteJson (new {
				more = list.Length >= 10,
				results = list.Take (10).Select (x => new {
					id = x.Key.ToString (),
					text = x.Name,
					description = x.Description ?? "",
					unitPrice = x.UnitPrice.HasValue ? x.UnitPrice.Value.ToNumberString () : "",
					taxCode = x.TaxCode.HasValue ? x.TaxCode.Value.ToString () : ""
				}).ToArray ()
			});
		}
	}
}
