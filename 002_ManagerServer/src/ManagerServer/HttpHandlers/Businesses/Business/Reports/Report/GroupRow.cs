namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.Report
{
    using System.Collections.Generic;

    // a heading with its rows, and their total when Total; a group marked IsLess counts negative in its parent's total
    sealed class GroupRow : Row
    {
        public bool Total;
        public string TotalLabel;
        public bool IsLess;
        public List<Row> Rows = new List<Row>();
    }
}
