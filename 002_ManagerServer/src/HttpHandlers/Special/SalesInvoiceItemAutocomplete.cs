/*
 * Serves JSON autocomplete results for active sales invoice items, sorted by name and filtered by
 * Term. It returns one 10-item page selected by the 1-based Page. Each result carries the item's
 * defaults so the caller can fill a line: description, discount, account, tax code, and tracking
 * code and inventory item with their display names.
 */
using ManagerServer.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManagerServer.HttpHandlers.Special
{
    internal sealed class SalesInvoiceItemAutocomplete : HtmlResource
    {
        public string Term;
        public int Page;

        public override void Get()
        {
            Response.ContentType = "text/json";

            Dictionary<System.Guid, Manager.Model.TrackingCode> trackingCodes = Objects.Get(FileID.Value).OfType<Manager.Model.TrackingCode>().ToDictionary(x => x.Key);
            Dictionary<System.Guid, string> inventoryItems = Objects.Get(FileID.Value).OfType<Manager.Model.InventoryItem>().ToDictionary(x => x.Key, x => x.Name);
            // Kits share one lookup with inventory items, so InventoryItem can point at either.
            // Dictionary.Add throws if a kit's key equals an existing item key.
            foreach (var x in Objects.Get(FileID.Value).OfType<Manager.Model.InventoryKit>())
            {
                inventoryItems.Add(x.Key, x.Name);
            }
            
            var xs = Objects.Get(FileID.Value).OfType<Manager.Model.SalesInvoiceItem>().Where(x => !x.Inactive).OrderBy(x => x.Name).ToArray();

            // Term is matched case-insensitively against the name and description joined with no
            // separator, and a null description adds nothing.
            if (!string.IsNullOrWhiteSpace(Term))
                xs = xs.Where(x => (x.Name + x.Description).Contains(Term, StringComparison.CurrentCultureIgnoreCase)).ToArray();

			xs = xs.Skip((Page - 1) * 10).ToArray();

            // Tracking code and inventory item ids and names are only filled when the referenced
            // object exists in the file. The account and tax code ids are written whenever set,
            // and missing values become empty strings.
            WriteJson(new
            {
                more = xs.Length >= 10,
                results = xs.Take(10).Select(x => new
                {
                    id = x.Key.ToString(),
                    text = x.Name,
                    Description = x.Description ?? string.Empty,
                    Discount = x.Discount.ToNumberString(),
                    Account = x.AccountID.HasValue ? x.AccountID.Value.ToString() : string.Empty,
                    TaxCode = x.TaxCode.HasValue ? x.TaxCode.Value.ToString() : string.Empty,
                    TrackingCode = x.TrackingCode.HasValue && trackingCodes.ContainsKey(x.TrackingCode.Value) ? x.TrackingCode.Value.ToString() : string.Empty,
                    TrackingCodeName = x.TrackingCode.HasValue && trackingCodes.ContainsKey(x.TrackingCode.Value) ? trackingCodes[x.TrackingCode.Value].Name : string.Empty,
                    InventoryItem = x.InventoryItem.HasValue && inventoryItems.ContainsKey(x.InventoryItem.Value) ? x.InventoryItem.Value.ToString() : string.Empty,
                    InventoryItemName = x.InventoryItem.HasValue && inventoryItems.ContainsKey(x.InventoryItem.Value) ? inventoryItems[x.InventoryItem.Value] : string.Empty,
                    UnitPrice = x.UnitPrice.HasValue ? x.UnitPrice.Value.ToNumberString() : string.Empty
            }).ToArray()
            });
        }
    }
}
