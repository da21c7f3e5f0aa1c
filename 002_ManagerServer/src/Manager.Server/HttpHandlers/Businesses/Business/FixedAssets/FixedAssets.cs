/*
 * Lists the fixed assets of a file with cost, accumulated depreciation and book value, and offers
 * a button to create one. GetColumns and GetRows must produce matching sequences: three fixed
 * columns, one column per custom field shown on the list, then three amount columns. Both sort the
 * custom fields by Position and then Name, so the cells line up with the headers. Amounts come
 * from accrual-basis general ledger transactions on the two fixed-asset accounts, excluding voids,
 * in base currency. Each row opens FixedAssetForm for editing, and the cost and depreciation cells
 * link to the asset's transactions.
 */
using System;
using System.Linq;
using Manager;
using ManagerServer.Extensions;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;

namespace ManagerServer.HttpHandlers.Businesses.Business.FixedAssets
{
	sealed class FixedAssets : Table2
	{
		#region Methods

		protected override string GetTitle()
		{
			return Strings.FixedAssets;
		}

		protected override TitleButton[] GetPrimaryButtons()
		{
			return new TitleButton[]
			{
				new TitleButton
				{
					// Passing the referrer lets the form return to this list after saving.
					Name = Strings.NewFixedAsset,
					HttpHandler = new FixedAssetForm
					{
						FileID = FileID,
						Referrer = ToReferrer(),
					},
				},
			};
		}

		protected override Table2.Column[] GetColumns()
		{
			var columns = new System.Collections.Generic.List<Column>();

			columns.Add(new Column
			{
				Name = Strings.Code,
				Type = typeof(int),
				IsOptional = true,
			});

			columns.Add(new Column
			{
				Name = Strings.Name
			});

			columns.Add(new Column
			{
				Name = Strings.Description,
				IsOptional = true,
			});

			// Uses the same filter and order as customFields in GetRows; changing one without the
			// other misaligns the cells.
			foreach (var field in Objects.Get(FileID.Value).OfType<global::Manager.Model.CustomField>().Where(x => x.Type == Serialization.FixedAsset && x.DisplayOnList).OrderBy(x => x.Position).ThenBy(x => x.Name))
				columns.Add(new Column
				{
					Name = field.Name,
				});

			columns.Add(new Column
			{
				Name = Strings.PurchaseCost,
				Type = typeof(decimal),
			});

			columns.Add(new Column
			{
				Name = Strings.AccumulatedDepreciation,
				Type = typeof(decimal),
			});

			columns.Add(new Column
			{
				Name = Strings.BookValue,
				IsBold = true,
				Type = typeof(decimal),
			});
			return columns.ToArray();
		}

		protected override Table2.Row[] GetRows()
		{
			var referrer = ToReferrer();

			var currency = this.GetBaseCurrencyGuid();

			// false sorts before true, so assets in use come first and disposed assets with a
			// disposal date come last. An asset flagged disposed but without a date stays in the
			// first group.
			var assets = Objects
				.Get(FileID.Value)
				.OfType<FixedAsset>()
				.OrderBy(x => x.IsDisposed && x.DisposalDate != null)
				.ThenBy(x => x.Code)
				.ThenBy(x => x.Name)
				.ToArray();

			var customFields = Objects
				.Get(FileID.Value)
				.OfType<CustomField>()
				.Where(x => x.Type == Serialization.FixedAsset && x.DisplayOnList)
				.OrderBy(x => x.Position)
				.ThenBy(x => x.Name)
				.ToArray();

			// The Where is lazy, so every later Where or Sum over transactions runs the filter
			// again over the source.
			var transactions = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual)
				.Where(x => x.Account == ChartOfAccounts.FixedAssets || x.Account == ChartOfAccounts.FixedAssetsAccumulatedDepreciation);

			var rows = new Table2.Row[assets.Length];
			for (int i = 0; i < rows.Length; i++)
			{
				var asset = assets[i];

				var assetTransactions = transactions
					.Where(x =>
						x.Account == ChartOfAccounts.FixedAssets && x.FixedAsset == asset.Key && x.Type != Manager.Query.TransactionType.Void);

				// Purchase cost is the sum of non-void base amounts posted to FixedAssets for this
				// asset.
				var firstColumnAmount = assetTransactions.Sum(x => x.BaseAmount);
				// Depreciation amounts are negated so a credit total shows as positive. For
				// example, postings totalling -300 give 300, and with a cost of 1000 the book
				// value becomes 700.
				var secondColumnAmount = transactions.Where(x => x.Account == ChartOfAccounts.FixedAssetsAccumulatedDepreciation && x.FixedAsset == asset.Key && x.Type != Manager.Query.TransactionType.Void).Sum(x => x.BaseAmount) * -1;

				var bookValue = firstColumnAmount - secondColumnAmount;

				rows[i] = new Table2.Row();
				rows[i].Edit = new FixedAssetForm
				{
					FileID = FileID,
					Key = asset.Key,
					Referrer = referrer,
				};

				var cells = new System.Collections.Generic.List<Cell>();

				cells.Add(new Cell
				{
					Value = asset.Code,
				});

				cells.Add(new Cell
				{
					Value = asset.Name,
				});

				cells.Add(new Cell
				{
					Value = asset.Description,
				});

				foreach (var field in customFields)
				{
					var value = string.Empty;

					// A null dictionary or a missing key leaves an empty cell, so each row keeps
					// one cell per custom column.
					if (asset.CustomFields != null && asset.CustomFields.ContainsKey(field.Key))
						value = asset.CustomFields[field.Key];

					cells.Add(new Cell
					{
						Value = value,
					});
				}

				cells.Add(new Cell
				{
					Value = assetTransactions.Any() ? Extensions.DecimalExtensions.ToCurrencyString(assetTransactions.Sum(x => x.BaseAmount), currency, true) : "-",
					HttpHandler = new FixedAssetTransactions
					{
						FixedAsset = asset.Key,
						FileID = FileID,
					},
				});

				cells.Add(new Cell
				{
					Value = new CurrencyAmount(secondColumnAmount, currency),
					HttpHandler = new FixedAssetAccumulatedDepreciationTransactions
					{
						FixedAsset = asset.Key,
						FileID = FileID,
					},
				});

				cells.Add(new Cell
				{
					Value = asset.IsDisposed && asset.DisposalDate != null ? string.Format(Strings.DisposedOnXxx, asset.DisposalDate.ToLocalShortDisplayString()) : bookValue.ToCurrencyString(currency, true),
				});

				rows[i].Cells = cells.ToArray();
			}

			return rows;
		}

		#endregion
	}
}
