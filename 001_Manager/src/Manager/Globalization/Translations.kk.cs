/*
 * Supplies three fixed tables of interface text as arrays of key/value tuples, where Item1 is an
 * identifier key such as "Balance_sheet" and Item2 is the display string for that key. Each table
 * is a static read-only property on the partial Translations class, so more tables can sit in
 * other parts of the same class. The properties share no state, and each getter builds its array
 * from literals when it is read. The tables cover different key sets, so a key present in one need
 * not appear in another.
 */
using System;

namespace Manager.Globalization
{
    public static partial class Translations
    {
        /// <summary>
        /// This is the largest of the three tables. Several keys share one value, such as
        /// Journal_entries and Journal_entry, or Subject and Topic, so the text cannot be used to
        /// recover a unique key. The values for XXX_days, XxxHours and XxxMinutes contain a {0}
        /// placeholder in the composite format that string.Format uses, so they need one argument
        /// before display. For example, formatting the XxxHours value with 3 puts 3 where {0}
        /// stands.
        /// </summary>
        public static Tuple<string, string>[] kk
        {
            // There is no setter, so callers can read the table but cannot replace it.
            get
            {
                // A new array and new tuples are built on every read. A caller that edits or
                // reorders the returned array changes only its own copy, and repeated reads in a
                // loop pay the allocation each time. Tuple items are read-only, so an entry can
                // only be swapped out in the array, not changed in place.
                return new Tuple<string, string>[]
                {
                    new Tuple<string, string>("_1_day", "1 күн"),
                    new Tuple<string, string>("Account", "Есепшот"),
                    new Tuple<string, string>("Address", "Мекен-жай"),
                    new Tuple<string, string>("April", "Сәуір"),
                    new Tuple<string, string>("August", "Тамыз"),
                    new Tuple<string, string>("Back", "Артқа"),
                    new Tuple<string, string>("Country", "ел"),
                    new Tuple<string, string>("Create", "жаса"),
                    new Tuple<string, string>("Credit", "кредит"),
                    new Tuple<string, string>("Date", "Күні"),
                    new Tuple<string, string>("December", "Желтоқсан"),
                    new Tuple<string, string>("Delete", "Кетіру"),
                    new Tuple<string, string>("Description", "Сипаттама"),
                    new Tuple<string, string>("Donations", "Құрмалдықтар"),
                    new Tuple<string, string>("Drawings", "Суреттер"),
                    new Tuple<string, string>("Due_date", "Төлемақының мерзімі"),
                    new Tuple<string, string>("Edit", "Редакциялау"),
                    new Tuple<string, string>("Electricity", "Электр"),
                    new Tuple<string, string>("EmailAddress", "Email мекенжай"),
                    new Tuple<string, string>("Entertainment", "Сауықтар"),
                    new Tuple<string, string>("Error", "Қате"),
                    new Tuple<string, string>("Expenses", "Шығындар"),
                    new Tuple<string, string>("Fax", "Факс"),
                    new Tuple<string, string>("February", "Ақпан"),
                    new Tuple<string, string>("From", "Дан"),
                    new Tuple<string, string>("General_ledger", "Жалпы кітап"),
                    new Tuple<string, string>("Hours", "Сағат"),
                    new Tuple<string, string>("Import", "Импорт"),
                    new Tuple<string, string>("Income", "Табыс"),
                    new Tuple<string, string>("January", "Қаңтар"),
                    new Tuple<string, string>("Journal_entries", "Жазбаның журналы"),
                    new Tuple<string, string>("Journal_entry", "Жазбаның журналы"),
                    new Tuple<string, string>("July", "Шілде"),
                    new Tuple<string, string>("June", "Маусым"),
                    new Tuple<string, string>("Language", "Тіл"),
                    new Tuple<string, string>("Liabilities", "Міндеттемелер"),
                    new Tuple<string, string>("Login", "Кіру"),
                    new Tuple<string, string>("Logout", "Шығу"),
                    new Tuple<string, string>("March", "Наурыз"),
                    new Tuple<string, string>("May", "Мамыр"),
                    new Tuple<string, string>("Member", "Мүше"),
                    new Tuple<string, string>("Minutes", "Минут"),
                    new Tuple<string, string>("Mobile_number", "Телефон нөмірі"),
                    new Tuple<string, string>("Name", "аты"),
                    new Tuple<string, string>("Net_loss", "Таза шығын"),
                    new Tuple<string, string>("Net_profit", "Таза пайда"),
                    new Tuple<string, string>("Net_profit_loss", "Таза пайда (шығын)"),
                    new Tuple<string, string>("New_account", "Жаңа тіркелгі"),
                    new Tuple<string, string>("Next", "Келесі"),
                    new Tuple<string, string>("No", "Жоқ"),
                    new Tuple<string, string>("November", "Қараша"),
                    new Tuple<string, string>("October", "Қазан"),
                    new Tuple<string, string>("Payee", "Алушы"),
                    new Tuple<string, string>("Posts", "Хабарлар"),
                    new Tuple<string, string>("Print", "Мөр"),
                    new Tuple<string, string>("Sales", "Сату"),
                    new Tuple<string, string>("Search", "Ізденіс"),
                    new Tuple<string, string>("Send_email", "Email"),
                    new Tuple<string, string>("September", "Қыркүйек"),
                    new Tuple<string, string>("Settings", "Параметрлер"),
                    new Tuple<string, string>("Signature", "Қол"),
                    new Tuple<string, string>("Split", "Сызат"),
                    new Tuple<string, string>("Status", "Мәртебе"),
                    new Tuple<string, string>("Subject", "Тақырып"),
                    new Tuple<string, string>("Telephone", "Телефон"),
                    new Tuple<string, string>("To", "үшін"),
                    new Tuple<string, string>("Today", "Бүгін"),
                    new Tuple<string, string>("Topic", "Тақырып"),
                    new Tuple<string, string>("Total", "Ортақ"),
                    new Tuple<string, string>("Until", "Дейін"),
                    new Tuple<string, string>("Update", "Жаңала"),
                    new Tuple<string, string>("View", "Көрініс"),
                    new Tuple<string, string>("Website", "Сайт"),
                    new Tuple<string, string>("XXX_days", "{0} күндердің"),
                    new Tuple<string, string>("XxxHours", "{0} сағ"),
                    new Tuple<string, string>("XxxMinutes", "{0} мин"),
                    new Tuple<string, string>("Yes", "Иә"),
                    new Tuple<string, string>("Yesterday", "Кеше")
                };
            }
        }

