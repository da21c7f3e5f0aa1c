/*
 * Lists a file's intangible assets, with the money figures taken from accrual-basis general ledger
 * transactions rather than from the asset records. GetRows groups those transactions by asset
 * once, then for each asset sums the cost account and the accumulated amortization account; book
 * value is their difference. Assets with a disposal date go to the end and show the disposal date
 * in place of a book value. The amortization cell links to that asset's amortization transactions.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.IntangibleAssets
{
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using ManagerServer.Extensions;

    // The Intangible assets tab: each asset with its cost, accumulated amortization and book value, as the fixed
    // assets tab shows depreciation.
    sealed class IntangibleAssets : Table2
    {
        protected override string GetTitle()
        {
            return Strings.IntangibleAssets;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[] { new TitleButton { Name = Strings.NewIntangibleAsset, HttpHandler = new IntangibleAssetForm { FileID = FileID, Referrer = ToReferrer() } } };
        }

        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column { Name = Strings.Code, IsOptional = true },
                new Column { Name = Strings.Name },
                new Column { Name = Strings.Description, IsOptional = true },
                new Column { Name = Strings.PurchaseCost, Type = typeof(decimal) },
                new Column { Name = Strings.AccumulatedAmortization, Type = typeof(decimal) },
                new Column { Name = Strings.BookValue, Type = typeof(decimal), IsBold = true },
            };
        }

        protected override Row[] GetRows()
        {
            var referrer = ToReferrer();
            var currency = this.GetBaseCurrencyGuid();
            // Only transactions tagged with an asset are kept, grouped by asset key; an asset with
            // none gets an empty group, so its sums are 0.
            var transactions = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual)
                .Where(x => x.IntangibleAsset.HasValue)
                .ToLookup(x => x.IntangibleAsset.Value);

            // false sorts before true, so assets that are disposed and have a disposal date come
            // last, then the rest order by Code and Name.
            return Objects.Get(FileID.Value).OfType<IntangibleAsset>()
                .OrderBy(x => x.IsDisposed && x.DisposalDate != null)
                .ThenBy(x => x.Code)
                .ThenBy(x => x.Name)
                .Select(asset =>
                {
                    var cost = transactions[asset.Key].Where(x => x.Account == ChartOfAccounts.IntangibleAssets).Sum(x => x.BaseAmount);
                    // The account's sum is negated for display: a sum of -2,500 shows as 2,500,
                    // and with a cost of 10,000 the book value is 10,000 - 2,500 = 7,500.
                    var amortization = transactions[asset.Key].Where(x => x.Account == ChartOfAccounts.IntangibleAssetsAccumulatedAmortization).Sum(x => x.BaseAmount) * -1;
                    return new Row
                    {
                        Edit = new IntangibleAssetForm { FileID = FileID, Key = asset.Key, Referrer = referrer },
                        Cells = new[]
                        {
                            new Cell { Value = asset.Code },
                            new Cell { Value = asset.Name },
                            new Cell { Value = asset.Description },
                            new Cell { Value = new CurrencyAmount(cost, currency) },
                            new Cell { Value = new CurrencyAmount(amortization, currency), HttpHandler = new IntangibleAssetAccumulatedAmortizationTransactions { FileID = FileID, IntangibleAsset = asset.Key } },
                            new Cell { Value = asset.IsDisposed && asset.DisposalDate != null ? string.Format(Strings.DisposedOnXxx, asset.DisposalDate.ToLocalShortDisplayString()) : (object)new CurrencyAmount(cost - amortization, currency) },
                        }
                    };
                })
                .ToArray();
        }
    }
}
