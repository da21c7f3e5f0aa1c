/*
 * Renders the settings page for a multi-step income statement: a left column listing the file's
 * totals, groups and Revenue or Expense accounts with create and edit links, and a right column
 * previewing the statement's layout by name only. Totals and groups come from the file's stored
 * objects, and accounts come from the Accounts extension. Each set is ordered by Position, with
 * null treated as 0. The hierarchy is walked top-down the same way three times: each total, then
 * the groups whose total key matches it, then the accounts whose group key matches that group.
 * Each walk fills a set of keys and removes every item it places. Whatever is left, meaning items
 * with no link or a link to a missing or unreached parent, is listed afterwards in a trailing
 * section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HttpFramework;
using Manager;
using Manager.Globalization;
using Manager.Model;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.MultiStepIncomeStatement
{
    /// <summary>
    /// Each using block opens one element and the block's end closes it, so the nesting of the
    /// blocks mirrors the nesting of the generated HTML.
    /// </summary>
    sealed class MultiStepIncomeStatement : HtmlResource
    {
        /// <summary>
        /// Builds the whole page in one pass and writes no objects itself. Every change is made
        /// through the form pages its links point to.
        /// </summary>
        public override void Get() 
        {            
            // Totals are sorted by Position, and a null position sorts as 0. For example,
            // positions 2, null and 1 come out as null, 1, 2. This order fixes the sequence of
            // totals in both panels and in the preview.
            MultiStepIncomeStatementTotal[] totals = (from result in Objects.Get(FileID.Value).OfType<MultiStepIncomeStatementTotal>() orderby result.Position ?? 0 select result).ToArray();
            totals.ToDictionary(result => result.Key);
            // Groups are sorted the same way. Because every later walk filters this array, this
            // order also decides the order of groups inside each total.
            MultiStepIncomeStatementGroup[] groups = (from result in Objects.Get(FileID.Value).OfType<MultiStepIncomeStatementGroup>() orderby result.Position ?? 0 select result).ToArray();
            groups.ToDictionary(result => result.Key);
            // Only Expense and Revenue accounts are kept. They are sorted by Position (null as 0)
            // and then by NameWithCode, so unpositioned accounts appear alphabetically ahead of
            // accounts with positive positions. For example, Sales (null), Rent (null) and Fees
            // (1) sort as Rent, Sales, Fees.
            ManagerServer.Extensions.Accounts.Account[] accounts = (from result in ManagerServer.Extensions.Accounts.GetAccounts(this) where result.Category == ChartOfAccountsCategory.Expense || result.Category == ChartOfAccountsCategory.Revenue orderby result.Position ?? 0, result.NameWithCode select result).ToArray();

            // The template receives the page title, and everything written inside this block forms
            // the page body.
            using(new Template(this, Strings.MultiStepIncomeStatement))
            {
                // Bordered header bar that repeats the page title above the two-column layout.
                using(Div(null, null, "border-radius: 3px; border: 1px solid #ddd;"))
                {
                    using(Div(null, null, "padding: 10px 15px; background-color: #F5F5F5; color: #CCCCCC; box-shadow: 1px 1px 0 #FFFFFF inset; font-size: 14px; font-weight: bold; line-height: 28px; text-shadow: 1px 1px 0 #FFFFFF"))
                    {
                        Write(Strings.MultiStepIncomeStatement);
                    }
                }

                // One-row layout table: the left cell (40%) holds the three editing lists and the
                // right cell (60%) holds the preview.
                using(Table(null, null, "width: 100%; margin-top: 20px"))
                {
                    using(Tr())
                    {
                        using(Td(null, null, "width: 40%; vertical-align: top; padding: 0px; padding-right: 10px"))
                        {
                            using(Div(null, "panel panel-default"))
                            {
                                using(Div(null, "panel-heading"))
                                {
                                    using(Span(null, "header"))
                                    {
                                        Write(Strings.Totals);
                                    }

                                    // Opens the total form with only FileID and Referrer set. The
                                    // missing Key is the only difference from the per-row edit
                                    // links below.
                                    using(A(new MultiStepIncomeStatementTotalForm { FileID = FileID, Referrer = ToReferrer() }.ToUrl(), null, "btn btn-default btn-sm", "font-weight: bold; margin-left: 10px"))
                                    {
                                        Write(Strings.NewTotal);
                                    }
                                }

                                using(Table(null, "table table-striped"))
                                {
                                    using(THead())
                                    {
                                        using(Tr())
                                        {
                                            // Icon heading over the column of Edit buttons. The
                                            // "#" column holds each item's position.
                                            using(Th(null, null, "text-align: center")) Img("resources/webalys/_16px/edition-35.png");
                                            using(Th()) Write("#");
                                            using(Th()) Write(Strings.Name);
                                        }
                                    }

                                    // One row per total, in the sorted order from the top of Get.
                                    foreach(var total in totals)
                                    {
                                        using(Tr())
                                        {
                                            using(Td(null, null, "width: 1px; text-align: center; white-space: nowrap"))
                                            {
                                                // The edit link carries the total's Key, so the form
                                                // is opened for this specific total.
                                                using(A(new MultiStepIncomeStatementTotalForm { FileID = FileID, Key = total.Key, Referrer = ToReferrer() }.ToUrl(), null, "btn-xs btn-default btn"))
                                                {
                                                    Write(Strings.Edit);
                                                }
                                            }

                                            // Shows Position ?? 0, so an unset position displays
                                            // as 0, which matches where the sort placed it.
                                            using(Td(null, null, "width: 1px; text-align: center; white-space: nowrap")) Write((total.Position ?? 0).ToString());
                                            // The name is HTML-encoded so characters such as < or
                                            // & display as text instead of being read as markup.
                                            using(Td()) Write(System.Net.WebUtility.HtmlEncode(total.Name));
                                        }
                                    }
                                }
                            }

                            using(Div(null, "panel panel-default"))
                            {
                                using(Div(null, "panel-heading"))
                                {
                                    using(Span(null, "header"))
                                    {
                                        Write(Strings.Groups);
                                    }

                                    // Opens the group form without a Key, in the same way as the
                                    // New total link.
                                    using(A(new MultiStepIncomeStatementGroupForm { FileID = FileID, Referrer = ToReferrer() }.ToUrl(), null, "btn btn-default btn-sm", "font-weight: bold; margin-left: 10px"))
                                    {
                                        Write(Strings.NewGroup);
                                    }
                                }

                                using(Table(null, "table table-striped"))
                                {
                                    using(THead())
                                    {
                                        using(Tr())
                                        {
                                            using(Th(null, null, "text-align: center")) Img("resources/webalys/_16px/edition-35.png");
                                            using(Th()) Write("#");
                                            using(Th()) Write(Strings.Name);
                                            using(Th()) Write(Strings.Total);
                                        }
                                    }

                                    // Starts with every group key. The walk below removes each
                                    // group it places under a total, leaving only the unplaced
                                    // ones.
                                    HashSet<Guid> guids = new HashSet<Guid>(groups.Select(result => result.Key));

                                    // Groups are listed total by total, so a group's row position
                                    // depends first on its total's order and then on its own.
                                    foreach(var total in totals)
                                    {
                                        // The whole group array is rescanned for each total.
                                        // Groups with no total fail the HasValue test and are
                                        // skipped here.
                                        foreach(var group in from result in groups where result.MultiStepIncomeStatementTotal.HasValue == true && result.MultiStepIncomeStatementTotal.Value == total.Key select result)
                                        {
                                            // Marks the group as shown so the trailing loop does
                                            // not list it a second time.
                                            guids.Remove(group.Key);

                                            using(Tr())
                                            {
                                                using(Td(null, null, "width: 1px; text-align: center; white-space: nowrap"))
                                                {
                                                    using(A(new MultiStepIncomeStatementGroupForm { FileID = FileID, Key = group.Key, Referrer = ToReferrer() }.ToUrl(), null, "btn-xs btn-default btn"))
                                                    {
                                                        Write(Strings.Edit);
                                                    }
                                                }

                                                using(Td(null, null, "width: 1px; text-align: center; white-space: nowrap")) Write((group.Position ?? 0).ToString());
                                                // Adds the literal "Less: " prefix only when
                                                // IsExpense is exactly true; false or null gives no
                                                // prefix.
                                                using(Td()) { if (group.IsExpense == true) Write("Less: "); Write(System.Net.WebUtility.HtmlEncode(group.Name)); }
                                                using(Td()) Write(System.Net.WebUtility.HtmlEncode(total.Name));
                                            }
                                        }
                                    }

                                    // Leftover groups are those whose total is null or points to a
                                    // key not among the loaded totals. They are listed in group
                                    // order, without the "Less: " prefix and with an empty Total
                                    // cell.
                                    foreach(var group in from result in groups where guids.Contains(result.Key) select result)
                                    {
                                        using(Tr())
                                        {
                                            using(Td(null, null, "width: 1px; text-align: center; white-space: nowrap"))
                                            {
                                                using(A(new MultiStepIncomeStatementGroupForm { FileID = FileID, Key = group.Key, Referrer = ToReferrer() }.ToUrl(), null, "btn-xs btn-default btn"))
                                                {
                                                    Write(Strings.Edit);
                                                }
                                            }

                                            using(Td(null, null, "width: 1px; text-align: center; white-space: nowrap")) Write((group.Position ?? 0).ToString());
                                            using(Td()) Write(System.Net.WebUtility.HtmlEncode(group.Name));
                                            // An empty cell keeps the row at four columns to match
                                            // the header.
                                            using(Td());
                                        }
                                    }
                                }
                            }

                            // The "#" column appears only if at least one account has a position.
                            // The header and every row test this same flag, so the columns stay
                            // aligned.
                            bool position = accounts.Any(result => result.Position != null);

                            using(Div(null, "panel panel-default"))
                            {
                                using(Div(null, "panel-heading"))
                                {
                                    using(Span(null, "header"))
                                    {
                                        Write(Strings.Accounts);
                                    }
                                }

                                using(Table(null, "table table-striped"))
                                {
                                    using(THead())
                                    {
                                        using(Tr())
                                        {
                                            using(Th(null, null, "text-align: center")) Img("resources/webalys/_16px/edition-35.png");

                                            // The header cell is added under the same condition as
                                            // the position cells in the rows below.
                                            if (position) 
                                            {
                                                using(Th()) Write("#");
                                            }
                                            
                                            using(Th()) Write(Strings.Name);
                                            using(Th()) Write(Strings.Group);
                                        }
                                    }

                                    // A fresh key set for this panel, scoped to this block and
                                    // separate from the groups panel's set.
                                    HashSet<Guid> guids = new HashSet<Guid>(accounts.Select(result => result.Key));

                                    foreach(var total in totals)
                                    {
                                        // Repeats the total-then-group walk so accounts are listed
                                        // in the same order as their groups appear above.
                                        foreach(var group in from result in groups where result.MultiStepIncomeStatementTotal.HasValue == true && result.MultiStepIncomeStatementTotal.Value == total.Key select result)
                                        {
                                            // An account is reached only if its group belongs to
                                            // an existing total. Accounts whose group has no total
                                            // are not reached here and fall to the leftover loop.
                                            foreach(var account in from result in accounts where result.MultiStepIncomeStatementGroup.HasValue == true && result.MultiStepIncomeStatementGroup.Value == @group.Key select result)
                                            {
                                                guids.Remove(account.Key);

                                                using(Tr())
                                                {
                                                    using(Td(null, null, "width: 1px; text-align: center; white-space: nowrap"))
                                                    {
                                                        // Accounts with IsGeneralLedgerAccount exactly true
                                                        // open the general ledger account form. False or
                                                        // null opens the control account form. Both links
                                                        // pass the account's Name and Key.
                                                        if (account.IsGeneralLedgerAccount == true)
                                                        {
                                                            using(A(new MultiStepIncomeStatementGeneralLedgerAccountForm { FileID = FileID, Name = account.Name, Key = account.Key, Referrer = ToReferrer() }.ToUrl(), null, "btn-xs btn-default btn"))
                                                            {
                                                                Write(Strings.Edit);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            using(A(new MultiStepIncomeStatementControlAccountForm { FileID = FileID, Name = account.Name, Key = account.Key, Referrer = ToReferrer() }.ToUrl(), null, "btn-xs btn-default btn"))
                                                            {
                                                                Write(Strings.Edit);
                                                            }
                                                        }
                                                    }

                                                    // Writes the position cell only when the header has
                                                    // a "#" column.
                                                    if (position)
                                                    {
                                                        using(Td(null, null, "width: 1px; text-align: center; white-space: nowrap")) Write((account.Position ?? 0).ToString());
                                                    }

                                                    using(Td()) Write(System.Net.WebUtility.HtmlEncode(account.Name));
                                                    // Shows the group's plain name, without the "Less: "
                                                    // prefix used in the groups panel.
                                                    using(Td()) Write(System.Net.WebUtility.HtmlEncode(group.Name));
                                                }
                                            }
                                        }
                                    }

                                    // Leftover accounts are those whose group is null, unknown, or
                                    // not linked to any total. Their Group cell stays empty even
                                    // when a group is set. For example, an account in group G,
                                    // where G has no total, appears here with a blank Group.
                                    foreach(var account in from result in accounts where guids.Contains(result.Key) select result)
                                    {
                                        using(Tr())
                                        {
                                            using(Td(null, null, "width: 1px; text-align: center; white-space: nowrap"))
                                            {
                                                // Chooses the edit form by the same
                                                // IsGeneralLedgerAccount test as the linked accounts
                                                // above.
                                                if (account.IsGeneralLedgerAccount == true)
                                                {
                                                    using(A(new MultiStepIncomeStatementGeneralLedgerAccountForm { FileID = FileID, Name = account.Name, Key = account.Key, Referrer = ToReferrer() }.ToUrl(), null, "btn-xs btn-default btn"))
                                                    {
                                                        Write(Strings.Edit);
                                                    }
                                                }
                                                else
                                                {
                                                    using(A(new MultiStepIncomeStatementControlAccountForm { FileID = FileID, Name = account.Name, Key = account.Key, Referrer = ToReferrer() }.ToUrl(), null, "btn-xs btn-default btn"))
                                                    {
                                                        Write(Strings.Edit);
                                                    }
                                                }
                                            }

                                            if (position)
                                            {
                                                using(Td(null, null, "width: 1px; text-align: center; white-space: nowrap")) Write((account.Position ?? 0).ToString());
                                            }

                                            using(Td()) Write(System.Net.WebUtility.HtmlEncode(account.Name));
                                            // An empty cell keeps the leftover rows the same width
                                            // as the linked ones.
                                            using(Td());
                                        }
                                    }
                                }
                            }
                        }

                        // The right cell previews the statement's structure using names only; no
                        // amounts are computed anywhere in Get.
                        using(Td(null, null, "width: 60%; vertical-align: top; padding: 0px; padding-left: 10px"))
                        {
                            using(Div(null, "panel panel-default", "min-width: 0px; width: 100%"))
                            {
                                using(Div(null, "panel-heading"))
                                {
                                    using(Span(null, "header"))
                                    {
                                        Write(Strings.Preview);
                                    }
                                }

                                using(Div(null, "panel-body well"))
                                {
                                    using(Div(null, "panel", "font-size: 12px; padding: 30px; min-width: 0"))
                                    {
                                        using(Table(null, "report", "width: 100%"))
                                        {
                                            using(THead())
                                            {
                                                using(Tr())
                                                {
                                                    // The report heading is a single cell with the
                                                    // statement title.
                                                    using(Th(null, null, "padding: 0px")) using(H3(null, null, "font-weight: bold; text-align: left")) Write(Strings.Profit_and_loss_statement);
                                                }

                                                // A spacer row with the underline class, filled with
                                                // a non-breaking space entity so the row is not
                                                // empty.
                                                using(Tr(null, "underline"))
                                                {
                                                    using(Th()) Write("&nbsp;");
                                                }

                                                using(Tr())
                                                {
                                                    using(Th()) Write("&nbsp;");
                                                }
                                            }

                                            using(TBody())
                                            {
                                                // A third, independent key set over the accounts,
                                                // used to collect the Unclassified section.
                                                HashSet<Guid> guids = new HashSet<Guid>(accounts.Select(result => result.Key));

                                                // Each total is shown as a block: its groups with
                                                // their accounts first, then the total's own line.
                                                foreach(var total in totals)
                                                {
                                                    // Same group selection as the panels. A total with
                                                    // no groups still prints its total line.
                                                    foreach(var group in from result in groups where result.MultiStepIncomeStatementTotal.HasValue == true && result.MultiStepIncomeStatementTotal.Value == total.Key select result)
                                                    {
                                                        using(Tr())
                                                        {
                                                            using(Td(null, null, "font-weight: bold"))
                                                            {
                                                                // Expense groups get the same "Less: " prefix here
                                                                // as in the groups panel.
                                                                if (group.IsExpense == true) Write("Less: ");
                                                                Write(System.Net.WebUtility.HtmlEncode(group.Name));
                                                            }
                                                        }

                                                        // The comparison between a nullable Guid and a Guid
                                                        // is false when the group is null, so no HasValue
                                                        // test is needed. The accounts selected are the same
                                                        // as in the accounts panel.
                                                        foreach(var account in from result in accounts where result.MultiStepIncomeStatementGroup == @group.Key select result)
                                                        {
                                                            // Removes each placed account so only the accounts
                                                            // that never reach a total remain for Unclassified.
                                                            guids.Remove(account.Key);

                                                            using(Tr())
                                                            {
                                                                using(Td(null, null, "padding-left: 20px"))
                                                                {
                                                                    Write(System.Net.WebUtility.HtmlEncode(account.Name));
                                                                }
                                                            }
                                                        }

                                                        // A blank row follows each group, even when the
                                                        // group has no accounts.
                                                        using(Tr())
                                                        {
                                                            using(Td()) Write("&nbsp;");
                                                        }
                                                    }
                                                                                                            
                                                    // The total's name follows its groups, between the
                                                    // overline and underline rules. For example, total
                                                    // Gross profit with groups Sales and expense Cost of
                                                    // sales renders Sales, its accounts, a blank row,
                                                    // Less: Cost of sales, its accounts, a blank row,
                                                    // and then Gross profit.
                                                    using(Tr(null, "overline underline"))
                                                    {
                                                        using(Td(null, null, "font-weight: bold"))
                                                        {
                                                            Write(System.Net.WebUtility.HtmlEncode(total.Name));
                                                        }
                                                    }

                                                    // A spacer row separates one total's block from the
                                                    // next.
                                                    using(Tr())
                                                    {
                                                        using(Td()) Write("&nbsp;");
                                                    }
                                                }

                                                // The Unclassified heading appears only when at
                                                // least one account was not placed under any total.
                                                // The heading is a literal English string, not taken
                                                // from Strings.
                                                if (guids.Any() == true)
                                                {
                                                    using(Tr())
                                                    {
                                                        using(Td(null, null, "font-weight: bold"))
                                                        {
                                                            Write("Unclassified");
                                                        }
                                                    }

                                                    // Unplaced accounts are listed in the account sort
                                                    // order, indented like the grouped accounts.
                                                    foreach(var account in from result in accounts where guids.Contains(result.Key) select result)
                                                    {
                                                        using(Tr())
                                                        {
                                                            using(Td(null, null, "padding-left: 20px"))
                                                            {
                                                                Write(System.Net.WebUtility.HtmlEncode(account.Name));
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
