/*
 * Renders the supplier statement form and turns its submission into a redirect to one of two
 * report tables. PreGet fills defaults before InnerGet draws the fields. The fields' data-bind
 * expressions tie the statement type select to whether the From field is visible on the client.
 * Post checks the dates the chosen type needs, then sets the redirect location to the matching
 * report's URL, carrying this FileID.
 */
using System;
using HttpFramework.Html;
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.SupplierStatement
{
    sealed class SupplierStatementsForm : SimpleForm<SupplierStatementsForm.FormData>
    {
        protected override string Text
        {
            get
            {
                return Strings.SupplierStatement;
            }
        }

        /// <summary>
        /// Defaults for the first load are unpaid invoices up to today; From stays empty because
        /// that type does not use it.
        /// </summary>
        protected override void PreGet(FormData o)
        {
            o.StatementType = StatementType.UnpaidInvoices;
            o.To = DateTimeWithTimeZone.Today;
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.StatementType);

                using (Div(@class: "controls"))
                using (var s = Select(@class: null, style: "width: 200px", dataBindValue: "select2value: StatementType"))
                {
                    Option(value: StatementType.UnpaidInvoices.ToString(), name: Strings.UnpaidInvoices);
                    Option(value: StatementType.Transactions.ToString(), name: Strings.Transactions);
                }
            }

            // The group is visible only when the bound StatementType equals the enum name as text,
            // so the option values above must stay ToString() names for this comparison to match.
            using (Div(@class: "form-group", dataBindValue: "visible: (StatementType() == '" + StatementType.Transactions.ToString() + "')"))
            {
                using (Label())
                    Write(Strings.From);

                using (Div(@class: "controls"))
                    InputDate("From");
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Until);

                using (Div(@class: "controls"))
                    InputDate("To");
            }
        }

        protected override void Post(FormData form)
        {
            // Both report types need an end date; without one no redirect is set and Get() is
            // called instead.
            if (!form.To.HasValue)
            {
                Get();
                return;
            }

            if (form.StatementType == StatementType.UnpaidInvoices)
                Response.RedirectLocation = new SupplierStatementsUnpaidInvoices() { FileID = this.FileID, To = form.To.Value }.ToUrl();

            if (form.StatementType == StatementType.Transactions)
            {
                // Only the transactions report needs From, so an unpaid invoices request ignores
                // it even when it is filled in.
                if (!form.From.HasValue)
                {
                    Get();
                    return;
                }
                Response.RedirectLocation = new SupplierStatementsTransactions() { FileID = this.FileID, From = form.From.Value, To = form.To.Value }.ToUrl();
            }
        }

        public sealed class FormData
        {
            public StatementType StatementType;
            public DateTime? From;
            public DateTime? To;
        }

        public enum StatementType
        {
            UnpaidInvoices,
            Transactions
        }
    }
}
