/*
 * One report figure; HttpHandler, when set, is what the figure links to.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.Report
{
    sealed class Cell
    {
        public decimal? Value;
        public HttpHandler HttpHandler;
    }
}
