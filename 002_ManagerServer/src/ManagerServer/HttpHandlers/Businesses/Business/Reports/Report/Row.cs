/*
 * A labelled report line with one cell per column, in column order.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.Report
{
    using System.Collections.Generic;

    class Row
    {
        public string Name;
        public bool Emphasis;
        public List<Cell> Cells = new List<Cell>();
    }
}
