using Manager;
using Manager.Model;
using System;
using System.Linq;

namespace ManagerServer.Extensions
{
    public static class EmailTemplateExtensions
    {
        public static EmailTemplate GetEmailTemplate(this HttpFramework.HttpHandler httpHandler, Guid type)
        {
            var template = httpHandler.Objects.Get(httpHandler.FileID.Value).OfType<EmailTemplate>().SingleOrDefault(x => x.Key == type) ?? new EmailTemplate();
            if (string.IsNullOrWhiteSpace(template.Subject))
            {
                if (type == Serialization.EmailTemplateCreditNote)
                    template.Subject = Globalization.Strings.CreditNote;
                if (type == Serialization.EmailTemplateCustomerStatement)
                    template.Subject = Globalization.Strings.CustomerStatement;
                if (type == Serialization.EmailTemplateDeliveryNote)
                    template.Subject = Globalization.Strings.DeliveryNote;
                if (type == Serialization.EmailTemplatePayslip)
                    template.Subject = Globalization.Strings.Payslip;
                if (type == Serialization.EmailTemplatePurchaseOrder)
                    template.Subject = Globalization.Strings.PurchaseOrder;
                if (type == Serialization.EmailTemplateRemittanceAdvice)
                    template.Subject = Globalization.Strings.RemittanceAdvice;
                if (type == Serialization.EmailTemplateSalesInvoice)
                    template.Subject = Globalization.Strings.SalesInvoice;
                if (type == Serialization.EmailTemplateSalesQuote)
                    template.Subject = Globalization.Strings.SalesQuote;

            }
            return template;
        }
    }
}
