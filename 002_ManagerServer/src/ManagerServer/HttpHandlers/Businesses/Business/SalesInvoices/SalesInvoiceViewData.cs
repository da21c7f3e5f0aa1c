/*
 * Holds the data that a sales invoice's view templates read, using snake_case names, with nested
 * classes for the customer, the business, the envelope padding, the tax breakdown and the lines.
 * The nested objects and hashes are created along with the class, so code filling it can set a
 * member such as customer.name, or add a custom field, without creating the parent first.
 * tax_components and lines stay null until they are assigned.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices
{
    using System;
    using DotLiquid;

    // What SalesInvoiceView shows of an invoice, named as its view templates (DotLiquid) read it.
    public sealed class SalesInvoiceViewData
    {
        /// <summary>
        /// These are the labels the template prints, one field per label, and they are null until
        /// filled.
        /// </summary>
        public Strings strings = new Strings();
        public DateTime issue_date;
        /// <summary>
        /// Nullable, so an invoice can carry no due date.
        /// </summary>
        public DateTime? due_date;
        public bool overdue;
        public string reference;
        public string purchase_order;
        public string sales_quote;
        public string billing_address;
        public Hash custom_fields = new Hash();
        public Customer customer = new Customer();
        public Business business = new Business();
        public bool has_qty;
        public int distinct_taxes;
        public bool has_discount;
        public bool has_item;
        /// <summary>
        /// This is the breakdown for the whole invoice, while each Line carries a single Tax of the
        /// same shape for that line alone.
        /// </summary>
        public TaxComponent[] tax_components;
        public decimal subtotal;
        public decimal total;
        /// <summary>
        /// Nullable, so having no rate stays distinct from a zero rate.
        /// </summary>
        public decimal? tds_rate;
        public decimal rounding;
        public decimal late_payment_fees;
        public decimal amount_credited;
        public decimal balance_due;
        public string balance_due_in_words;
        public string notes;
        public string terms_and_payment_advice;
        public string summary;
        public bool amounts_include_tax;
        public Guid? currency;
        public string currency_symbol_prefix;
        public string currency_symbol_suffix;
        public string payment_advice_cutaway;
        public Envelope window_faced_envelope = new Envelope();
        public Line[] lines;

        public sealed class Strings
        {
            /// <summary>
            /// The lowercase field names are the keys the templates use, for example
            /// strings.balance_due.
            /// </summary>
            public string invoice, to, description, issue_date, due_date, amount, invoice_number, total, amount_credited, balance_due, overdue, overpaid, paid_in_full, sales_quote, purchase_order, discount, qty, unit_price, tax, item, subtotal;
        }

        public sealed class Customer
        {
            public string name, email, identifier, telephone, fax, code, mobile;
            public Hash custom_fields = new Hash();
        }

        public sealed class Business
        {
            public string name, identifier, contact_information, logo;
        }

        public sealed class Envelope
        {
            public int horizontal_padding, vertical_padding;
        }

        public sealed class TaxComponent
        {
            public string code;
            public decimal amount;
        }

        public sealed class Tax
        {
            public string code;
            public decimal amount;
        }

        public sealed class Item
        {
            public string name;
            public Hash custom_fields = new Hash();
        }

        public sealed class Line
        {
            public string description;
            /// <summary>
            /// Nullable, so a line with no discount can be told apart from a zero discount.
            /// </summary>
            public decimal? discount;
            public decimal qty;
            public decimal unit_price;
            public decimal total;
            public Tax tax = new Tax();
            public Item item = new Item();
            public string unit_name;
        }
    }
}
