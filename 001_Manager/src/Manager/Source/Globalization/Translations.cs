/*
 * Supplies translation tables that pair English-style text keys with display strings for one
 * language. Each table is an array of immutable two-string tuples: the first item is the key, and
 * the second is the text to show. The class is partial, so other declarations of the same class
 * can add more tables. Both getters build and return a fresh array on every read, so there is no
 * shared state between callers.
 */
using System;

namespace Manager.Globalization
{
    public static partial class Translations
    {
        /// <summary>
        /// Pairs each key with Mongolian text, and no key repeats in this list. Values are not
        /// unique: Cancel and Logout both map to the same word, so a reverse lookup from text to
        /// key is ambiguous. Keys containing XXX have values with composite-format slots in the
        /// same order. For example, string.Format on the value of For_the_period_from_XXX_to_XXX
        /// with a start and an end puts the start at {0} and the end at {1}.
        /// </summary>
        public static Tuple<string, string>[] mn {
            // The getter has no backing field. Every access rebuilds all of the tuples, so code
            // that reads it often should keep its own copy.
            get {
                // Because the array is new on each call, a caller may sort it or replace its
                // elements without affecting later readers. Keys such as Due_tomorrow and
                // Overdue_yesterday carry a literal 1 in their value rather than a format slot, so
                // a number passed to string.Format with them is ignored. Values with no braces
                // come back unchanged from string.Format.
                return new Tuple<string, string>[] {
                    new Tuple<string, string>("Account", "Данс"),
                    new Tuple<string, string>("Address", "Хаяг"),
                    new Tuple<string, string>("Aged_payables", "Хугацаа хэтэрсэн өр"),
                    new Tuple<string, string>("Aged_receivables", "Хугацаа хэтэрсэн авлага"),
                    new Tuple<string, string>("Amount", "Дүн"),
                    new Tuple<string, string>("Amount_paid", "Төлсөн дүн"),
                    new Tuple<string, string>("Amount_received", "Авсан дүн"),
                    new Tuple<string, string>("Assets", "Хөрөнгө"),
                    new Tuple<string, string>("Balance", "Баланс"),
                    new Tuple<string, string>("Balance_due", "Үлдэгдэл"),
                    new Tuple<string, string>("Balance_sheet", "Тайлан тэнцэл"),
                    new Tuple<string, string>("Billing_address", "Нэхэмжлэх хаяг"),
                    new Tuple<string, string>("Cancel", "Гарах"),
                    new Tuple<string, string>("Category", "Ангилал"),
                    new Tuple<string, string>("Chart_of_accounts", "Дансны жигсаалт"),
                    new Tuple<string, string>("Closing_balance", "Эцсийн үлдэгдэл"),
                    new Tuple<string, string>("Coming_due", "Удахгүй төлөгдөх"),
                    new Tuple<string, string>("Country", "Улс"),
                    new Tuple<string, string>("Create", "Шинээр үүсгэх"),
                    new Tuple<string, string>("Credit", "Кредит"),
                    new Tuple<string, string>("Date", "Огноо"),
                    new Tuple<string, string>("Debit", "Дебит"),
                    new Tuple<string, string>("Delete", "Устгах"),
                    new Tuple<string, string>("Description", "Тайлбар"),
                    new Tuple<string, string>("Draft", "Ноорог"),
                    new Tuple<string, string>("Due_date", "Төлбөрийн хугацаа"),
                    new Tuple<string, string>("Due_in_XXX_days", "{0} хоногийн дараа дуусна"),
                    new Tuple<string, string>("Due_today", "Өнөөдөр дуусна"),
                    new Tuple<string, string>("Due_tomorrow", "1 хоногийн дараа дуусна"),
                    new Tuple<string, string>("Edit", "Засах"),
                    new Tuple<string, string>("Equity", "Өмч"),
                    new Tuple<string, string>("Expenses", "Зардал"),
                    new Tuple<string, string>("Fax", "Факс"),
                    new Tuple<string, string>("For_the_period_from_XXX_to_XXX", "{0} -с {1} -ний хугацаанд"),
                    new Tuple<string, string>("From", "Хаанаас"),
                    new Tuple<string, string>("General_Ledger_Summary", "Ерөнхий дэвтэрийн хураангуй"),
                    new Tuple<string, string>("Import", "Импорт"),
                    new Tuple<string, string>("Includes_XXX", "{0} орсон"),
                    new Tuple<string, string>("Income", "Орлого"),
                    new Tuple<string, string>("Journal_entries", "Журналын бичилт"),
                    new Tuple<string, string>("Liabilities", "Өр, шир"),
                    new Tuple<string, string>("Login", "Нэвтрэх"),
                    new Tuple<string, string>("Logout", "Гарах"),
                    new Tuple<string, string>("Mobile_number", "Гар утас"),
                    new Tuple<string, string>("Name", "Нэр"),
                    new Tuple<string, string>("Net_assets", "Цэвэр хөрөнгө"),
                    new Tuple<string, string>("Net_profit_loss", "Цэвэр ашиг (алдагдал)"),
                    new Tuple<string, string>("New_account", "Шинэ данс"),
                    new Tuple<string, string>("No_due_date", "Дуусах хугацаа байхгүй"),
                    new Tuple<string, string>("Notes", "Тэмдэглэл"),
                    new Tuple<string, string>("Opening_balance", "Эхний үлдэгдэл"),
                    new Tuple<string, string>("Overdue_yesterday", "Хугацаа 1 хоногоор хэтэрсэн"),
                    new Tuple<string, string>("Overpaid", "Илүү төлөгдсөн"),
                    new Tuple<string, string>("Paid_in_full", "Бүтнээр нь төлсөн"),
                    new Tuple<string, string>("Password", "Нууц үг"),
                    new Tuple<string, string>("Payment_due", "Төлөгдөх дүн"),
                    new Tuple<string, string>("Payment_slip", "Төлбөрийн даалгавар"),
                    new Tuple<string, string>("Print", "Хэвлэх"),
                    new Tuple<string, string>("Profit_and_loss_statement", "Орлого, зарлагын тайлан"),
                    new Tuple<string, string>("Receipt", "Төлбөрийн баримт"),
                    new Tuple<string, string>("Reference", "Лавлах дугаар"),
                    new Tuple<string, string>("SalesInvoice", "Нэхэмжлэх"),
                    new Tuple<string, string>("Settings", "Тохиргоо"),
                    new Tuple<string, string>("Signature", "Гарын үсэг"),
                    new Tuple<string, string>("Status", "Төлөв"),
                    new Tuple<string, string>("Tax", "Татвар"),
                    new Tuple<string, string>("Tax_liability", "Татварын өр"),
                    new Tuple<string, string>("Tax_summary", "Татварын хураангуй"),
                    new Tuple<string, string>("Telephone", "Утас"),
                    new Tuple<string, string>("To", "Хэнд"),
                    new Tuple<string, string>("Total", "Нийт дүн"),
                    new Tuple<string, string>("Total_equity", "Нийт хөрөнгө"),
                    new Tuple<string, string>("Total_XXX", "Нийт дүн {0}"),
                    new Tuple<string, string>("Update", "Шинэчлэх"),
                    new Tuple<string, string>("View", "Харах"),
                    new Tuple<string, string>("Website", "Цахим хуудас"),
                    new Tuple<string, string>("XXX_Cr", "{0} Кт"),
                    new Tuple<string, string>("XXX_Dr", "{0} Дт"),
                };
            }
        }

        /// <summary>
        /// This property has the same shape as mn, but its table holds no pairs. Any search through
        /// it finds nothing, so a lookup that depends on it must fall back or report a missing key.
        /// </summary>
        public static Tuple<string, string>[] mr {
            get {
                // Each call returns a new zero-length array rather than null. Callers can loop
                // over it or read its Length without a null check, and the loop simply does no
                // work.
                return new Tuple<string, string>[] {};
            }
        }
    }
}
