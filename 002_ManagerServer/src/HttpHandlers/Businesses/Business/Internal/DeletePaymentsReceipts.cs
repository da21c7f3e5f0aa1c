/*
 * Internal purge page that deletes payments and receipts for one chosen bank account. GET renders
 * a form with a BankAccount select that starts with an empty option followed by every bank
 * account. POST parses the chosen value into FormData. It then removes each payment credited to
 * that account and each receipt debited to it, and writes back the number of objects removed.
 */
using System.Linq;
using System;
using Manager.Model;
using HttpFramework.Html;
using HttpFramework;

namespace ManagerServer.HttpHandlers.Businesses.Business.Internal
{
    sealed class DeletePaymentsReceipts : HtmlResource
    {
        public sealed class FormData
        {
            /// <summary>
            /// Stays null when the empty option is submitted.
            /// </summary>
            public Guid? BankAccount;
        }
        public override void Get()
        {
            using (new Template(this, "Purge"))
            using (Form(null, null, "POST", null, null, null, null, null, null, null))
            {
                using (Label(null, null, null, null, null, null)) Write("BankAccount"); Br();
                using (var bankAccount = Select(null, null, null, null, null, "BankAccount"))
                {
                    // With the empty first option selected, the form posts no account and nothing
                    // is deleted.
                    Option(null, null, null, null, null, null, null, null, null);
                    foreach (var account in Objects.Get(FileID.Value).OfType<BankAccount>().ToArray())
                        Option(null, null, null, account.Key.ToString(), null, account.Name, null, null, null);
                }
                Br(); Br();
                InputSubmit();
            }
        }

        public override void Post()
        {
            var form = HttpFramework.Serialization.Parse<FormData>(Request.Form);
            var count = 0;
            // Without an account, count stays 0 and the reply is "Deleted 0 objects".
            if (form.BankAccount.HasValue)
            {
                // Payments match on CreditAccount and receipts on DebitAccount, the side on which
                // the bank account sits in each.
                foreach (var obj in Objects.Get(FileID.Value).OfType<Payment>().Where(x => x.CreditAccount == form.BankAccount.Value))
                {
                    Objects.Remove(FileID.Value, obj.Key);
                    count++;
                }
                foreach (var obj in Objects.Get(FileID.Value).OfType<Receipt>().Where(x => x.DebitAccount == form.BankAccount.Value))
                {
                    Objects.Remove(FileID.Value, obj.Key);
                    count++;
                }
            }
            // The count covers payments and receipts together.
            Response.Write("Deleted " + count + " objects");
        }
    }
}
