/*
 * For a business with a start date set, turns each negative customer or supplier starting balance
 * into an invoice dated the day before that start date, then zeroes the balance. Customers get
 * sales invoices and suppliers get purchase invoices, each with a single line for the positive
 * amount. The invoice and the zeroed record are both saved through Objects.Put, so a second run
 * finds no negative balances to convert.
 */
using System.Linq;
using System;
using Manager;
using Manager.Model;
using ManagerServer.Extensions;
using Manager.Query;
using Manager.Globalization;
using HttpFramework;
using HttpFramework.Html;

namespace ManagerServer.HttpHandlers.Businesses.Business.Internal
{
    sealed class ConvertCreditsToInvoices : HtmlResource
    {
        public override void Get()
        {
            // The start date is read once, and every invoice created below is dated from it.
            var start = Manager.Query.StartDate.GetStartDate(Objects, FileID.Value);
            // Nothing is converted without a real start date; with DateTime.MinValue, the
            // AddDays(-1) below would throw ArgumentOutOfRangeException.
            if (start.HasValue && start.Value > DateTime.MinValue)
            {
                // Only negative balances are converted, and positive or unset balances are left as
                // they are.
                foreach (var customer in Objects.Get(FileID.Value).OfType<Customer>().Where(x => x.HasStartingBalance && x.StartingBalance < 0))
                {
                    Objects.Put(FileID.Value, new SalesInvoice
                    {
                        Key = Guid.NewGuid(),
                        To = customer.Key,
                        BillingAddress = customer.BillingAddress,
                        AmountsIncludeTax = true,
                        InvoiceSummary = Strings.StartingBalance,
                        IssueDate = start.Value.AddDays(-1),
                        Lines = new[]
                        {
                            new TransactionLine
                            {
                                // The sign is flipped so the invoice line is positive, e.g. a
                                // starting balance of -250 becomes a line of 250.
                                Amount = customer.StartingBalance * -1,
                            },
                        },
                    });
                    // Zeroing and saving the customer keeps the amount from being counted both as
                    // a balance and as an invoice.
                    customer.StartingBalance = 0;
                    Objects.Put(FileID.Value, customer);
                }

                // Same as the customer loop, but the purchase invoice carries its text in
                // Description and has no billing address.
                foreach (var supplier in Objects.Get(FileID.Value).OfType<Supplier>().Where(x => x.HasStartingBalance && x.StartingBalance < 0))
                {
                    Objects.Put(FileID.Value, new PurchaseInvoice
                    {
                        Key = Guid.NewGuid(),
                        From = supplier.Key,
                        AmountsIncludeTax = true,
                        IssueDate = start.Value.AddDays(-1),
                        Description = Strings.StartingBalance,
                        Lines = new[]
                        {
                            new TransactionLine
                            {
                                Amount = supplier.StartingBalance * -1,
                            },
                        },
                    });
                    supplier.StartingBalance = 0;
                    Objects.Put(FileID.Value, supplier);
                }
            }
        }
    }


}
