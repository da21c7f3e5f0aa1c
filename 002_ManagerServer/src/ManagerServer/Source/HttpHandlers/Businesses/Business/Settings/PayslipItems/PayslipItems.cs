/*
 * Renders the payslip items page for one business file as three panels: earnings, deductions and
 * employer contributions. Get first opens a page template and a bordered header box. If any one
 * kind of item has two items with the same non-blank name, the box also shows a notice with a link
 * to the find-and-merge handler. It then builds a lookup of accounts by key once, and each panel
 * uses it to show account names. Each panel reads its items from the file's object store, sorts
 * them by name, and renders either an empty well or a striped table with edit links. An account
 * cell shows a fixed fallback label when the item has no account or its key is not in the lookup.
 */
using HttpFramework;
using Manager.Model;
using ManagerServer.Extensions;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.PayslipItems
{
    /// <summary>
    /// An HtmlResource that only handles GET; it reads items and accounts but writes nothing back
    /// to the store.
    /// </summary>
    internal sealed class PayslipItems : HtmlResource
    {
        /// <summary>
        /// Writes the whole page in statement order, and each element's content goes inside the
        /// using block that opens it. FileID must hold a value, because every store query reads
        /// FileID.Value.
        /// </summary>
        public override void Get()
        {
            // The template gets the PayslipItems string as its title, and everything below is
            // written inside it.
            using (new Template(this, Manager.Globalization.Strings.PayslipItems))
            {
                // This box holds only the grey header bar and, when needed, the duplicates notice;
                // the panels come after it closes.
                using (var div = this.Div(style: "border-radius: 3px; border: 1px solid #ddd;"))
                {
                    using (this.Div(style: "padding: 10px 15px; background-color: #F5F5F5; color: #CCCCCC; box-shadow: 1px 1px 0 #FFFFFF inset; font-size: 14px; font-weight: bold; line-height: 28px; text-shadow: 1px 1px 0 #FFFFFF"))
                        this.Write(Manager.Globalization.Strings.PayslipItems);

                    // Each kind is checked on its own: items whose names are null, empty or
                    // whitespace are dropped, the rest are grouped by exact name, and any group of
                    // two or more shows the notice. For example, earnings named "Bonus", "Bonus"
                    // and "" give a "Bonus" group of 2, so the notice appears. Two blank names
                    // alone do not, and an earnings item and a deduction item that share a name do
                    // not either. The default string equality makes "Bonus" and "bonus" different
                    // names. The || stops at the first kind that has a duplicate.
                    if (this.Objects.Get(this.FileID.Value).OfType<PayslipEarningsItem>().Where(x => !string.IsNullOrWhiteSpace(x.Name)).GroupBy(x => x.Name).Any(x => x.Count() > 1) ||
                        this.Objects.Get(this.FileID.Value).OfType<PayslipDeductionItem>().Where(x => !string.IsNullOrWhiteSpace(x.Name)).GroupBy(x => x.Name).Any(x => x.Count() > 1) ||
                        this.Objects.Get(this.FileID.Value).OfType<PayslipContributionItem>().Where(x => !string.IsNullOrWhiteSpace(x.Name)).GroupBy(x => x.Name).Any(x => x.Count() > 1))
                    {
                        // The notice is a pale yellow strip under the header bar, holding the
                        // warning text and the merge button.
                        using (this.Div(style: "background-color: #ffffee; padding: 5px 10px; font-size: 11px; color: #444; border-top: 1px solid #ddd"))
                        {
                            this.Write(Manager.Globalization.Strings.ThereAreDuplicatesInThisView);

                            // The merge link carries only the FileID, with no Key and no Referrer,
                            // unlike the form links below.
                            var url = new PayslipItemsFindAndMerge
                            {
                                FileID = this.FileID,
                            }.ToUrl();

                            using (this.A(url, @class: "btn btn-default btn-xs", style: "margin-left: 5px"))
                                this.Write(Manager.Globalization.Strings.FindAndMerge);
                        }
                    }
                }

                // Built once and shared by all three panels, so every account cell is a dictionary
                // lookup. ToDictionary throws if two accounts returned by GetAccounts have the
                // same Key.
                var accountsByKey = this.GetAccounts().ToDictionary(x => x.Key);

                // A single-row, two-cell layout. The left cell holds earnings; the right cell
                // stacks deductions above contributions.
                using (var table = this.Table(style: "width: 100%; margin-top: 20px"))
                {
                    using (this.Tr())
                    {
                        using (var td = this.Td(style: "width: 50%; vertical-align: top; padding: 0px; padding-right: 10px"))
                        {
                            // The array is read twice, once by Any and once by the loop. OrderBy
                            // uses the default string comparer, which is culture-sensitive and
                            // puts null names first.
                            var payslipEarningsItems = this.Objects.Get(this.FileID.Value).OfType<PayslipEarningsItem>().OrderBy(x => x.Name).ToArray();

                            using (var div = this.Div(@class: "panel panel-default"))
                            {
                                using (this.Div(@class: "panel-heading"))
                                {
                                    using (this.Span(@class: "header"))
                                        this.Write(Manager.Globalization.Strings.PayslipEarningsItems);

                                    // The New button's link has FileID and Referrer but no Key;
                                    // that missing Key is the only difference from the per-row
                                    // edit links.
                                    var url = new PayslipEarningsItemForm
                                    {
                                        FileID = this.FileID,
                                        Referrer = this.ToReferrer(),
                                    }.ToUrl();

                                    using (this.A(url, @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px"))
                                        this.Write(Manager.Globalization.Strings.NewPayslipItem);
                                }

                                // With no earnings items, the panel shows an empty 274px well
                                // instead of a table, so no header row is written.
                                if (!payslipEarningsItems.Any())
                                {
                                    using (this.Div(@class: "well", style: "text-align: center; height: 274px"))
                                    {
                                    }
                                }
                                else
                                {
                                    using (var tablePayslipEarningsItems = this.Table(@class: "table table-striped"))
                                    {
                                        using (var thead = this.THead())
                                        {
                                            // The icon header sits over the column of Edit
                                            // buttons.
                                            using (this.Th(style: "text-align: center"))
                                                this.Img("resources/webalys/_16px/edition-35.png");

                                            using (this.Th())
                                                this.Write(Manager.Globalization.Strings.Name);

                                            using (this.Th())
                                                this.Write(Manager.Globalization.Strings.ExpenseAccount);
                                        }

                                        // One row per item, in the name order set above.
                                        foreach (var payslipEarningsItem in payslipEarningsItems)
                                        {
                                            using (this.Tr())
                                            {
                                                // The 1px width shrinks the column to fit the Edit
                                                // button.
                                                using (var tdUrl = this.Td(style: "width: 1px"))
                                                {
                                                    // Same form as the New button, plus this item's Key.
                                                    var url = new PayslipEarningsItemForm
                                                    {
                                                        FileID = this.FileID,
                                                        Key = payslipEarningsItem.Key,
                                                        Referrer = this.ToReferrer(),
                                                    }.ToUrl();

                                                    using (this.A(url, @class: "btn-xs btn-default btn"))
                                                        this.Write(Manager.Globalization.Strings.Edit);
                                                }

                                                // The name is written as stored; a blank name gives
                                                // an empty cell.
                                                using (this.Td())
                                                    this.Write(payslipEarningsItem.Name);

                                                using (this.Td())
                                                {
                                                    // The account name is shown only when Account has a
                                                    // value and that key is in accountsByKey. For
                                                    // example, Account null or a key that GetAccounts
                                                    // did not return both write the WagesAndSalaries
                                                    // label. That label is the same one the
                                                    // contributions panel uses for its expense column.
                                                    if (payslipEarningsItem.Account.HasValue && accountsByKey.ContainsKey(payslipEarningsItem.Account.Value))
                                                        this.Write(accountsByKey[payslipEarningsItem.Account.Value].NameWithCode);
                                                    else
                                                        this.Write(Manager.Globalization.Strings.WagesAndSalaries);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The right cell mirrors the left one's style but is padded on its left
                        // side.
                        using (var td = this.Td(style: "width: 50%; vertical-align: top; padding: 0px; padding-left: 10px"))
                        {
                            // Same query and ordering as the earnings list, filtered to deduction
                            // items.
                            var payslipDeductionItems = this.Objects.Get(this.FileID.Value).OfType<PayslipDeductionItem>().OrderBy(x => x.Name).ToArray();

                            using (var div = this.Div(@class: "panel panel-default"))
                            {
                                using (this.Div(@class: "panel-heading"))
                                {
                                    using (this.Span(@class: "header"))
                                        this.Write(Manager.Globalization.Strings.PayslipDeductionItems);

                                    // The deduction New link has the same shape as the earnings
                                    // one but targets PayslipDeductionItemForm.
                                    var url = new PayslipDeductionItemForm
                                    {
                                        FileID = this.FileID,
                                        Referrer = this.ToReferrer(),
                                    }.ToUrl();

                                    using (this.A(url, @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px"))
                                        this.Write(Manager.Globalization.Strings.NewPayslipItem);
                                }

                                // An empty deductions list shows a shorter, 100px well.
                                if (!payslipDeductionItems.Any())
                                {
                                    using (this.Div(@class: "well", style: "text-align: center; height: 100px"))
                                    {
                                    }
                                }
                                else
                                {
                                    using (var tablePayslipDeductionItems = this.Table(@class: "table table-striped"))
                                    {
                                        using (var thead = this.THead())
                                        {
                                            using (this.Th(style: "text-align: center"))
                                                this.Img("resources/webalys/_16px/edition-35.png");

                                            using (this.Th())
                                                this.Write(Manager.Globalization.Strings.Name);

                                            // The third column is headed LiabilityAccount,
                                            // matching the fallback label below.
                                            using (this.Th())
                                                this.Write(Manager.Globalization.Strings.LiabilityAccount);
                                        }

                                        foreach (var payslipDeductionItem in payslipDeductionItems)
                                        {
                                            using (this.Tr())
                                            {
                                                using (var tdUrl = this.Td(style: "width: 1px"))
                                                {
                                                    var url = new PayslipDeductionItemForm
                                                    {
                                                        FileID = this.FileID,
                                                        Key = payslipDeductionItem.Key,
                                                        Referrer = this.ToReferrer(),
                                                    }.ToUrl();

                                                    using (this.A(url, @class: "btn-xs btn-default btn"))
                                                        this.Write(Manager.Globalization.Strings.Edit);
                                                }

                                                using (this.Td())
                                                    this.Write(payslipDeductionItem.Name);

                                                using (this.Td())
                                                {
                                                    // Same rule as the earnings account cell, but the
                                                    // fallback label is PayrollLiabilities.
                                                    if (payslipDeductionItem.Account.HasValue && accountsByKey.ContainsKey(payslipDeductionItem.Account.Value))
                                                        this.Write(accountsByKey[payslipDeductionItem.Account.Value].NameWithCode);
                                                    else
                                                        this.Write(Manager.Globalization.Strings.PayrollLiabilities);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Contributions are written in the same right cell after the
                            // deductions panel closes, so the 20px top margin separates the two
                            // panels.
                            var payslipContributionItems = this.Objects.Get(this.FileID.Value).OfType<PayslipContributionItem>().OrderBy(x => x.Name).ToArray();

                            using (var div = this.Div(@class: "panel panel-default", style: "margin-top: 20px"))
                            {
                                using (this.Div(@class: "panel-heading"))
                                {
                                    using (this.Span(@class: "header"))
                                        this.Write(Manager.Globalization.Strings.PayslipContributionItems);

                                    // Contribution items are created and edited through
                                    // PayslipEmployerContributionItemForm, not a form named after
                                    // PayslipContributionItem.
                                    var url = new PayslipEmployerContributionItemForm
                                    {
                                        FileID = this.FileID,
                                        Referrer = this.ToReferrer(),
                                    }.ToUrl();

                                    using (this.A(url, @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px"))
                                        this.Write(Manager.Globalization.Strings.NewPayslipItem);
                                }

                                // An empty contributions list shows a 100px well, like deductions.
                                if (!payslipContributionItems.Any())
                                {
                                    using (this.Div(@class: "well", style: "text-align: center; height: 100px"))
                                    {
                                    }
                                }
                                else
                                {
                                    // This table has four columns, with both an expense account
                                    // and a liability account, so the header and each row must
                                    // keep the same cell order.
                                    using (var tablePayslipContributionItems = this.Table(@class: "table table-striped"))
                                    {
                                        using (var thead = this.THead())
                                        {
                                            using (this.Th(style: "text-align: center"))
                                                this.Img("resources/webalys/_16px/edition-35.png");

                                            using (this.Th())
                                                this.Write(Manager.Globalization.Strings.Name);

                                            using (this.Th())
                                                this.Write(Manager.Globalization.Strings.ExpenseAccount);

                                            using (this.Th())
                                                this.Write(Manager.Globalization.Strings.LiabilityAccount);
                                        }

                                        // Each row writes the edit cell, the name, the expense
                                        // account and the liability account, in that order.
                                        foreach (var payslipContributionItem in payslipContributionItems)
                                        {
                                            using (this.Tr())
                                            {
                                                using (var tdUrl = this.Td(style: "width: 1px"))
                                                {
                                                    var url = new PayslipEmployerContributionItemForm
                                                    {
                                                        FileID = this.FileID,
                                                        Key = payslipContributionItem.Key,
                                                        Referrer = this.ToReferrer(),
                                                    }.ToUrl();

                                                    using (this.A(url, @class: "btn-xs btn-default btn"))
                                                        this.Write(Manager.Globalization.Strings.Edit);
                                                }

                                                using (this.Td())
                                                    this.Write(payslipContributionItem.Name);

                                                using (this.Td())
                                                {
                                                    // The expense cell follows the earnings rule and
                                                    // falls back to WagesAndSalaries.
                                                    if (payslipContributionItem.ExpenseAccount.HasValue && accountsByKey.ContainsKey(payslipContributionItem.ExpenseAccount.Value))
                                                        this.Write(accountsByKey[payslipContributionItem.ExpenseAccount.Value].NameWithCode);
                                                    else
                                                        this.Write(Manager.Globalization.Strings.WagesAndSalaries);
                                                }

                                                // The liability cell is resolved separately, so one
                                                // of the two account cells can show a real account
                                                // while the other shows its fallback.
                                                using (this.Td())
                                                {
                                                    // The liability cell follows the deductions rule and
                                                    // falls back to PayrollLiabilities.
                                                    if (payslipContributionItem.LiabilityAccount.HasValue && accountsByKey.ContainsKey(payslipContributionItem.LiabilityAccount.Value))
                                                        this.Write(accountsByKey[payslipContributionItem.LiabilityAccount.Value].NameWithCode);
                                                    else
                                                        this.Write(Manager.Globalization.Strings.PayrollLiabilities);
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
