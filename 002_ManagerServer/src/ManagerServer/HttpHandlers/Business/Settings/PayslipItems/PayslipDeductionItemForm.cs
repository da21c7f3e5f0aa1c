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
            using ( var div1 = Div( Class: "form-group" ) )
            {
                using ( var label1 = Label() )
                {
                    Write( Strings.Name );
                }

                InputText( Class: "form-control input-sm" , Style: "width: 200px" , Data: "value: Name" );
            }

            using ( var div2 = Div( Class: "form-group" ) )
            {
                using ( var label1 = Label() )
                {
                    Write( Strings.Account );
                }

                using ( var div3 = Div( Class: "controls" ) )
                {
                    using ( var select1 = Select( Style: "width: 300px" , Data: "select2data: Account" , Attributes: new Tuple< string , string >( "placeholder" , Strings.PayrollLiabilities ) ) )
                    {
                        Option();
                        var generalLedgerAccounts = Enumerable.ToArray( Objects.Get( FileID . Value ) . OfType< GeneralLedgerAccount >()
                            . GroupBy( x => x . Category )
                                .OrderBy( x => (Int32)x . Key )
                        );

                        foreach ( var group in generalLedgerAccounts )
                        {
                            using ( var optgroup1 = OptGroup( Label: group . Key . ToString() ) )
                                foreach ( var generalLedgerAccount in group.OrderBy(x=>x.NameWithCode) )
                                    Option( Value: generalLedgerAccount . Key . ToString() , Content: generalLedgerAccount . NameWithCode );
                        }
                    }
                }
            }
        }
    }
}