        /// <summary>
        /// This is the smallest table, with 11 entries. It is limited to account and report terms
        /// such as Assets, Equity, Aged_receivables and Profit_and_loss_statement, and none of its
        /// values carry a {0} placeholder.
        /// </summary>
        public static Tuple<string, string>[] km
        {
            get
            {
                // It is built the same way as the other getters, with a fresh array on each read.
                // The comma after the last tuple is allowed in C# array initializers and adds no
                // empty element, so Length is 11, not 12.
                return new Tuple<string, string>[]
                {
                    new Tuple<string, string>("Account", "គណនី"),
                    new Tuple<string, string>("Aged_payables", "ចំណាយត្រូវបង់រយៈពេលយូ"),
                    new Tuple<string, string>("Aged_receivables", "ចំណូលត្រូវបង់រយៈពេលយូ"),
                    new Tuple<string, string>("Amount", "ចំនួន"),
                    new Tuple<string, string>("Assets", "ទ្រព្យសកម្ម"),
                    new Tuple<string, string>("Balance_sheet", "តារាងតុល្យការ"),
                    new Tuple<string, string>("Equity", "ភាគលាភ"),
                    new Tuple<string, string>("Expenses", "ចំណាយ"),
                    new Tuple<string, string>("Income", "ចំណូល"),
                    new Tuple<string, string>("Liabilities", "បំណុល"),
                    new Tuple<string, string>("Profit_and_loss_statement", "របាយការណ៍ខាត និង ចំណេញ"),
                };
            }
        }

        /// <summary>
        /// This table holds 20 entries. It mixes report terms also found in another table here
        /// (Assets, Balance_sheet, Expenses, Income, Liabilities, Profit_and_loss_statement) with
        /// labels such as Password, Draft, Notes, Billing_address and SalesInvoice that appear in
        /// neither of the other two tables.
        /// </summary>
        public static Tuple<string, string>[] kn
        {
            get
            {
                // The trailing comma again adds no element. The array is not keyed, so finding an
                // entry by Item1 means scanning it or first loading it into a dictionary. No key
                // repeats in this table, so both ways find the same entry.
                return new Tuple<string, string>[]
                {
                    new Tuple<string, string>("Assets", "ಆಸ್ತಿಗಳು"),
                    new Tuple<string, string>("Balance_sheet", "ಬ್ಯಾಲೆನ್ಸ್ ಶೀಟ್"),
                    new Tuple<string, string>("Billing_address", "ಬಿಲ್ಲಿಂಗ್ ವಿಳಾಸ"),
                    new Tuple<string, string>("Create", "ರಚಿಸಿ"),
                    new Tuple<string, string>("Date", "ದಿನಾಂಕ"),
                    new Tuple<string, string>("Delete", "ಅಳಿಸು"),
                    new Tuple<string, string>("Description", "ವಿವರಣೆ"),
                    new Tuple<string, string>("Draft", "ಡ್ರಾಫ್ಟ್"),
                    new Tuple<string, string>("Edit", "ಸಂಪಾದಿಸಿ"),
                    new Tuple<string, string>("Expenses", "ವೆಚ್ಚ"),
                    new Tuple<string, string>("Income", "ಆದಾಯ"),
                    new Tuple<string, string>("Liabilities", "ಲಯಾಬಿಲಿಟೀಸ್"),
                    new Tuple<string, string>("Login", "ಲಾಗಿನ್"),
                    new Tuple<string, string>("Notes", "ಟಿಪ್ಪಣಿಗಳು"),
                    new Tuple<string, string>("Password", "ಪಾಸ್ವರ್ಡ್"),
                    new Tuple<string, string>("Profit_and_loss_statement", "ವರಮಾನ ಹೇಳಿಕೆಯನ್ನು"),
                    new Tuple<string, string>("SalesInvoice", "ಸರಕುಪಟ್ಟಿ"),
                    new Tuple<string, string>("Settings", "ಸೆಟ್ಟಿಂಗ್ಗಳು"),
                    new Tuple<string, string>("Signature", "ಸಹಿ"),
                    new Tuple<string, string>("Website", "ವೆಬ್ಸೈಟ್"),
                };
            }
        }
    }
}
