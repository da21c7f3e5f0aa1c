/*
 * Lists the production orders of the current business file in a Table2 grid, newest date first,
 * with Date and Description columns. A title button creates a new order, and each row links to
 * ProductionOrderForm to edit the order and to ProductionOrderView to view it.
 */
using System;
using HttpFramework;
using System.Linq;
using Manager;
using Manager.Model;
using Manager.Globalization;
using Model = Manager.Model;

namespace ManagerServer.HttpHandlers.Businesses.Business.ProductionOrders
{
    sealed class ProductionOrders : Table2
    {
        protected override string GetTitle()
        {
            return Strings.ProductionOrders;
        }

        /// <summary>
        /// The new-order form gets no Key, so its PreGet treats it as a new order, and it takes
        /// this list as its referrer.
        /// </summary>
        protected override TitleButton[] GetPrimaryButtons()
        {
            Guid referrer = ToReferrer();
            return new TitleButton[] {
                new TitleButton() { Name = Strings.NewProductionOrder, HttpHandler = new ProductionOrderForm() { FileID = FileID, Referrer = referrer } } };
        }

        protected override Column[] GetColumns()
        {
            return new Column[] {
                new Column() { Name = Strings.Date, Type = typeof(DateTime) },
                new Column() { Name = Strings.Description }
            };
        }

        protected override Row[] GetRows()
        {
            // The referrer is computed once and shared by every row's edit link.
            var referrer = ToReferrer();
            var productionOrders = Objects.Get(FileID.Value).OfType<Model.ProductionOrder>()
                .OrderByDescending(x => x.Date).ToArray();
            // One row per order, in the same order as the sorted array.
            var rows = new Row[productionOrders.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                var productionOrder = productionOrders[i];
                // A row's date cell is flagged when the order is dated after today; the view link
                // carries no referrer, unlike the edit link.
                rows[i] = new Row()
                {
                    Edit = new ProductionOrderForm()
                    {
                        FileID = FileID,
                        Key = productionOrder.Key,
                        Referrer = referrer
                    },
                    View = new ProductionOrderView()
                    {
                        FileID = FileID,
                        Key = productionOrder.Key
                    },
                    Cells = new Cell[] {
                        new Cell() { Value = productionOrder.Date, IsFlagged = productionOrder.Date > DateTimeWithTimeZone.Today },
                        new Cell() { Value = productionOrder.Description }}
                };
            }
            return rows;
        }
    }
}
