/*
 * Holds the Nepali table of interface strings for the partial Translations class. Each entry pairs
 * a fixed key, such as "Amount_paid", with the Nepali text shown for it. The table is exposed
 * through one read-only static property, so callers fetch the whole table and match keys
 * themselves. Nothing here looks up a key or supplies fallback text for a key that is absent.
 */
using System;

namespace Manager.Globalization
{
    public static partial class Translations
    {
        /// <summary>
        /// The property has no setter, so callers can read the table but cannot replace it. The
        /// keys are spelled exactly as they stand, mixing underscores and camel case, and each key
        /// appears once. They are listed in ascending ordinal order, for example "Import" before
        /// "ImportBankStatement" before "Income". Any code that relies on unique keys or on this
        /// order depends on new entries keeping both.
        /// </summary>
        public static Tuple<string, string>[] ne
        {
            get
            {
                // Every read builds a new array of 51 pairs. A caller that overwrites an element
                // of the returned array therefore has no effect on later reads, but each read pays
                // for the array and all its tuples again. Item1 holds the key and Item2 holds the
                // Nepali text.
                return new[]
                {
                    new Tuple<string, string>("Account", "खाता"),
                    new Tuple<string, string>("Add_Business", "व्यवसाय थप्नुहोस"),
                    new Tuple<string, string>("Additional_information", "थप जानकारी"),
                    new Tuple<string, string>("Address", "ठेगाना"),
                    new Tuple<string, string>("Amount", "रकम"),
                    new Tuple<string, string>("Amount_paid", "भुक्तानी रकम"),
                    new Tuple<string, string>("Amount_received", "प्राप्त रकम"),
                    new Tuple<string, string>("Assets", "सम्पत्ति"),
                    new Tuple<string, string>("Back", "फर्किनुहोस"),
                    new Tuple<string, string>("Balance", "शेष"),
                    new Tuple<string, string>("Balance_due", "तिर्न बाकी शेष"),
                    new Tuple<string, string>("Billing_address", "बिल पठाउने ठेगाना"),
                    new Tuple<string, string>("Business_Name", "व्यवसायको नाम"),
                    new Tuple<string, string>("Cancel", "रद्द गर्नुहोस"),
                    new Tuple<string, string>("Country", "देश"),
                    new Tuple<string, string>("Create", "बनाउनुहोस"),
                    new Tuple<string, string>("Current", "हाल"),
                    new Tuple<string, string>("CustomerStatements", "ग्राहक विवरण"),
                    new Tuple<string, string>("Date", "मिति"),
                    new Tuple<string, string>("Delete", "हटाउनुहोस"),
                    new Tuple<string, string>("Description", "विवरण"),
                    new Tuple<string, string>("Draft", "मस्यौदा"),
                    new Tuple<string, string>("Edit", "सम्पादन"),
                    new Tuple<string, string>("Electricity", "बिजुली"),
                    new Tuple<string, string>("Entertainment", "मनोरंजन"),
                    new Tuple<string, string>("Expenses", "खर्च"),
                    new Tuple<string, string>("Fax", "फ्याक्स"),
                    new Tuple<string, string>("From", "पठाउने"),
                    new Tuple<string, string>("Import", "तान्नुहोस..."),
                    new Tuple<string, string>("ImportBankStatement", "बैंकेा विवरण तन्नुहेास्"),
                    new Tuple<string, string>("Income", "आम्दानी"),
                    new Tuple<string, string>("Internal_information", "भित्रि जानकारी"),
                    new Tuple<string, string>("Language", "भाषा"),
                    new Tuple<string, string>("Liabilities", "दायित्व"),
                    new Tuple<string, string>("Mobile_number", "मोबाइल"),
                    new Tuple<string, string>("Name", "नाम"),
                    new Tuple<string, string>("New_account", "नया खाता"),
                    new Tuple<string, string>("Profit_and_loss_statement", "लाभ र हानी विवरण"),
                    new Tuple<string, string>("Remove_Business", "व्यवसाय हटाउनुहोस"),
                    new Tuple<string, string>("SelectFileFromYourComputer", "तपाईको कम्प्युटरबाट फाइल छान्नुहोस्"),
                    new Tuple<string, string>("Signature", "हस्ताक्षर"),
                    new Tuple<string, string>("Status", "स्थिति"),
                    new Tuple<string, string>("Tax", "कर"),
                    new Tuple<string, string>("Tax_liability", "कर दायित्व"),
                    new Tuple<string, string>("Tax_summary", "कर सारांश"),
                    new Tuple<string, string>("Telephone", "टेलिफोन"),
                    new Tuple<string, string>("To", "लाई"),
                    new Tuple<string, string>("Total", "कुल"),
                    new Tuple<string, string>("Unnamed", "बेनाम"),
                    new Tuple<string, string>("Until", "सम्म"),
                    new Tuple<string, string>("View", "हेर्नुहोस्"),
                };
            }
        }
    }
}
