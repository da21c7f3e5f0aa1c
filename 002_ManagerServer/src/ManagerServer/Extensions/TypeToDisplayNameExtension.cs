/*
 * Turns a model type into a localized display name, falling back to the type's own short name when
 * no localized string is mapped to it.
 */
namespace ManagerServer.Extensions
{
    using Manager.Model;

    using System;

    /// <summary>
    /// Internal class, so ToDisplayName can be called as an extension only within this assembly.
    /// </summary>
    static class TypeToDisplayNameExtension
    {
        /// <summary>
        /// Compares by exact type equality, so a subclass of a listed type falls through to
        /// type.Name. Sixteen types map to Strings entries. A null type fails every check and then
        /// throws at type.Name.
        /// </summary>
        internal static string ToDisplayName(this Type type)
        {
            if (type == typeof(Customer))
                return Manager.Globalization.Strings.Customer;
            if (type == typeof(Supplier))
                return Manager.Globalization.Strings.Supplier;
            if (type == typeof(CreditNote))
                return Manager.Globalization.Strings.CreditNote;
            if (type == typeof(SalesInvoice))
                return Manager.Globalization.Strings.SalesInvoice;
            if (type == typeof(SalesQuote))
                return Manager.Globalization.Strings.SalesQuote;
            if (type == typeof(DeliveryNote))
                return Manager.Globalization.Strings.DeliveryNote;
            if (type == typeof(JournalEntry))
                return Manager.Globalization.Strings.Journal_entry;
            if (type == typeof(InventoryItem))
                return Manager.Globalization.Strings.InventoryItem;
            if (type == typeof(FixedAsset))
                return Manager.Globalization.Strings.FixedAsset;
            if (type == typeof(ExpenseClaim))
                return Manager.Globalization.Strings.ExpenseClaim;
            if (type == typeof(PurchaseInvoice))
                return Manager.Globalization.Strings.PurchaseInvoice;
            if (type == typeof(PurchaseOrder))
                return Manager.Globalization.Strings.PurchaseOrder;
            if (type == typeof(SalesInvoiceItem))
                return Manager.Globalization.Strings.SalesInvoiceItem;
            if (type == typeof(PurchaseInvoiceItem))
                return Manager.Globalization.Strings.PurchaseInvoiceItem;
            if (type == typeof(Employee))
                return Manager.Globalization.Strings.Employee;
            if (type == typeof(GeneralLedgerAccount))
                return Manager.Globalization.Strings.GeneralLedgerAccount;
            // Name leaves out the namespace, so a type named Foo yields "Foo". A generic type
            // yields its metadata name with a backtick and arity, such as "List`1".
            return type.Name;
        }
    }
}
