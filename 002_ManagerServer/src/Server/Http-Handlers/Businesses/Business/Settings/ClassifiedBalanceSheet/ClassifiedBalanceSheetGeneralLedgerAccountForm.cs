/*
 * Renders an update-only edit form for a general ledger account in the classified balance sheet
 * settings, with the same markup as the control account form. The caller fills Name and Category,
 * and InnerGet turns them into a name field plus, for asset or liability accounts only, a select
 * listing that category's balance sheet groups. The groups are loaded from the objects of the
 * current FileID and ordered by their Position.
 */
using Manager.Globalization;
using Manager.Model;
using System.Linq;
using HttpFramework.Html;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.ClassifiedBalanceSheet
{
    internal sealed class ClassifiedBalanceSheetGeneralLedgerAccountForm : Form<GeneralLedgerAccount>
    {
        /// <summary>
        /// This is shown in the name input as its value argument and is not updated by this class.
        /// </summary>
        public string Name;

        /// <summary>
        /// Only Assets and Liability add a group select. Any other value renders just the name
        /// field.
        /// </summary>
        public ChartOfAccountsCategory Category;

        protected override string Text
        {
            get
            {
                return Strings.Account;
            }
        }

        protected override bool IsUpdateOnly
        {
            get
            {
                return true;
            }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Name);
                }

                using (Div(@class: "controls"))
                {
                    InputText(null, "form-control input-sm", null, "width: 300px", null, Name, true);
                }
            }

            // A single Category can satisfy only one of the two checks, so the form never shows
            // both group selects.
            if (Category == ChartOfAccountsCategory.Assets)
            {
                using (Div(@class: "form-group"))
                {
                    using (Label())
                    {
                        Write(Strings.Group);
                    }

                    using (Div(@class: "controls"))
                    {
                        using (Select(style: "width: 200px", dataBindValue: "select2data: ClassifiedBalanceSheetAssetGroup"))
                        {
                            // This empty-argument option precedes the stored groups in the list.
                            Option();

                            // Missing positions count as 0. For example, groups at 1, null and 3
                            // appear as null, 1, 3, and equal positions stay in stored order.
                            foreach (ClassifiedBalanceSheetAssetGroup classifiedBalanceSheetAssetGroup in (from x in this.Objects.Get(FileID.Value).OfType<ClassifiedBalanceSheetAssetGroup>()
                                                                                                           orderby x.Position ?? 0
                                                                                                           select x).ToArray())
                            {
                                // The Key, converted to text, becomes the option value seen by the
                                // binding, while Name is the displayed text.
                                Option(value: classifiedBalanceSheetAssetGroup.Key.ToString(), name: classifiedBalanceSheetAssetGroup.Name);
                            }
                        }
                    }
                }
            }


            // Same structure as the asset branch, but it reads liability groups and binds to the
            // liability group name.
            if (Category == ChartOfAccountsCategory.Liability)
            {
                using (Div(@class: "form-group"))
                {
                    using (Label())
                    {
                        Write(Strings.Group);
                    }

                    using (Div(@class: "controls"))
                    {
                        using (Select(style: "width: 200px", dataBindValue: "select2data: ClassifiedBalanceSheetLiabilityGroup"))
                        {
                            Option();

                            foreach (ClassifiedBalanceSheetLiabilityGroup classifiedBalanceSheetLiabilityGroup in (from x in this.Objects.Get(FileID.Value).OfType<ClassifiedBalanceSheetLiabilityGroup>()
                                                                                                                   orderby x.Position ?? 0
                                                                                                                   select x).ToArray())
                            {
                                // Each liability group contributes one option, keyed and labelled
                                // the same way as the asset groups.
                                Option(value: classifiedBalanceSheetLiabilityGroup.Key.ToString(), name: classifiedBalanceSheetLiabilityGroup.Name);
                            }
                        }
                    }
                }
            }
        }
    }
}
