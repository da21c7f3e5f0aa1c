/*
 * Renders the payslip deduction item form: a name text box bound to Name and an account select
 * bound to Account. The select's options are the general ledger accounts held in the current file.
 * They are grouped by category, the groups are ordered by each category's numeric value, and the
 * accounts in each group are sorted by name with code.
 */
using HttpFramework;
using Manager;
using Manager.Globalization;
using Manager.Model;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.PayslipItems
{
    internal sealed class PayslipDeductionItemForm : Form< PayslipDeductionItem >
    {
        protected override String Text => Strings.PayslipDeductionItem;

        protected override void InnerGet()
        {
            using ( var div1 = Div( @class: "form-group" ) )
            {
                using ( var label1 = Label() )
                {
                    Write( Strings.Name );
                }

                InputText( @class: "form-control input-sm" , style: "width: 200px" , dataBindValue: "value: Name" );
            }

            using ( var div2 = Div( @class: "form-group" ) )
            {
                using ( var label1 = Label() )
                {
                    Write( Strings.Account );
                }

                using ( var div3 = Div( @class: "controls" ) )
                {
                    // Each option's value is the account key as a string, and that is what the
                    // select2data binding passes to Account.
                    using ( var select1 = Select( style: "width: 300px" , dataBindValue: "select2data: Account" , attributes: new Tuple< string , string >( "placeholder" , Strings.PayrollLiabilities ) ) )
                    {
                        // The empty first option gives the select a state with no account chosen.
                        Option();
                        // The Int32 cast sorts groups by number, not by text: categories 2 and 10
                        // give 2 then 10.
                        var generalLedgerAccounts = Enumerable.ToArray( Objects.Get( FileID . Value ) . OfType< GeneralLedgerAccount >()
                            . GroupBy( x => x . Category )
                                .OrderBy( x => (Int32)x . Key )
                        );

                        foreach ( var group in generalLedgerAccounts )
                        {
                            // The group heading is the category's ToString text.
                            using ( var optgroup1 = OptGroup( label: group . Key . ToString() ) )
                                foreach ( var generalLedgerAccount in group.OrderBy(x=>x.NameWithCode) )
                                    Option( value: generalLedgerAccount . Key . ToString() , name: generalLedgerAccount . NameWithCode );
                        }
                    }
                }
            }
        }
    }
}
