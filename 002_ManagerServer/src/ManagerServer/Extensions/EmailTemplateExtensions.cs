/*
 * Returns the email template for a document type, found by key among the current file's objects,
 * or a new template when none exists. If the subject is blank, a localized default subject for
 * that type is filled in. Types without a default keep the blank subject.
 */
using Manager;
using Manager.Model;
using System;
using System.Linq;

namespace ManagerServer.Extensions
{
    public static class EmailTemplateExtensions
    {
        public static EmailTemplate GetEmailTemplate(this HttpHandler httpHandler, Guid type)
        {
            // SingleOrDefault throws if more than one template shares the key.
            var template = httpHandler.Objects.Get(httpHandler.FileID.Value).OfType<EmailTemplate>().SingleOrDefault(x => x.Key == type) ?? new EmailTemplate();
            // The default is applied only when the subject is empty or whitespace, so a subject
            // the user has set is kept.
            if (string.IsNullOrWhiteSpace(template.Subject))
            {
                if (type == Serialization.EmailTemplateCreditNote)
                    template.Subject = Manager.Globalization.Strings.CreditNote;
                if (type == Serialization.EmailTemplateCustomerStatement)
                    template.Subject = Manager.Globalization.Strings.CustomerStatement;
                if (type == Serialization.EmailTemplateDeliveryNote)
                    template.Subject = Manager.Globalization.Strings.DeliveryNote;
                if (type == Serialization.EmailTemplatePayslip)
                    template.Subject = Manager.Globalization.Strings.Payslip;
                if (type == Serialization.EmailTemplatePurchaseOrder)
                    template.Subject = Manager.Globalization.Strings.PurchaseOrder;
                if (type == Serialization.EmailTemplateRemittanceAdvice)
                    template.Subject = Manager.Globalization.Strings.RemittanceAdvice;
                if (type == Serialization.EmailTemplateSalesInvoice)
                    template.Subject = Manager.Globalization.Strings.SalesInvoice;
                if (type == Serialization.EmailTemplateSalesQuote)
                    template.Subject = Manager.Globalization.Strings.SalesQuote;

            }
            return template;
        }
    }
}
