/*
 * Provides one part of the partial Translations class: a static property that returns pairs in
 * which the first item is an identifier, often with underscores, and the second is the display
 * text for it. Nothing here searches or caches the pairs, so callers read the array as returned.
 */
using System;

namespace Manager.Globalization
{
    public static partial class Translations
    {
        public static Tuple<string, string>[] sw
        {
            get
            {
                // The getter builds a new array on every read, so a caller that replaces an entry
                // changes only its own copy, at the cost of one allocation per access. Keys are in
                // alphabetical order and none repeats.
                return new[]
                {
                    new Tuple<string, string>("Assets", "Mali"), 
                    new Tuple<string, string>("Balance_sheet", "Mizania"),
                    new Tuple<string, string>("Billing_address", "Bili anwani"),
                    new Tuple<string, string>("Create", "Kujenga"),
                    new Tuple<string, string>("Date", "Tarehe"),
                    new Tuple<string, string>("Delete", "Kufuta"),
                    new Tuple<string, string>("Description", "Description"),
                    new Tuple<string, string>("Draft", "Rasimu ya"),
                    new Tuple<string, string>("Edit", "Hariri"),
                    new Tuple<string, string>("Expenses", "Gharama"),
                    new Tuple<string, string>("Income", "Mapato ya"), 
                    new Tuple<string, string>("Liabilities", "Madeni"), 
                    new Tuple<string, string>("Login", "Login"),
                    new Tuple<string, string>("Notes", "Vidokezo"), 
                    new Tuple<string, string>("Password", "Password"),
                    new Tuple<string, string>("Profit_and_loss_statement", "Taarifa ya mapato"), 
                    new Tuple<string, string>("SalesInvoice", "Ankara"), 
                    new Tuple<string, string>("Settings", "Mazingira"), 
                    new Tuple<string, string>("Signature", "Sahihi"),
                    new Tuple<string, string>("Website", "Website"),
                };
            }
        }
    }
}
