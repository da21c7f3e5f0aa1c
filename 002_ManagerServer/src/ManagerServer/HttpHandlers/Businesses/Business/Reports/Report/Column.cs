namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.Report
{
    sealed class Column
    {
        public string Name;
        public NumberStyle NumberStyle;
        public bool IsBold;

        // a total of the column under the report
        public bool Total;

        public bool ShowZero;

        // no total of the column under groups
        public bool HideGroupTotal;
    }
}
