using ManagerServer.Extensions;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.TaxSummary
{
    // The sales of one tax code in the period of a tax summary, as TaxSummaryPurchaseTransactions lists its purchases.
    internal sealed class TaxSummarySalesTransactions : TransactionViewer
    {
        public System.DateTime From;
        public System.DateTime To;
        public Manager.Model.Enums.AccountingBasis AccountingBasis;
        public System.Guid TaxCode;

        protected override Manager.Query.Transaction[] GetTransactions()
        {
            var taxSummaries = ManagerServer.Extensions.TaxSummary.GetTaxSummary(this, this.From, this.To, this.AccountingBasis);

            var item = taxSummaries.SingleOrDefault(x => x.TaxCode == this.TaxCode);
            return item == null ? new Manager.Query.Transaction[] { } : item.Sales;
        }
    }
}
