/*
 * Lists the accumulated depreciation entries of one fixed asset as a table with date, description,
 * optional tracking code and a summed amount column. GetRows gathers the file's depreciation
 * records whose FixedAsset matches the FixedAsset field, newest first. It then appends a
 * starting-balance row when the file has a start date and that asset has a starting balance. The
 * same FixedAsset key is handed to the new-entry form, so a record created from here belongs to
 * this asset.
 */
using System;
using System.Linq;
using Manager.Globalization;
using Manager.Model;
using Manager.Query;

namespace ManagerServer.HttpHandlers.Businesses.Business.FixedAssets
{
    sealed class FixedAssetAccumulatedDepreciationTransactions : Table2
    {
        /// <summary>
        /// Key of the asset being shown; it must be set before rows or buttons are built, because
        /// it both filters the records and seeds the new-entry form.
        /// </summary>
        public Guid FixedAsset;

        protected override string GetTitle()
        {
            return Strings.AccumulatedDepreciation;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[]
			{
                new TitleButton
                { 
                    Name = Strings.NewDepreciationEntry,
                    HttpHandler = new FixedAssetDepreciationForm { FileID = FileID, FixedAsset = FixedAsset, Referrer = ToReferrer() }
                }
			};
        }

        protected override Column[] GetColumns()
        {
            return new[]
			{
				new Column { Name = Strings.Date, Type = typeof(DateTime) },
                new Column { Name = Strings.Description, Type = typeof(string) },
                new Column { Name = Strings.TrackingCode, Type = typeof(int), IsOptional = true },
				new Column { Name = Strings.Amount, Type = typeof(decimal), Sum = true },
			};
        }

        protected override Row[] GetRows()
        {
            var currency = Manager.Query.BaseCurrency.GetBaseCurrency(Objects, FileID.Value);
            // Tracking codes are indexed by Key so each row can look up its code's name;
            // ToDictionary throws if two codes share a key.
            var trackingCodes = Objects.Get(FileID.Value).OfType<TrackingCode>().ToDictionary(x => x.Key);
            var rows = new System.Collections.Generic.List<Row>();

            // Rows are sorted newest first. The starting-balance row is added after this loop, so
            // it always appears last whatever its date.
            foreach (var i in Objects.Get(FileID.Value).OfType<FixedAssetDepreciation>().Where(x => x.FixedAsset == FixedAsset).OrderByDescending(x => x.Date).ToArray())
            {
                // A record whose tracking code is unset, or whose code is no longer in the file,
                // gets an empty cell instead of a failed lookup.
                rows.Add(new Row
                {
                    Edit = new FixedAssetDepreciationForm { FileID = FileID, Key = i.Key },
                    Cells = new[]
					{
                        new Cell { Value = i.Date },
                        new Cell { Value = i.Description },
                        new Cell { Value = i.TrackingCode.HasValue && trackingCodes.ContainsKey(i.TrackingCode.Value) ? trackingCodes[i.TrackingCode.Value].Name : null },
                        new Cell { Value = new CurrencyAmount(i.Amount, currency) },
					}
                });
            }

            var startDate = Manager.Query.StartDate.GetStartDate(Objects, FileID.Value);
            if (startDate.HasValue)
            {
                // SingleOrDefault throws if more than one asset has this key. It gives null when
                // the asset has no starting balance, and then no row is added.
                var i = Objects.Get(FileID.Value).OfType<FixedAsset>().SingleOrDefault(x => x.Key == FixedAsset && x.HasStartingBalance);
                if (i != null)
                {
                    // The starting-balance row is dated at the file's start date. Its Edit link
                    // opens the asset form, because the amount is a field of the FixedAsset record
                    // itself.
                    rows.Add(new Row
                    {
                        Edit = new FixedAssetForm { FileID = FileID, Key = i.Key },
                        Cells = new[]
						{
                            new Cell { Value = startDate.Value },
                            new Cell { Value = Strings.StartingBalance },
                            new Cell(),
                            new Cell { Value = new CurrencyAmount(i.StartingBalanceAccumulatedDepreciation, currency) },
						}
                    });
                }
            }

            return rows.ToArray();
        }
    }
}
