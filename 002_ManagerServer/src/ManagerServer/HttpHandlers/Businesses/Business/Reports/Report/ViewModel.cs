/*
 * Everything a report view renders. Row cells line up with Columns by index, and WholeNumbers
 * follows the report's Rounding.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.Report
{
    using System.Collections.Generic;

    sealed class ViewModel
    {
        public string Title;
        public string Subtitle;
        public string Footer;
        public bool WholeNumbers;
        public bool ShowZeroes;
        public List<Column> Columns = new List<Column>();
        public List<Row> Rows = new List<Row>();
    }
}
