/*
 * Supplies the purchase transactions behind one tax code's row of the tax summary. It recomputes
 * the summary for From, To and AccountingBasis and returns the Purchases of the item whose TaxCode
 * matches.
 */
using ManagerServer.Extensions;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.TaxSummary
{
    internal sealed class TaxSummaryPurchaseTransactions : TransactionViewer
    {
        public System.DateTime From;
        public System.DateTime To;
        public Manager.Model.Enums.AccountingBasis AccountingBasis;
        public System.Guid TaxCode;

        protected override Manager.Query.Transaction[] GetTransactions()
        {
            var taxSummaries = ManagerServer.Extensions.TaxSummary.GetTaxSummary(this, this.From, this.To, this.AccountingBasis);

            var item = taxSummaries.SingleOrDefault(x => x.TaxCode == this.TaxCode);
            // No matching tax code gives an empty array.
            return item == null ? new Manager.Query.Transaction[] { } : item.Purchases;
        }
    }
}
