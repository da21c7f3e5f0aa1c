/*
 * Builds the amortization history table for one intangible asset. It lists that asset's
 * IntangibleAssetAmortization records with date, description, optional tracking code and amount in
 * the file's base currency. A starting balance row is appended when the file has a start date and
 * the asset carries a starting balance. Each row's Edit opens the form for the underlying record,
 * and the title button opens a blank amortization form bound to this asset.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.IntangibleAssets
{
    using Manager;
    using Manager.Globalization;
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using Manager.Model;
    
    internal sealed class IntangibleAssetAccumulatedAmortizationTransactions : Table2
    {
        /// <summary>
        /// Key of the asset whose amortization is shown; every row is filtered by it.
        /// </summary>
        public Guid IntangibleAsset;
        
        protected override string GetTitle() { return Strings.IntangibleAssetsAmortization; }
        
        /// <summary>
        /// The new-entry form is given the asset key so a new record starts attached to it, and the
        /// referrer so it can return here.
        /// </summary>
        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[]
            {
                new TitleButton
                {
                    Name = Strings.NewAmortizationEntry,
                    HttpHandler = new IntangibleAssetAmortizationForm
                    {
                        FileID = FileID,
                        IntangibleAsset = IntangibleAsset,
                        Referrer = ToReferrer()
                    }
                }
            };
        }
        
        /// <summary>
        /// Four columns: date, description, an optional tracking code column and an amount column
        /// flagged with Sum.
        /// </summary>
        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column
                {
                    Name = Strings.Date,
                    Type = typeof(DateTime)
                },
                new Column
                {
                    Name = Strings.Description,
                    Type = typeof(string)
                },
                new Column
                {
                    Name = Strings.TrackingCode,
                    Type = typeof(int),
                    IsOptional = true
                },
                new Column
                {
                    Name = Strings.Amount,
                    Type = typeof(decimal),
                    Sum = true
                }
            };
        }
        protected override Row[] GetRows()
        {
            // Every amount is shown in the file's base currency.
            var baseCurrency = Manager.Query.BaseCurrency.GetBaseCurrency(Objects, FileID.Value);
            
            // Tracking codes are indexed by key so each row can resolve its code's name without
            // another scan.
            var trackingCodes = Objects.Get(FileID.Value).OfType<TrackingCode>().ToDictionary(x => x.Key);
            
            var rows = new List<Row>();
            
            // Rows are ordered newest first. For example, entries dated March and January list
            // March, then January.
            foreach(var x in
                Objects.Get(FileID.Value).OfType<IntangibleAssetAmortization>()
                .Where(x => x.IntangibleAsset == IntangibleAsset)
                .OrderByDescending(x => x.Date)
                .ToArray()
            )
            rows.Add(new Row
            {
                Edit = new IntangibleAssetAmortizationForm
                {
                    FileID = FileID,
                    Key = x.Key
                },
                Cells = new[]
                {
                    new Cell
                    {
                        Value = x.Date
                    },
                    new Cell
                    {
                        Value = x.Description
                    },
                    new Cell
                    {
                        Value = x.TrackingCode.HasValue && trackingCodes.ContainsKey(x.TrackingCode.Value) ? trackingCodes[x.TrackingCode.Value].Name : null
                    },
                    new Cell
                    {
                        Value = new CurrencyAmount(x.Amount, baseCurrency)
                    }
                }
            });
            
            {
                // The starting balance row is added after the dated rows, so it appears last,
                // dated at the file's start date.
                var startDate = Manager.Query.StartDate.GetStartDate(Objects, FileID.Value);
                
                if(startDate.HasValue)
                {
                    // Only an asset with this key that has HasStartingBalance set qualifies;
                    // otherwise no starting balance row is added.
                    var ia = Objects.Get(FileID.Value).OfType<IntangibleAsset>().SingleOrDefault(x => x.Key == IntangibleAsset && x.HasStartingBalance);
                    
                    if(ia != null)
                    rows.Add(new Row
                    {
                        Edit = new IntangibleAssetForm
                        {
                            FileID = FileID,
                            Key = ia.Key
                        },
                        Cells = new[]
                        {
                            new Cell
                            {
                                Value = startDate.Value
                            },
                            new Cell
                            {
                                Value = Strings.StartingBalance
                            },
                            new Cell
                            {
                                Value = null
                            },
                            new Cell
                            {
                                Value = new CurrencyAmount(ia.StartingBalanceAccumulatedAmortization, baseCurrency)
                            }
                        }
                    });
                }
            }
            
            return rows.ToArray();
        }
    }
}
