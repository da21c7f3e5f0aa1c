/*
 * Supplies a table pairing English interface keys, such as Create or SalesInvoice, with translated
 * Arabic-script text, as one part of the partial Translations class.
 */
using System;

namespace Manager.Globalization
{
    using Tuple = global::System.Tuple<string, string>;
    
    public static partial class Translations
    {
        /// <summary>
        /// Each tuple holds the key in Item1 and its translation in Item2; each of the sixteen keys
        /// appears once, in alphabetical order.
        /// </summary>
        public static Tuple[] ku
        {
            get
            {
                // A new array is built on every read, so a caller that changes the result leaves
                // later reads unaffected.
                return new Tuple[]
                {
                    new Tuple("Country", "وڵات"),
                    new Tuple("Create", "دروستکردن"),
                    new Tuple("Date", "بەروار"),
                    new Tuple("Debit", "دابەزاندن"),
                    new Tuple("Delete", "سڕینەوە"),
                    new Tuple("Description", "وەسف"),
                    new Tuple("From", "لە لایەن"),
                    new Tuple("Income", "داهات"),
                    new Tuple("Name", "ناو"),
                    new Tuple("Notes", "تێبینیەکان"),
                    new Tuple("Print", "چاپکردن"),
                    new Tuple("Reference", "سەرچاوە"),
                    new Tuple("SalesInvoice", "پسوولەی فرۆشتن"),
                    new Tuple("Signature", "ئیمزا"),
                    new Tuple("To", "بۆ"),
                    new Tuple("Total", "سەرجەم")
                };
            }
        }
    }
}
