/*
 * Lists the accrual-basis general-ledger transactions that post to the fixed-assets account for
 * the asset in the FixedAsset field. Transactions of the FixedAssetDepreciation type are excluded.
 */
using System;
using System.Linq;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;

namespace ManagerServer.HttpHandlers.Businesses.Business.FixedAssets
{
    sealed class FixedAssetTransactions : TransactionViewer
    {
        public Guid FixedAsset;

        protected override Transaction[] GetTransactions()
        {
            return Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, Manager.Model.Enums.AccountingBasis.Accrual).Where(x => x.Account == ChartOfAccounts.FixedAssets && x.FixedAsset == FixedAsset && x.Type != TransactionType.FixedAssetDepreciation).ToArray();
        }
    }
}
