/*
 * Lists general ledger transactions whose Tax equals the given TaxCode, newest first. They are
 * drawn from all of the file's transactions on the accrual basis.
 */
using Manager;
using Manager.Model.Enums;
using Manager.Query;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.TaxCodes
{
	sealed class TaxCodeTransactions : TransactionViewer
	{
		public Guid TaxCode;

		protected override Transaction[] GetTransactions()
		{
			return GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual)
				.Where(x => x.Tax == TaxCode).OrderByDescending(x => x.Date).ToArray();
		}
	}
}
