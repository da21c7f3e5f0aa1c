/*
 * Suggests the next sales invoice number: one more than the largest number found in the existing
 * references, or 1 when no reference yields a number.
 */
using Manager.Model;
using System;
using System.Linq;

namespace ManagerServer.Extensions
{
	public static class SalesInvoiceReference
	{
		public static long GetNextSalesInvoiceReferenceNumber(this HttpHandler httpHandler)
		{

			var fileID = httpHandler.FileID.Value;

			var invoices = httpHandler.Objects.Get(fileID).OfType<SalesInvoice>().Where(x => !string.IsNullOrWhiteSpace(x.Reference)).Select(x => x.Reference).ToArray();

			long maxReference = 1;

			foreach (var invoice in invoices)
			{
				if (!string.IsNullOrWhiteSpace(invoice))
				{
					// Digits are pulled from anywhere in the reference, so "INV-0042" gives 42 and
					// the result becomes 43. Values too large for a long fail to parse and are
					// skipped.
					var invoiceNumber = String.Join("", invoice.ToCharArray().Where(x => Char.IsDigit(x)));

					if (!string.IsNullOrWhiteSpace(invoiceNumber))
					{
						long aux = 0;

                        if (long.TryParse(invoiceNumber, out aux) && aux >= maxReference)
                        {
							maxReference = aux + 1;
						}
					}
				}
			}

			return maxReference;
		}
	}
}
