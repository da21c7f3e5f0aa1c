/*
 * Renders a settings page that shows how asset and liability accounts are classified into groups
 * on the balance sheet. The left column lists the stored asset and liability groups, each with
 * edit and new-group links, and lists the asset and liability accounts with the name of the group
 * each belongs to. The right column writes a preview layout of the balance sheet with group
 * headings, account names, equity accounts and total labels, but no amounts. One filtered account
 * array and two key-to-group dictionaries are built first and shared by every section. Each edit
 * link carries FileID, the record's Key and a referrer back to this page.
 */
using System;
using System.Linq;
using System.Net;
using HttpFramework;
using HttpFramework.Html;
using Manager;
using Manager.Globalization;
using Manager.Model;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.ClassifiedBalanceSheet
{
    internal sealed class ClassifiedBalanceSheet : HtmlResource
    {
        public override void Get()
        {
            // Everything written below is emitted inside this using block, so the whole page body
            // lies within the template opened with the balance sheet title.
            using (new Template(this, Strings.ClassifiedBalanceSheet))
            {
                // The Suspense account is dropped, and only Assets, Liability and Equity accounts
                // are kept, so accounts of any other category never appear on this page. ToArray
                // evaluates the filter once, because the array is queried again for each section
                // and for each group in the preview.
                var accounts = ManagerServer.Extensions.Accounts.GetAccounts(this).Where(x => x.Key != Manager.Model.ChartOfAccounts.Suspense).Where(x => x.Category == ChartOfAccountsCategory.Assets || x.Category == ChartOfAccountsCategory.Liability || x.Category == ChartOfAccountsCategory.Equity).ToArray();

                // Asset groups are read from the object store of the current file by their runtime
                // type.
                var assetGroups = Objects.Get(FileID.Value).OfType<ClassifiedBalanceSheetAssetGroup>().ToArray();
                // The dictionary lets an account's stored group key be turned into the group's
                // name. ToDictionary throws on a duplicate Key, which would fail the whole page.
                var assetGroupLookup = assetGroups.ToDictionary(x => x.Key);

                var liabilityGroups = Objects.Get(FileID.Value).OfType<ClassifiedBalanceSheetLiabilityGroup>().ToArray();
                var liabilityGroupLookup = liabilityGroups.ToDictionary(x => x.Key);

                using (Div(null, null, "padding: 10px 15px; border-radius: 3px; border: 1px solid #ddd; background-color: #F5F5F5; box-shadow: 1px 1px 0 #FFFFFF inset; color: #CCCCCC; font-size: 14px; font-weight: bold; line-height: 28px; text-shadow: 1px 1px 0 #FFFFFF")) Write("Classified Balance Sheet");

                using (Table(null, null, "width: 100%; margin-top: 20px"))
                using (Tr())
                {
                    using (var td = Td(null, null, "width: 40%; vertical-align: top; padding: 0px; padding-right: 10px"))
                    {
                        using (Div(null, "panel panel-default"))
                        {
                            using (Div(null, "panel-heading"))
                            {
                                using (Span(null, "header")) Write(Strings.AssetGroups);

                                // The link leaves Key unset, unlike the edit links in the rows
                                // below. That is the only difference between the create link and
                                // the edit links; both carry the referrer back to this page.
                                using (A(new ClassifiedBalanceSheetAssetGroupForm { FileID = FileID, Referrer = ToReferrer() }.ToUrl(), null, "btn btn-default btn-sm", "font-weight: bold; margin-left: 10px")) Write(Strings.NewGroup);
                            }

                            // When no asset groups are stored, a placeholder is shown instead of
                            // an empty table. The asset accounts panel below is still drawn.
                            if (!assetGroups.Any())
                            {
                                using (Div(null, "well", "text-align: center; padding: 50px")) using (Span(null, null, "color: #ccc; font-size: 18px; font-weight: bold; text-shadow: 1px 1px 0px #fff")) Write(Strings.Empty);
                            }
                            else
                            {
                                using (Table(null, "table table-striped"))
                                {
                                    using (THead())
                                    using (Tr())
                                    {
                                        using (Th(null, null, "text-align: center")) Img("resources/webalys/_16px/edition-35.png");
                                        using (Th(null, null, "text-align: center")) Write("#");
                                        using (Th()) Write(Strings.Name);
                                    }

                                    // Groups are sorted by Position, with a missing Position
                                    // counted as 0, and then by Name. For example, groups "B" (no
                                    // position), "X" (2) and "A" (no position) are listed as A, B,
                                    // X.
                                    foreach (var assetGroup in assetGroups.OrderBy(x => x.Position ?? 0).ThenBy(x => x.Name))
                                    {
                                        using (Tr())
                                        {
                                            using (Td(null, null, "width: 1px; text-align: center; white-space: nowrap")) using (A(new ClassifiedBalanceSheetAssetGroupForm { FileID = FileID, Key = assetGroup.Key, Referrer = ToReferrer() }.ToUrl(), null, "btn-xs btn-default btn")) Write(Strings.Edit);
                                            // A missing Position is shown as 0, which matches the
                                            // value the sort above uses for it.
                                            using (Td(null, null, "width: 1px; text-align: center; white-space: nowrap")) Write(assetGroup.Position.HasValue ? assetGroup.Position.ToString() : "0");
                                            // Group names are HTML-encoded. Write emits raw
                                            // markup, as the "&nbsp;" writes further down rely on,
                                            // so names are escaped before they are written.
                                            using (Td()) Write(WebUtility.HtmlEncode(assetGroup.Name));
                                        }
                                    }
                                }
                            }
                        }

                        using (Div(null, "panel panel-default"))
                        {
                            using (Div(null, "panel-heading")) using (Span(null, "header")) Write(Strings.AssetAccounts);

                            using (Table(null, "table table-striped"))
                            {
                                using (THead())
                                using (Tr())
                                {
                                    using (Th(null, null, "text-align: center")) Img("resources/webalys/_16px/edition-35.png");
                                    using (Th()) Write(Strings.Name);
                                    using (Th()) Write(Strings.Group);
                                }

                                // Rows are sorted by NameWithCode but show only Name, so the order
                                // can follow account codes rather than the names displayed.
                                foreach (var account in accounts.Where(x => x.Category == ChartOfAccountsCategory.Assets).OrderBy(x => x.NameWithCode))
                                {
                                    using (Tr())
                                    {
                                        // The if/else is the body of the cell's using, so the cell
                                        // holds exactly one link. General ledger accounts open the
                                        // general-ledger-account form and all other accounts open
                                        // the control-account form. Both forms get the account's
                                        // name, its category and its key, so the one form type can
                                        // serve both asset and liability accounts.
                                        using (Td(null, null, "width: 1px; text-align: center; white-space: nowrap")) if (account.IsGeneralLedgerAccount) using (A(new ClassifiedBalanceSheetGeneralLedgerAccountForm { FileID = FileID, Name = account.Name, Category = ChartOfAccountsCategory.Assets, Key = account.Key, Referrer = ToReferrer() }.ToUrl(), null, "btn-xs btn-default btn")) Write(Strings.Edit); else using (A(new ClassifiedBalanceSheetControlAccountForm { FileID = FileID, Name = account.Name, Category = ChartOfAccountsCategory.Assets, Key = account.Key, Referrer = ToReferrer() }.ToUrl(), null, "btn-xs btn-default btn")) Write(Strings.Edit);
                                        using (Td()) Write(WebUtility.HtmlEncode(account.Name));
                                        // The group cell stays empty when the account has no
                                        // group, or when its stored key matches none of the loaded
                                        // asset groups. This check avoids the exception a missing
                                        // dictionary key would raise.
                                        using (Td()) if (account.ClassifiedBalanceSheetAssetGroup.HasValue && assetGroupLookup.ContainsKey(account.ClassifiedBalanceSheetAssetGroup.Value)) Write(WebUtility.HtmlEncode(assetGroupLookup[account.ClassifiedBalanceSheetAssetGroup.Value].Name));
                                    }
                                }
                            }
                        }

                        // The liability panels repeat the asset panels, using the liability group
                        // type, its lookup dictionary and the liability group key on each account.
                        using (Div(null, "panel panel-default"))
                        {
                            using (Div(null, "panel-heading"))
                            {
                                using (Span(null, "header")) Write(Strings.LiabilityGroups);

                                using (A(new ClassifiedBalanceSheetLiabilityGroupForm { FileID = FileID, Referrer = ToReferrer() }.ToUrl(), null, "btn btn-default btn-sm", "font-weight: bold; margin-left: 10px")) Write(Strings.NewGroup);
                            }

                            if (!liabilityGroups.Any())
                            {
                                using (Div(null, "well", "text-align: center; padding: 50px")) using (Span(null, null, "color: #ccc; font-size: 18px; font-weight: bold; text-shadow: 1px 1px 0px #fff")) Write(Strings.Empty);
                            }
                            else
                            {
                                using (Table(null, "table table-striped"))
                                {
                                    using (THead())
                                    using (Tr())
                                    {
                                        using (Th(null, null, "text-align: center")) Img("resources/webalys/_16px/edition-35.png");
                                        using (Th(null, null, "text-align: center")) Write("#");
                                        using (Th()) Write(Strings.Name);
                                    }

                                    // The sort is the same as for asset groups: Position, with a
                                    // missing Position counted as 0, then Name.
                                    foreach (var liabilityGroup in liabilityGroups.OrderBy(x => x.Position ?? 0).ThenBy(x => x.Name))
                                    {
                                        using (Tr())
                                        {
                                            using (Td(null, null, "width: 1px; text-align: center; white-space: nowrap")) using (A(new ClassifiedBalanceSheetLiabilityGroupForm { FileID = FileID, Key = liabilityGroup.Key, Referrer = ToReferrer() }.ToUrl(), null, "btn-xs btn-default btn")) Write(Strings.Edit);
                                            using (Td(null, null, "width: 1px; text-align: center; white-space: nowrap")) Write(liabilityGroup.Position.HasValue ? liabilityGroup.Position.ToString() : "0");
                                            using (Td()) Write(WebUtility.HtmlEncode(liabilityGroup.Name));
                                        }
                                    }
                                }
                            }
                        }

                        using (Div(null, "panel panel-default"))
                        {
                            using (Div(null, "panel-heading")) using (Span(null, "header")) Write(Strings.LiabilityAccounts);

                            using (Table(null, "table table-striped"))
                            {
                                using (THead())
                                using (Tr())
                                {
                                    using (Th(null, null, "text-align: center")) Img("resources/webalys/_16px/edition-35.png");
                                    using (Th()) Write(Strings.Name);
                                    using (Th()) Write(Strings.Group);
                                }

                                foreach (var account in accounts.Where(x => x.Category == ChartOfAccountsCategory.Liability).OrderBy(x => x.NameWithCode))
                                {
                                    using (Tr())
                                    {
                                        // This is the same cell as the asset version, except that
                                        // Category is set to Liability for whichever form is
                                        // linked.
                                        using (Td(null, null, "width: 1px; text-align: center; white-space: nowrap")) if (account.IsGeneralLedgerAccount) using (A(new ClassifiedBalanceSheetGeneralLedgerAccountForm { FileID = FileID, Name = account.Name, Category = ChartOfAccountsCategory.Liability, Key = account.Key, Referrer = ToReferrer() }.ToUrl(), null, "btn-xs btn-default btn")) Write(Strings.Edit); else using (A(new ClassifiedBalanceSheetControlAccountForm { FileID = FileID, Name = account.Name, Category = ChartOfAccountsCategory.Liability, Key = account.Key, Referrer = ToReferrer() }.ToUrl(), null, "btn-xs btn-default btn")) Write(Strings.Edit);
                                        using (Td()) Write(WebUtility.HtmlEncode(account.Name));
                                        // The name is resolved through the liability lookup; an
                                        // unknown or missing key leaves the cell blank.
                                        using (Td()) if (account.ClassifiedBalanceSheetLiabilityGroup.HasValue && liabilityGroupLookup.ContainsKey(account.ClassifiedBalanceSheetLiabilityGroup.Value)) Write(WebUtility.HtmlEncode(liabilityGroupLookup[account.ClassifiedBalanceSheetLiabilityGroup.Value].Name));
                                    }
                                }
                            }
                        }
                    }

                    // The preview takes the remaining 60% of the row. Its panel has min-width 0 so
                    // that a wide report table does not force the column wider.
                    using (var td = Td(null, null, "width: 60%; vertical-align: top; padding: 0px; padding-left: 10px"))
                    using (Div(null, "panel panel-default", "min-width: 0px; width: 100%"))
                    {
                        using (Div(null, "panel-heading")) using (Span(null, "header")) Write(Strings.Preview);

                        using (Div(null, "panel-body well"))
                        using (Div(null, "panel", "font-size: 12px; padding: 30px; min-width: 0"))
                        using (Table(null, "report", "width: 100%"))
                        {
                            using (THead())
                            {
                                using (Tr())
                                using (Th(null, null, "padding: 0px")) using (H3(null, null, "font-weight: bold; text-align: left")) Write(Strings.Balance_sheet);
                                // These header rows hold only non-breaking spaces. They give the
                                // header some height and carry the "underline" class, which marks
                                // a rule under the title.
                                using (Tr(null, "underline")) using (Th()) Write("&nbsp;");
                                using (Tr()) using (Th()) Write("&nbsp;");
                            }

                            using (TBody())
                            {
                                // Unlike the list on the left, the preview sorts only by Position,
                                // with no name tiebreak. OrderBy is stable, so groups sharing a
                                // Position keep the order in which they came back from the object
                                // store.
                                foreach (var assetGroup in assetGroups.OrderBy(x => x.Position ?? 0))
                                {
                                    using (Tr())
                                    using (Td(null, null, "font-weight: bold")) Write(WebUtility.HtmlEncode(assetGroup.Name));

                                    // The group's accounts are matched by key for each group. An
                                    // asset account with no group, or with a key that no loaded
                                    // group has, appears nowhere in the preview, although it is
                                    // still listed in the left column.
                                    foreach (var account in accounts.Where(x => x.Category == ChartOfAccountsCategory.Assets && x.ClassifiedBalanceSheetAssetGroup.HasValue && x.ClassifiedBalanceSheetAssetGroup.Value == assetGroup.Key).OrderBy(x => x.NameWithCode))
                                    {
                                        using (Tr())
                                        using (Td(null, null, "padding-left: 20px")) Write(WebUtility.HtmlEncode(account.Name));
                                    }

                                    // A blank row separates each group from the next one and from
                                    // the total line.
                                    using (Tr())
                                    using (Td()) Write("&nbsp;");
                                }

                                // The "overline underline" row marks the total line with rules.
                                // The label is built by inserting the Assets string into the
                                // Total_XXX format. No figure is written here, so the preview
                                // shows structure only.
                                using (Tr(null, "overline underline"))
                                using (Td(null, null, "font-weight: bold")) Write(string.Format(Strings.Total_XXX, Strings.Assets));

                                using (Tr())
                                using (Td()) Write("&nbsp;");

                                // Liability groups follow the same layout rules as asset groups:
                                // order by Position only, and only accounts whose key matches the
                                // group.
                                foreach (var liabilityGroup in liabilityGroups.OrderBy(x => x.Position ?? 0))
                                {
                                    using (Tr())
                                    using (Td(null, null, "font-weight: bold")) Write(WebUtility.HtmlEncode(liabilityGroup.Name));

                                    foreach (var account in accounts.Where(x => x.Category == ChartOfAccountsCategory.Liability && x.ClassifiedBalanceSheetLiabilityGroup.HasValue && x.ClassifiedBalanceSheetLiabilityGroup.Value == liabilityGroup.Key).OrderBy(x => x.NameWithCode))
                                    {
                                        using (Tr())
                                        using (Td(null, null, "padding-left: 20px")) Write(WebUtility.HtmlEncode(account.Name));
                                    }

                                    using (Tr())
                                    using (Td()) Write("&nbsp;");
                                }

                                // The net assets line follows the liability groups. Like the
                                // assets total, it is written with rules and no amount.
                                using (Tr(null, "overline underline"))
                                using (Td(null, null, "font-weight: bold")) Write(Strings.Net_assets);

                                using (Tr())
                                using (Td()) Write("&nbsp;");

                                using (Tr())
                                using (Td(null, null, "font-weight: bold")) Write(Strings.Equity);

                                // Equity accounts are not grouped. Every Equity account from the
                                // filtered array is listed under one fixed heading, ordered by
                                // NameWithCode.
                                foreach (var account in accounts.Where(x => x.Category == ChartOfAccountsCategory.Equity).OrderBy(x => x.NameWithCode))
                                {
                                    using (Tr())
                                    using (Td(null, null, "padding-left: 20px")) Write(WebUtility.HtmlEncode(account.Name));
                                }

                                using (Tr())
                                using (Td()) Write("&nbsp;");

                                // This line closes the preview with the equity total label,
                                // formatted the same way as the assets total.
                                using (Tr(null, "overline underline"))
                                using (Td(null, null, "font-weight: bold")) Write(string.Format(Strings.Total_XXX, Strings.Equity));
                            }
                        }
                    }
                }
            }
        }
    }
}
