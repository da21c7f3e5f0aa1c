/*
 * Serves JSON for a searchable dropdown. It merges the keys and names of the file's
 * SalesInvoicePrintTemplate and ViewTemplate objects, sorts them by name, and keeps those whose
 * name contains Term, ignoring case. It returns one page of up to 10 results with a "more" flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Manager.Model;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.HtmlThemes
{
  internal sealed class HtmlThemeAutocomplete : HtmlResource
  {
    public string Term;
    public int Page;

    public override void Get()
    {
      Response.ContentType = "text/json";

      var array = new List<Tuple<Guid, string>>();
      array.AddRange(Objects.Get<SalesInvoicePrintTemplate>(FileID.Value).OfType<SalesInvoicePrintTemplate>().Select(x => new Tuple<Guid, string>(x.Key, x.Name)));
      array.AddRange(Objects.Get<ViewTemplate>(FileID.Value).OfType<ViewTemplate>().Select(x => new Tuple<Guid, string>(x.Key, x.Name)));
      array = array.OrderBy(x => x.Item2).ToList();

      if (!string.IsNullOrWhiteSpace(Term))
      {
        array = array.Where(x => x.Item2.Contains(Term, StringComparison.CurrentCultureIgnoreCase)).ToList();
      }

      // Page is 1-based. For example, Page 3 skips 20 entries.
      array = array.Skip((Page - 1) * 10).ToList();

      // "more" is true whenever 10 or more entries remain from this page's start onward.
      Write("{ \"more\": " + (array.Count < 10 ? "false" : "true") + ", \"results\": [");
      // Names are escaped as JS strings; ids are the objects' Guid keys.
      Write(String.Join(", ", array.Take(10).Select(x => "{ \"id\": \"" + x.Item1.ToString() + "\", \"text\": " + x.Item2.EncodeJsString() + " }").ToArray()));
      Write("]}");
    }
  }
}
