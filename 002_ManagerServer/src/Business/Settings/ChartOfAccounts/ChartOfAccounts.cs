/*
 * Renders an HTML chart-of-accounts page for the current file, with accounts grouped into one
 * panel per category. Accounts that have transactions on the accrual basis are loaded into a
 * dictionary keyed by account key, and the suspense and starting-balance-equity accounts are
 * removed. Three flags computed over the remaining accounts decide whether the code, tax code and
 * transactions columns appear, and every panel uses the same flags so their columns line up. The
 * local display delegate is called once per category, filling a left column (assets, liability)
 * and a right column (equity, revenue, expense, then uncategorised accounts).
 */
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using ManagerServer.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.ChartOfAccounts
{
    using Html = HttpFramework.Html;

    internal sealed class ChartOfAccounts : HtmlResource
    {
        /// <summary>
        /// All output is written inside the Template using block, so the page wrapper is closed
        /// when the block is disposed at the end.
        /// </summary>
        public override void Get()
        {
            using (new Template(this, Strings.Chart_of_accounts))
            {
                // Computed once and passed to every new-account and edit-account form link built
                // below.
                var referrer = ToReferrer();

                // ToDictionary throws if two accounts share a key. Every later lookup, flag and
                // panel reads from this dictionary.
                var accounts = Extensions.Accounts.GetAccountsWithTransactions(this, AccountingBasis.Accrual).ToDictionary(x => x.Key);

                // Removing these accounts here also keeps them out of the column flags computed
                // below, not just out of the panels.
                if (accounts.ContainsKey(Manager.Model.ChartOfAccounts.Suspense))
                {
                    accounts.Remove(Manager.Model.ChartOfAccounts.Suspense);
                }

                if (accounts.ContainsKey(Manager.Model.ChartOfAccounts.StartingBalanceEquity))
                {
                    accounts.Remove(Manager.Model.ChartOfAccounts.StartingBalanceEquity);
                }

                // True if at least one remaining account has a code. Otherwise the code column is
                // omitted from every panel.
                var code = accounts.Values.Any(x => x.Code != null);

                // Keyed by tax code key. It serves both the column flag below and the name lookup
                // in each row.
                var taxCodes = Manager.Query.TaxCodes.GetTaxCodes(Objects, FileID.Value).ToDictionary(x => x.Key);

                // An account only turns the column on if its tax code key exists in the lookup. A
                // key with no matching tax code leaves the column off and would print "-" anyway.
                var taxCode = accounts.Any(x => x.Value.TaxCode != null && taxCodes.ContainsKey(x.Value.TaxCode.Value));

                // Decides whether the transactions count column appears in any panel.
                var transactions = accounts.Any(x => x.Value.Transactions.Length > 0);

                using (Div(style: "border-radius: 3px; border: 1px solid #ddd;"))
                {
                    using (Div(style: "padding: 10px 15px; background-color: #F5F5F5; color: #CCCCCC; box-shadow: 1px 1px 0 #FFFFFF inset; font-size: 14px; font-weight: bold; line-height: 28px; text-shadow: 1px 1px 0 #FFFFFF"))
                    {
                        Write(Strings.Chart_of_accounts);
                    }

                    // Reads every GeneralLedgerAccount in the file directly, not the filtered
                    // dictionary, and ignores blank names. Two accounts count as duplicates only
                    // when code, name and category all match. For example, two "Rent" Expense
                    // accounts with no code match, but codes 500 and 501 do not.
                    var duplicates = Objects.Get(FileID.Value).OfType<GeneralLedgerAccount>()
                        .Where(x => !string.IsNullOrWhiteSpace(x.Name))
                        .GroupBy(x => new { x.Code, x.Name, x.Category })
                        .Any(x => x.Count() > 1);

                    if (duplicates)
                    {
                        // The warning strip links to the find-and-merge page for this file.
                        using (Div(style: "background-color: #ffffee; padding: 5px 10px; font-size: 11px; color: #444; border-top: 1px solid #ddd"))
                        {
                            Write(Strings.ThereAreDuplicatesInThisView);

                            using (A(new ChartOfAccountsFindAndMerge { FileID = FileID }.ToUrl(), @class: "btn btn-default btn-xs", style: "margin-left: 5px"))
                            {
                                Write(Strings.FindAndMerge);
                            }
                        }
                    }
                }

				// Renders one category panel. It captures accounts, the three column flags,
				// taxCodes and referrer from the enclosing scope. A null argument selects accounts
				// whose category converts to 0.
				Action<ChartOfAccountsCategory?> display = category =>
				{
                    // Zero stands for "no category". The filters below compare each account's
                    // category as an int against this value.
                    var categoryInt = 0;

                    if (category != null)
                    {
                        categoryInt = (int)category;
                    }

                    // A zero-valued panel is skipped entirely unless some account is Undefined.
                    // Panels for other categories always render, even when empty.
                    if (categoryInt == 0)
                    {
                        if (accounts.Values.Any(x => x.Category == ChartOfAccountsCategory.Undefined) == false)
                        {
                            return;
                        }
                    }

                    using (Div(@class: "panel panel-default"))
                    {
                        using (Div(@class: "panel-heading"))
                        {
                            using (Span(@class: "header"))
                            {
                                if (category != null)
                                {
                                    Write(category.Value.ToDisplayString());
                                }
                                else
                                {
                                    Write("-");
                                }
                            }

                            // Only real categories get a New account button. category.Value is
                            // non-null here because a non-zero categoryInt was only set from a
                            // non-null category.
                            if (categoryInt != 0)
                            {
                                using (A(new GeneralLedgerAccountForm { FileID = FileID, Category = category.Value, Referrer = referrer }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px"))
                                {
                                    Write(Strings.New_account);
                                }
                            }
                        }

                        // An empty category shows a placeholder instead of a table.
                        if (accounts.Values.Any(x => (int)x.Category == categoryInt) == false)
                        {
                            using (Div(@class: "well", style: "text-align: center; padding: 50px"))
                            using (Span(style: "color: #ccc; font-size: 18px; font-weight: bold; text-shadow: 1px 1px 0px #fff"))
                            {
                                Write(Strings.NoAccounts);

                                // Returning from the delegate still disposes the enclosing Span
                                // and Div blocks, so the markup stays closed and no table is
                                // written.
                                return;
                            }
                        }

                        using (Table(@class: "table table-striped"))
                        {
                            using (THead())
                            using (Tr())
                            {
                                // The first column has an icon header and holds each row's edit
                                // button.
                                using (Th(style: "text-align: center"))
                                {
                                    Img("resources/webalys/_16px/edition-35.png");
                                }

                                if (code)
                                {
                                    using (Th(style: "text-align: center; width: 1px; white-space: nowrap"))
                                    {
                                        Write(Strings.Code);
                                    }
                                }

                                using (Th())
                                {
                                    Write(Strings.Name);
                                }

                                if (taxCode)
                                {
                                    using (Th(style: "text-align: center; width: 1px; white-space: nowrap"))
                                    {
                                        Write(Strings.TaxCode);
                                    }
                                }

                                if (transactions)
                                {
                                    using (Th(style: "text-align: center; width: 1px; white-space: nowrap"))
                                    {
                                        Write(Strings.Transactions);
                                    }
                                }
                            }

                            // Accounts without a code sort as the largest int, so they follow
                            // coded accounts and are then ordered by name. For example, codes 200
                            // and 100 with uncoded "Bank" and "Alpha" sort as 100, 200, Alpha,
                            // Bank.
                            foreach (var account in accounts.Values.Where(x => (int)x.Category == categoryInt).OrderBy(x => x.Code ?? int.MaxValue).ThenBy(x => x.Name))
                            {
                                using (Tr())
                                {
                                    using (Td(style: "width: 1px; text-align: center; white-space: nowrap"))
                                    {
                                        // General ledger accounts open GeneralLedgerAccountForm.
                                        // Other accounts open ControlAccountForm with their
                                        // SystemName passed as Placeholder.
                                        if (account.IsGeneralLedgerAccount)
                                        {
                                            using (A(new GeneralLedgerAccountForm { FileID = FileID, Key = account.Key, Referrer = referrer }.ToUrl(), @class: "btn-xs btn-default btn"))
                                            {
                                                Write(Strings.Edit);
                                            }
                                        }
                                        else
                                        {
                                            using (A(new ControlAccountForm { FileID = FileID, Key = account.Key, Placeholder = account.SystemName, Referrer = referrer }.ToUrl(), @class: "btn-xs btn-default btn"))
                                            {
                                                Write(Strings.Edit);
                                            }
                                        }
                                    }

                                    // Cells follow the same flags as the headers, so each row has
                                    // as many cells as the header row.
                                    if (code)
                                    {
                                        using (Td(style: "text-align: center; width: 1px"))
                                        {
                                            if (account.Code != null)
                                            {
                                                Write(account.Code.Value.ToString());
                                            }
                                            else
                                            {
                                                Write("-");
                                            }
                                        }
                                    }

                                    using (Td())
                                    {
                                        Write(account.Name);

                                        // For accounts that are not general ledger accounts and
                                        // have been renamed, the SystemName is shown in small grey
                                        // text under the display name.
                                        if (account.IsGeneralLedgerAccount == false && account.SystemName != account.Name)
                                        {
                                            Br();

                                            using (Span(style: "font-size: 10px; color: #999"))
                                            {
                                                Write(account.SystemName);
                                            }
                                        }
                                    }

                                    if (taxCode)
                                    {
                                        using (Td(style: "text-align: center; width: 1px; font-size: 10px; line-height: 20px"))
                                        {
                                            // The lookup is guarded so that a tax code key missing
                                            // from taxCodes prints "-" instead of throwing.
                                            if (account.TaxCode != null && taxCodes.ContainsKey(account.TaxCode.Value))
                                            {
                                                Write(taxCodes[account.TaxCode.Value].Name);
                                            }
                                            else
                                            {
                                                Write("-");
                                            }
                                        }
                                    }

                                    if (transactions)
                                    {
                                        using (Td(style: "text-align: center; width: 1px"))
                                        {
                                            // A zero count leaves the cell blank. A positive count
                                            // links to the account's transaction list, with the
                                            // key cast to Guid and DebitCredit set.
                                            var count = account.Transactions.Length;

                                            if (count > 0)
                                            {
                                                using (A(new AccountTransactions { FileID = FileID, Account = (Guid)account.Key, DebitCredit = true  }.ToUrl()))
                                                {
                                                    Write(count.ToLocalString());
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }};

                // Two-cell layout table. The order of the display calls sets the order of the
                // panels within each column.
                using (Table(style: "width: 100%; margin-top: 20px"))
                using (Tr())
                {
                    using (Td(style: "width: 50%; vertical-align: top; padding: 0px; padding-right: 10px"))
                    {
                        display(ChartOfAccountsCategory.Assets);
                        display(ChartOfAccountsCategory.Liability);
                    }

                    using (Td(style: "width: 50%; vertical-align: top; padding: 0px; padding-left: 10px"))
                    {
                        display(ChartOfAccountsCategory.Equity);
                        display(ChartOfAccountsCategory.Revenue);
                        display(ChartOfAccountsCategory.Expense);
                        // The uncategorised panel comes last and appears only when some account is
                        // Undefined.
                        display(null);
                    }
                }
            }
        }
    }
}
