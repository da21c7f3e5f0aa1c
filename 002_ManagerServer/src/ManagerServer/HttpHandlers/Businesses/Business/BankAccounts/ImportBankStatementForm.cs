/*
 * Renders the import form and, on post, reads the uploaded CSV and writes one receipt or payment
 * per valid line. Both steps share FileID and BankAccountID. Post does not redirect; it calls the
 * private Get with the count written and the rejected lines, so the result shows on the same page.
 * The balance shown there is computed when the page is rendered, which is after that request's Put
 * calls.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.BankAccounts
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using HttpFramework;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using Manager.Query;
    using ManagerServer.Extensions;

    // Imports a bank statement, a CSV file of date, description and amount a line, into a bank account: each line
    // becomes a cleared receipt (amount above zero) or payment (below zero) with no account yet, so that it shows
    // under the uncategorized transactions, where the bank rules categorize it. A malformed line is reported and left out.
    sealed class ImportBankStatementForm : HtmlResource
    {
        public Guid BankAccountID;

        public override void Get()
        {
            // A plain visit passes no result, so neither the import summary nor any error lines
            // are written.
            Get(null, null);
        }

        void Get(int? imported, string[] malformed)
        {
            // Single throws when no bank account in the business has this key, so an unknown
            // BankAccountID fails here before anything is rendered.
            var bankAccount = Objects.Get(FileID.Value).OfType<BankAccount>().Single(x => x.Key == BankAccountID);
            var balance = BankTransactions.GetCashBankTransactions(Objects, FileID.Value).Where(x => x.Account == BankAccountID && x.Status == BankClearStatus.Cleared).Sum(x => x.Amount);

            using (new Template(this, Strings.ImportBankStatement))
            using (Form(enctype: Enctype.MultipartFormData))
            using (Div(@class: "panel panel-default"))
            {
                using (Div(@class: "panel-heading"))
                using (Span(@class: "header"))
                    Write(Strings.ImportBankStatement + " &minus; " + WebUtility.HtmlEncode(bankAccount.Name));

                using (Div(@class: "panel-body"))
                {
                    // Set only after a post. Even zero imported lines print the summary, since the
                    // count is then 0, not null.
                    if (imported != null)
                        using (P(style: "font-weight: bold"))
                            Write(Strings.Import + ": " + imported.Value + " &minus; " + Strings.StatementBalance + ": " + balance.ToCurrencyString(bankAccount.Currency));

                    // A first visit passes null, which becomes an empty array. Each rejected line
                    // is HTML-encoded because it is the user's raw text.
                    foreach (var line in malformed ?? new string[0])
                        using (P(style: "color: red; font-weight: bold"))
                            Write(Strings.ImportedFileInvalid + ": " + WebUtility.HtmlEncode(line));

                    using (Div(@class: "form-group"))
                    {
                        using (Label()) Write(Strings.SelectFileFromYourComputer);
                        InputFile(name: "File", accept: ".csv,text/csv");
                        using (P(@class: "help-block")) Write("CSV: date, description, amount");
                    }
                }

                using (Div(@class: "panel-footer"))
                {
                    InputSubmit(@class: "btn btn-primary", style: "font-weight: bold", value: Strings.Import);
                    Write("&nbsp;");
                    using (A(new UncategorizedBankTransactions { FileID = FileID, BankAccount = BankAccountID }.ToUrl(), @class: "btn btn-default"))
                        Write(Strings.UncategorizedTransactions);
                }
            }
        }

        public override void Post()
        {
            var file = Request.Files.FirstOrDefault();
            var malformed = new List<string>();
            var imported = 0;

            // A missing upload reads as an empty string, so no lines are read and the page reports
            // 0 imported. A leading byte order mark is trimmed so it does not sit in front of the
            // first date.
            using (var reader = new StringReader(file == null ? "" : Encoding.UTF8.GetString(file.Content).TrimStart('\uFEFF')))
            {
                string text;
                while ((text = reader.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(text))
                        continue;

                    var fields = text.Split(',');
                    DateTime date;
                    decimal amount;
                    // The date is the first field and the amount is the last. A line is rejected
                    // if it has fewer than three fields or if either of those two does not parse.
                    if (fields.Length < 3 || !TryParseDate(fields[0].Trim(), out date) || !decimal.TryParse(fields[fields.Length - 1].Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out amount))
                    {
                        malformed.Add(text);
                        continue;
                    }

                    // The middle fields are joined again with commas, so a description may contain
                    // commas. For example, "d,Rent, March,-500.00" gives four fields and the
                    // description "Rent, March". Surrounding double quotes are then stripped.
                    var description = string.Join(",", fields.Skip(1).Take(fields.Length - 2)).Trim().Trim('"');
                    // The line always holds the absolute value. The sign decides the document type
                    // instead: -500.00 becomes a payment of 500 credited to the bank account.
                    var line = new TransactionLine { Amount = Math.Abs(amount) };
                    // An amount of exactly zero takes this branch and becomes a receipt of 0.
                    if (amount >= 0)
                        Objects.Put(FileID.Value, new Receipt { Key = Guid.NewGuid(), Date = date, Description = description, DebitAccount = BankAccountID, BankClearStatus = BankClearStatus.Cleared, Lines = new[] { line } });
                    else
                        Objects.Put(FileID.Value, new Payment { Key = Guid.NewGuid(), Date = date, Description = description, CreditAccount = BankAccountID, BankClearStatus = BankClearStatus.Cleared, Lines = new[] { line } });
                    // Each transaction is put as soon as its line is read, so a malformed line
                    // later in the file does not undo the earlier ones.
                    imported++;
                }
            }

            Get(imported, malformed.ToArray());
        }

        // ISO dates (2026-03-01), else the date format of the business's preferences
        static bool TryParseDate(string text, out DateTime date)
        {
            // The exact ISO pattern is tried first, so such dates never depend on the current
            // culture. Any other text falls back to a culture-dependent parse.
            return DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date);
        }
    }
}
