/*
 * Maps a ledger transaction to the page that edits or shows its source, and to a localized label
 * for its kind. GetUrl and GetViewUrl both turn the transaction's type into a model type name
 * through GetDocument, append Form or View, and hand that class name to GetHandler. GetHandler
 * looks the name up in a table of handler types built once from this assembly, creates the type
 * and binds the business file, the key and an optional referrer to it. A missing document name,
 * key or handler class gives null, so callers must allow for no link.
 */
namespace ManagerServer.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Query;

    // The pages of the document behind a ledger transaction, and the name of its kind.
    // A page is found by its class name among the handlers of the build (as HttpFramework routes ~/kebab-case-name to
    // it); while the document's page is not in the build there is no page and the methods return null.
    public static class TransactionExtensions
    {
        /// <summary>
        /// Built once, when the class is first used. It holds every concrete type in this assembly
        /// that is assignable to HttpHandlers.HttpHandler, has a parameterless constructor and
        /// lives in a namespace starting with ManagerServer.HttpHandlers, keyed by its simple class
        /// name. Classes sharing a name in different namespaces are grouped first so ToDictionary
        /// cannot throw, and only the first one GetTypes returns is kept. The constructor filter is
        /// what lets GetHandler use Activator.CreateInstance.
        /// </summary>
        static readonly Dictionary<string, Type> handlers = typeof(TransactionExtensions).Assembly.GetTypes()
            .Where(x => typeof(HttpHandlers.HttpHandler).IsAssignableFrom(x) && !x.IsAbstract && x.GetConstructor(Type.EmptyTypes) != null)
            .Where(x => x.Namespace != null && x.Namespace.StartsWith("ManagerServer.HttpHandlers", StringComparison.Ordinal))
            .GroupBy(x => x.Name)
            .ToDictionary(x => x.Key, x => x.First());

        // the form that edits the document (or the account, asset, contact... whose starting balance it is)
        public static HttpHandlers.HttpHandler GetUrl(this Transaction transaction, Guid file, Guid referrer)
        {
            var document = GetDocument(transaction);
            // The lookup is abandoned before any handler is sought, because the form is bound by
            // the transaction's key.
            if (document == null || transaction.Key == null)
                return null;

            // Example: an AccountsReceivableOpeningBalance with key k looks up SalesInvoiceForm
            // and binds FileID, Key = k and Referrer.
            return GetHandler(document + "Form", file, transaction.Key.Value, referrer);
        }

        // the printable view of the document, where it has one
        public static HttpHandlers.HttpHandler GetViewUrl(this Transaction transaction, Guid file)
        {
            // GetDocument returns null for late payment fees, so they open the sales invoice they
            // were charged on, bound by that invoice's key rather than the transaction's.
            if (transaction.Type == TransactionType.LatePaymentFees && transaction.SalesInvoice != null)
                return GetHandler("SalesInvoiceView", file, transaction.SalesInvoice.Value, null);

            // Currency gains and losses open the foreign exchange report at the transaction's
            // date; these report handlers are built directly, not looked up by name.
            if (transaction.Type == TransactionType.ExchangeGainLoss || transaction.Type == TransactionType.ExchangeGainLossAccountAdjustment)
                return new HttpHandlers.Businesses.Business.Reports.ChangesInForeignExchangeRates.ChangesInForeignExchangeRates { FileID = file, Date = transaction.Date };

            // Only the supplier side is handled here. An AutomaticCustomerCreditAllocation falls
            // through to GetDocument, which returns null for it, so it gets no view.
            if (transaction.Type == TransactionType.AutomaticSupplierCreditAllocation && transaction.Supplier != null)
                return new HttpHandlers.Businesses.Business.Reports.AutomaticCreditAllocations.AutomaticSupplierCreditAllocation { FileID = file, Supplier = transaction.Supplier.Value, Date = transaction.Date };

            // Opening balances other than receivable and payable ones stop here with null,
            // although GetUrl still reaches their form. Receivable and payable ones go on to the
            // invoice view.
            if (transaction.IsOpeningBalance && transaction.Type != TransactionType.AccountsReceivableOpeningBalance && transaction.Type != TransactionType.AccountsPayableOpeningBalance)
                return null;

            var document = GetDocument(transaction);
            if (document == null || transaction.Key == null)
                return null;

            // Example: a Payslip looks up PayslipView. No referrer is passed, so the view's
            // Referrer is left unbound.
            return GetHandler(document + "View", file, transaction.Key.Value, null);
        }

        /// <summary>
        /// Several types share one label: cash-basis invoices share theirs with the accrual
        /// invoices, and all six automatic credit allocation kinds share one. Types without a case,
        /// such as the opening-balance kinds that GetDocument names, get the opening balance label.
        /// </summary>
        public static string GetTypeDisplayName(this Transaction transaction)
        {
            switch (transaction.Type)
            {
                case TransactionType.JournalEntry:
                    return Strings.Journal_entry;
                case TransactionType.Receipt:
                    return Strings.Receipt;
                case TransactionType.Payment:
                    return Strings.Payment;
                case TransactionType.Transfer:
                    return Strings.TransferMoney;
                case TransactionType.ExpenseClaim:
                    return Strings.ExpenseClaim;
                case TransactionType.SalesInvoice:
                case TransactionType.CashBasisSalesInvoice:
                    return Strings.SalesInvoice;
                case TransactionType.CreditNote:
                    return Strings.CreditNote;
                case TransactionType.PurchaseInvoice:
                case TransactionType.CashBasisPurchaseInvoice:
                    return Strings.PurchaseInvoice;
                case TransactionType.DebitNote:
                    return Strings.DebitNote;
                case TransactionType.BillableTimeEntry:
                case TransactionType.BillableTimeAdjustment:
                    return Strings.BillableTime;
                case TransactionType.FixedAssetDepreciation:
                    return Strings.FixedAssetDepreciation;
                case TransactionType.IntangibleAssetAmortization:
                    return Strings.IntangibleAssetAmortization;
                case TransactionType.FixedAssetDisposal:
                    return Strings.FixedAssetDisposal;
                case TransactionType.IntangibleAssetDisposal:
                    return Strings.Disposals;
                case TransactionType.Payslip:
                    return Strings.Payslip;
                case TransactionType.ProductionOrder:
                    return Strings.ProductionOrder;
                case TransactionType.WithholdingTaxReceipt:
                    return Strings.WithholdingTax;
                case TransactionType.InventoryWriteOff:
                    return Strings.InventoryWriteOff;
                case TransactionType.DisbursementWriteOff:
                    return Strings.WriteOff;
                case TransactionType.ExchangeGainLoss:
                case TransactionType.ExchangeGainLossAccountAdjustment:
                    return Strings.CurrencyGainsLosses;
                case TransactionType.AutomaticCustomerCreditAllocation:
                case TransactionType.AutomaticSupplierCreditAllocation:
                case TransactionType.AutomaticSalesInvoiceOverpaymentAllocation:
                case TransactionType.AutomaticPurchaseInvoiceOverpaymentAllocation:
                case TransactionType.AutomaticSalesInvoiceCreditAllocation:
                case TransactionType.AutomaticPurchaseInvoiceCreditAllocation:
                    return Strings.AutomaticPaymentUsingAvailableCredit;
                case TransactionType.LatePaymentFees:
                    return Strings.LatePaymentFees;
                default:
                    // the starting balances
                    return Strings.Opening_balance;
            }
        }

        // the model type of the object whose key the transaction carries: its pages are <type>Form and <type>View
        static string GetDocument(Transaction transaction)
        {
            switch (transaction.Type)
            {
                case TransactionType.JournalEntry:
                case TransactionType.Receipt:
                case TransactionType.Payment:
                case TransactionType.Transfer:
                case TransactionType.ExpenseClaim:
                case TransactionType.SalesInvoice:
                case TransactionType.CreditNote:
                case TransactionType.PurchaseInvoice:
                case TransactionType.DebitNote:
                case TransactionType.FixedAssetDepreciation:
                case TransactionType.IntangibleAssetAmortization:
                case TransactionType.Payslip:
                case TransactionType.ProductionOrder:
                case TransactionType.WithholdingTaxReceipt:
                case TransactionType.InventoryWriteOff:
                case TransactionType.BillableTimeEntry:
                    // For these types the enum member's own name is the model type. Renaming a
                    // member therefore changes which Form and View classes are found; for example,
                    // Payslip gives PayslipForm and PayslipView.
                    return transaction.Type.ToString();
                case TransactionType.AccountsReceivableOpeningBalance:
                case TransactionType.BillableTimeAdjustment:
                    // Receivable opening balances and billable time adjustments open on the sales
                    // invoice pages, just as payable opening balances open on the purchase invoice
                    // pages.
                    return "SalesInvoice";
                case TransactionType.AccountsPayableOpeningBalance:
                    return "PurchaseInvoice";
                case TransactionType.GeneralLedgerAccountOpeningBalance:
                    return "GeneralLedgerAccount";
                case TransactionType.ControlAccountOpeningBalance:
                    return "ControlAccount";
                case TransactionType.BankAccountOpeningBalance:
                    return "BankAccount";
                case TransactionType.CashAccountOpeningBalance:
                    return "CashAccount";
                case TransactionType.InventoryItemOpeningBalance:
                    return "InventoryItem";
                case TransactionType.FixedAssetOpeningBalance:
                case TransactionType.FixedAssetAccumulatedDepreciationOpeningBalance:
                // Disposals, like the asset's opening balances, point to the asset itself.
                case TransactionType.FixedAssetDisposal:
                    return "FixedAsset";
                case TransactionType.IntangibleAssetOpeningBalance:
                case TransactionType.IntangibleAssetAccumulatedAmortizationOpeningBalance:
                case TransactionType.IntangibleAssetDisposal:
                    return "IntangibleAsset";
                case TransactionType.CapitalAccountOpeningBalance:
                    return "CapitalAccount";
                case TransactionType.CustomerAdvancePaymentsOpeningBalance:
                    return "Customer";
                case TransactionType.SupplierAdvancePaymentsOpeningBalance:
                    return "Supplier";
                case TransactionType.EmployeeOpeningBalance:
                    return "Employee";
                default:
                    // automatic entries, and the cash-basis lines whose key may be of any document paying the invoice
                    return null;
            }
        }

        /// <summary>
        /// Returns null when no handler class has exactly this name. Otherwise each call creates a
        /// new handler and binds FileID and Key to it, plus Referrer only when one is given, all
        /// passed to HttpFramework's binder as Guid strings.
        /// </summary>
        static HttpHandlers.HttpHandler GetHandler(string name, Guid file, Guid key, Guid? referrer)
        {
            Type type;
            if (!handlers.TryGetValue(name, out type))
                return null;

            var handler = (HttpHandlers.HttpHandler)Activator.CreateInstance(type);
            var values = new Dictionary<string, string> { { "FileID", file.ToString() }, { "Key", key.ToString() } };
            if (referrer != null)
                values.Add("Referrer", referrer.Value.ToString());
            HttpFramework.Serialization.Bind(handler, values, "");
            return handler;
        }
    }
}
