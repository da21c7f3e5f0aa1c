/*
 * Lists the business's email templates for administrators, with one row per document kind whose
 * tab or report is currently visible. GetRows collects the template keys from the visibility
 * flags, looks up any saved EmailTemplate for each key, and shows its type label and subject. Each
 * row's edit link opens EmailTemplateForm on that same key, so a saved template is stored under
 * the key this list uses to look it up.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.EmailTemplates
{
    using Manager;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Roled(RoleNames.Administrator)]
    internal sealed class EmailTemplates : Table2
    {
        protected override string GetTitle()
        {
            return Strings.EmailTemplates;
        }

        protected override Column[] GetColumns()
        {
            return new Column[]
            { 
                new Column
                {
                    Name = Strings.Type,
                    Type = typeof(int)
                },
                new Column
                { 
                    Name = Strings.Subject, 
                    Type = typeof(string)
                }
            };
        }

        protected override Row[] GetRows()
        {
            // The order of these checks fixes the row order; e.g. with only sales invoices and
            // payslips visible, types is [SalesInvoice, Payslip] and two rows are built in that
            // order.
            var types = new List<Guid>();
            var reports = ManagerServer.Extensions.Reports.GetReports(this);
            var tabs = ManagerServer.Extensions.Tabs.GetTabs(this, true);
            if (tabs.SalesQuotes.Visible) { types.Add(Serialization.EmailTemplateSalesQuote); }
            if (tabs.SalesInvoices.Visible) { types.Add(Serialization.EmailTemplateSalesInvoice); }
            if (tabs.CreditNotes.Visible) { types.Add(Serialization.EmailTemplateCreditNote); }
            if (tabs.DeliveryNotes.Visible) { types.Add(Serialization.EmailTemplateDeliveryNote); }
            if (reports.RemittanceAdvices.Visible) { types.Add(Serialization.EmailTemplateRemittanceAdvice); }
            if (reports.CustomerStatements.Visible) { types.Add(Serialization.EmailTemplateCustomerStatement); }
            if (tabs.PurchaseOrders.Visible) { types.Add(Serialization.EmailTemplatePurchaseOrder); }
            if (tabs.Payslips.Visible) { types.Add(Serialization.EmailTemplatePayslip); }
            // Keyed by template Key; ToDictionary throws if two stored templates share a Key, so
            // the file is expected to hold at most one per type.
            var emailTemplates = Objects
                .Get(FileID.Value)
                .OfType<EmailTemplate>()
                .ToDictionary(x => x.Key);

            Row[] rows = new Row[types.Count];
            for (int i = 0; i < rows.Length; i++)
            {
                var key = types[i];
                // Maps the key back to its display label; each key added above matches exactly one
                // of these tests, so the empty default is left only for a key not listed here.
                var type = String.Empty;
                if (key == Serialization.EmailTemplateCreditNote) { type = Strings.CreditNote; }
                if (key == Serialization.EmailTemplateCustomerStatement) { type = Strings.CustomerStatement; }
                if (key == Serialization.EmailTemplateDeliveryNote) { type = Strings.DeliveryNote; }
                if (key == Serialization.EmailTemplatePayslip) { type = Strings.Payslip; }
                if (key == Serialization.EmailTemplatePurchaseOrder) { type = Strings.PurchaseOrder; }
                if (key == Serialization.EmailTemplateRemittanceAdvice) { type = Strings.RemittanceAdvice; }
                if (key == Serialization.EmailTemplateSalesInvoice) { type = Strings.SalesInvoice; }
                if (key == Serialization.EmailTemplateSalesQuote) { type = Strings.SalesQuote; }

                // A template that was never saved still gets a row; its subject comes from a fresh
                // EmailTemplate instead of a stored one.
                var emailTemplate = new EmailTemplate();
                if (emailTemplates.ContainsKey(key))
                {
                    emailTemplate = emailTemplates[key];
                }
                var subject = emailTemplate.Subject;

                // The edit form gets the same key, so an edit is stored under the type key this
                // method reads back.
                rows[i] = new Row
                {
                    Edit = new EmailTemplateForm
                    {
                        FileID = FileID,
                        Key = key,
                        Referrer = ToReferrer(),
                    },
                    Cells = new Cell[] 
                    { 
                        new Cell { Value = type },
                        new Cell { Value = subject }
                    }
                };
            }
            return rows;            
        }        
    }
}
