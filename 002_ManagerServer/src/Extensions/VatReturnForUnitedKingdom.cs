/*
 * Fills the boxes of a United Kingdom VAT return from the tax audit for a period, after dropping
 * entries posted to the tax liability account. Each stored box sums one measure over entries whose
 * tax code is in a fixed set. G3 and G5 are derived on read from the stored boxes.
 */
using System;
using System.Linq;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using Manager.Globalization;

namespace ManagerServer.Extensions
{
    public static class VatReturnForUnitedKingdom
    {
        internal static VatReturnForUnitedKingdom.Model GetVatReturnForUnitedKingdom(this HttpHandler httpHandler, DateTime from, DateTime to, AccountingBasis accountingBasis)
        {
            var ret = new Model();

			// Where is deferred, so each Sum below filters the audit result again.
			var items = httpHandler.GetTaxAudit(from, to, accountingBasis).Where(x => x.AccountID != ChartOfAccounts.TaxLiability);
            
			#region VAT due in this period on sales and other outputs

				ret.G1 += items.Where(x => x.TaxCodeID == Manager.Model.TaxCodes.UnitedKingdom_VAT_20).Sum(x => x.TaxCollected);
				ret.G1 += items.Where(x => x.TaxCodeID == Manager.Model.TaxCodes.UnitedKingdom_VAT_05).Sum(x => x.TaxCollected);
            
			#endregion


			#region VAT reclaimed in this period on purchases and other inputs

				ret.G4 += items.Where(x => x.TaxCodeID == Manager.Model.TaxCodes.UnitedKingdom_VAT_20).Sum(x => x.TaxPaid);
				ret.G4 += items.Where(x => x.TaxCodeID == Manager.Model.TaxCodes.UnitedKingdom_VAT_05).Sum(x => x.TaxPaid);
				// Import codes contribute their TaxAmount rather than TaxPaid.
				ret.G4 += items.Where(x => x.TaxCodeID == Manager.Model.TaxCodes.UnitedKingdom_VAT_05_ON_IMPORTS).Sum(x => x.TaxAmount);
				ret.G4 += items.Where(x => x.TaxCodeID == Manager.Model.TaxCodes.UnitedKingdom_VAT_20_ON_IMPORTS).Sum(x => x.TaxAmount);
            
			#endregion


			#region Total value of certain sales and all other outputs excluding any VAT.

			    // Zero-rated and exempt codes count toward net sales and net purchases, even
			    // though they add nothing to G1 or G4.
			    ret.G6 = items.Where(x => x.TaxCodeID == Manager.Model.TaxCodes.UnitedKingdom_VAT_20 ||
			                              x.TaxCodeID == Manager.Model.TaxCodes.UnitedKingdom_VAT_05 ||
			                              x.TaxCodeID == Manager.Model.TaxCodes.UnitedKingdom_VAT_00 ||
			                              x.TaxCodeID == Manager.Model.TaxCodes.UnitedKingdom_VAT_Exempt)
			                        .Sum(x => x.NetSales);

			#endregion

			#region Total value of certain purchases and all other inputs excluding any VAT.

		        ret.G7 = items.Where(x => x.TaxCodeID == Manager.Model.TaxCodes.UnitedKingdom_VAT_20 ||
		                                  x.TaxCodeID == Manager.Model.TaxCodes.UnitedKingdom_VAT_05 ||
		                                  x.TaxCodeID == Manager.Model.TaxCodes.UnitedKingdom_VAT_00 ||
		                                  x.TaxCodeID == Manager.Model.TaxCodes.UnitedKingdom_VAT_Exempt)
		                            .Sum(x => x.NetPurchases);

		        // Import net values are rebuilt from the tax alone by multiplying by the inverse
		        // of the rate named in the code. Tax of 40 under the 20% import code gives 200,
		        // and tax of 10 under the 5% import code gives 200.
		        ret.G7 +=
		            items.Where(x => x.TaxCodeID == Manager.Model.TaxCodes.UnitedKingdom_VAT_20_ON_IMPORTS).Sum(x => x.TaxAmount)*
		            5;

		        ret.G7 +=
		            items.Where(x => x.TaxCodeID == Manager.Model.TaxCodes.UnitedKingdom_VAT_05_ON_IMPORTS).Sum(x => x.TaxAmount)*
		            20;

            #endregion

			return ret;
        }

		internal sealed class Model
		{
			public decimal G1;
			public decimal G2;

			/// <summary>
			/// Derived on each read: with G1 100, G2 0 and G4 30, G3 is 100 and G5 is 70.
			/// </summary>
			public decimal G3 { get { return this.G1 + this.G2; } }

			public decimal G4;

			public decimal G5 { get { return this.G3 - this.G4; } }

			public decimal G6;

			public decimal G7;
		}
    }
}
