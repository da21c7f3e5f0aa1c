/*
 * Form for a statement of changes in equity; when no Key is set, as with the list page's New
 * Report link, it gives the new report a starting period of today.
 */
using HttpFramework;
using HttpFramework.Html;
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.StatementOfChangesInEquity
{
	internal sealed class StatementOfChangesInEquityForm : PeriodsReportForm<Manager.Model.StatementOfChangesInEquity>
	{
		protected override string Text { get { return Strings.StatementOfChangesInEquity; } }

		protected override void PreGet(Manager.Model.StatementOfChangesInEquity o)
		{
			if (Key == null)
				if (Key == null)
				{
					// One period with From and To both today, a single-day range.
					o.Periods = new Manager.Model.StatementOfChangesInEquity.Period[]
					{
						new Manager.Model.StatementOfChangesInEquity.Period() { From = DateTimeWithTimeZone.Today, To = DateTimeWithTimeZone.Today },
					};
				}
		}
	}
}
