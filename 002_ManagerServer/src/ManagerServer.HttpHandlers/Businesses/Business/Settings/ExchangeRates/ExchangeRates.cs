/*
 * Lists exchange rate sets as a table. The columns are the date, one column per active foreign
 * currency ordered by code, and a blank last column. Rows cover sets dated on or after the minimum
 * transaction date, newest first. Each cell is looked up through the general ledger context for
 * that currency and date. An extra row for the minimum date is added when no set exists on it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ManagerServer.Extensions;
using Manager.Model;
using Manager;
using Manager.Query;
using Globalization=Manager.Globalization;
using ExchangeRatesModel=Manager.Model.ExchangeRates;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.ExchangeRates {
    internal sealed class ExchangeRates: Table2 {
        protected override string GetTitle() => Globalization.Strings.ExchangeRates;

        protected override TitleButton[] GetPrimaryButtons() => new[] { new TitleButton { Name=Globalization.Strings.NewExchangeRates, HttpHandler=new ExchangeRateForm { FileID=FileID, Referrer=this.ToReferrer() } }, };

        /// <summary>
        /// Column order must match the cell order built in GetRows: the date, then currencies by
        /// code, then a blank.
        /// </summary>
        protected override Column[] GetColumns() {
            var columns=new List<Column>();
            columns.Add(new Column { Name=Globalization.Strings.Date, Type=typeof(DateTime) });

            var list=Currencies.GetActiveForeignCurrencies(Objects, FileID.Value).OrderBy(x => x.Code);
            foreach (var item in list)
                columns.Add(new Column { Name=item.Code, Type=typeof(decimal) });

            //Last column
            columns.Add(new Column { });

            return columns.ToArray();
        }

        protected override Row[] GetRows() {
            //Get the base currency
            this.GetBaseCurrency(); //This sets the decimal settings

            var minDate=this.GetMinTransactionDate();
            var context=GeneralLedgerContext.GetGeneralLedgerContext(Objects, FileID.Value);
            var enabledCurrencies=Currencies.GetActiveForeignCurrencies(Objects, FileID.Value);

            // Sets dated before the minimum transaction date are not listed at all.
            var rates=Objects.Get(FileID.Value).OfType<ExchangeRatesModel>().Where(x => x.Date>=minDate).OrderByDescending(x => x.Date).ToArray();

            //Build rows
            var rows=new List<Row>();
            var minDateExists=false;

            foreach (var rx in rates) {
                if (rx.Date==minDate) minDateExists=true;

                var row=new Row();
                // Editing opens the stored record by its Key, so PreGet keeps its own date.
                row.Edit=new ExchangeRateForm { FileID=FileID, Referrer=this.ToReferrer(), Key=rx.Key };

                var cells=new List<Cell>();
                cells.Add(new Cell { Value=rx.Date });

                //Get the rates
                foreach (var x in enabledCurrencies.OrderBy(x => x.Code))
                    cells.Add(new Cell { Value=context.GetExchangeRate(x.Key, rx.Date) });

                //Last cell
                cells.Add(new Cell { });

                row.Cells=cells.ToArray();

                rows.Add(row);
            }

            //Add empty
            if (!minDateExists) {
                var row=new Row();
                row.Edit=new ExchangeRateForm { FileID=FileID, Date=minDate, Referrer=this.ToReferrer() };

                var cells=new List<Cell>();
                cells.Add(new Cell { Value=minDate });

                foreach (var x in enabledCurrencies.OrderBy(x => x.Code))
                    cells.Add(new Cell { Value=context.GetExchangeRate(x.Key, minDate) });

                //Last cell
                cells.Add(new Cell { });

                row.Cells=cells.ToArray();

                rows.Add(row);
            }

            //Return the rows sorted by date
            return rows.ToArray();
        }
    }
}
