/*
 * A single general ledger posting: its account, amounts, tax flags and the subsidiary keys it is
 * booked against.
 */
namespace Manager.Query
{
    using System;

    public sealed class Transaction
    {
        /// <summary>
        /// The document's key, stamped by DocumentLines.Complete onto each transaction the document
        /// produces.
        /// </summary>
        public Guid? Key;
        public DateTime Date;
        public TransactionType Type;
        public Guid Account;
        public string Description;
        public string Reference;
        public string Contact;
        public string EquityDescription;

        /// <summary>
        /// Signed, in the transaction currency: DocumentLines gives debits a positive amount and
        /// credits a negative one.
        /// </summary>
        public decimal TransactionAmount;
        /// <summary>
        /// Complete fills this from the document only where it is still null, so a bank or cash
        /// posting keeps its account's currency.
        /// </summary>
        public Guid? TransactionCurrency;
        public decimal AccountAmount;
        public Guid? AccountCurrency;
        public decimal? ProposedAccountAmount;
        public decimal BaseAmount;
        public decimal BaseTaxAmount;
        public decimal[] TransactionTaxAmounts;
        public decimal? Qty;

        public Guid? Tax;
        public Guid? TaxComponent;
        public bool IsTaxTransaction;
        public bool IsCashTransaction;
        public bool IsOpeningBalance;
        public bool IsAutomaticEntry;

        public Guid? Customer;
        public Guid? Supplier;
        public Guid? Employee;
        public Guid? SalesInvoice;
        public Guid? PurchaseInvoice;
        public Guid? BankAccount;
        public Guid? CashAccount;
        public Guid? FixedAsset;
        public Guid? IntangibleAsset;
        public Guid? InventoryItem;
        // on the cost of a kit's part: the kit that was sold
        public Guid? InventoryKit;
        public Guid? Item;
        public Guid? TrackingCode;
        public Guid? Member;
        public Guid? MemberAccount;
        public Guid? ExpenseClaimPayer;
        public Guid? Disbursement;
    }
}
