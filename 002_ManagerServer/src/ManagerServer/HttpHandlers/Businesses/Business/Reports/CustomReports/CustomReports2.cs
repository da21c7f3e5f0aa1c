/*
 * Serves a page where a user types a SQL-like query over one business's records and gets either an
 * HTML result table or a tab-separated download. Get renders the query box, a Run button and a
 * jQuery script that POSTs the page's inputs to this same URL, then shows the reply in the output
 * div or the error paragraph. Post splits the query on spaces, picks a source from the word after
 * FROM, and applies the WHERE, ORDER BY and SELECT text through System.Linq.Dynamic.Core. The
 * result table holds a form that re-posts the same query with Export set, and that request takes
 * the export branch.
 */
using HttpFramework;
using HttpFramework.Html;
using Manager.Globalization;
using Manager.Model;
using Manager.Query;
using ManagerServer.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Net;
using System.Reflection;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CustomReports
{
    internal sealed class CustomReports2 : HtmlResource
    {
        public override void Get()
        {
            using (new Template(this, Strings.CustomReport))
            {
                // The assembly version is added as a query string, so the script URL changes with
                // each build.
                this.Script("resources/jquery/jquery-1-8-2-min.js?v=" + typeof(Template).Assembly.GetName().Version.ToString());
                this.Script("resources/autosize/jquery-autosize-min.js?v=" + typeof(Template).Assembly.GetName().Version.ToString());
                using (Div(null, "panel panel-default"))
                {
                    using (Div(null, "panel-heading"))
                    {
                        using (Span(null, "header"))
                        {
                            Write(Strings.Query);
                        }
                    }
                    using (Div(null, "panel-body", "background-color: #f9f9f9; padding: 30px; box-shadow: inset 0px 1px 0px #fff;"))
                    {
                        // The name Query matches the FormData field that Post reads, and it also
                        // matches the hidden input used for export.
                        InputText(null, "form-control input-sm", null, "width: 100%", "Query", null, false, "SELECT * FROM ...");
                        // This paragraph stays empty until the script fills it with the response
                        // text of a failed POST.
                        using (P("errorMessage", null, "color: red; font-weight: bold; margin-top: 5px"))
                        {
                        }
                    }
                    using (Div(null, "panel-footer", "padding: 15px 30px"))
                    {
                        Img("resources/ajax-loader.gif", "display: none; margin-right: 10px", null, "ajaxIndicator");
                        InputSubmit("btnSubmit", "btn-success btn", "font-weight: bold", null, null, Strings.Run);
                    }
                }
                // Receives the HTML that Post writes on success.
                this.Div("output");
                using (Script())
                {
                    // The url is this resource's own URL, so the request reaches Post. The button
                    // stays disabled until either callback runs.
                    Write(@"
$('#btnSubmit').click(function() {
    $('#ajaxIndicator').show();
	$('#btnSubmit').attr('disabled', 'disabled');
    $('#errorMessage').html('');
    $('#output').html('');
    $.ajax({
           type: 'POST',
           url: '" + ToUrl() + @"',
           data: $('input').serialize(),
           success: function(data)
           {
                $('#output').html(data);
                $('#btnSubmit').removeAttr('disabled');
                $('#ajaxIndicator').hide();
           },
           error: function(XMLHttpRequest, textStatus, errorThrown)
           {
                $('#ajaxIndicator').hide();
                $('#btnSubmit').removeAttr('disabled');
                $('#errorMessage').html(XMLHttpRequest.responseText);
           }
         });
});
"
                );
                }
            }
        }

        /// <summary>
        /// Answers 400 with a message for an empty query or one not starting with SELECT. Answers
        /// 500 with the exception text for any other failure. Otherwise it writes either the export
        /// rows or the result table.
        /// </summary>
        public override void Post()
        {
            try
            {
				#region Create Query

                var formData = Serialization.Parse<FormData>(Request.Form);

                if (string.IsNullOrWhiteSpace(formData.Query))
                {
                    this.Error("Query cannot be empty");
                    return;
                }

                // The entity replacements turn &gt; and &lt; back into comparison signs. Splitting
                // on single spaces makes each keyword, operator and value its own piece. Example:
                // SELECT Name FROM Customers WHERE Code == "C1" ORDER BY Name gives eleven pieces.
                string[] idPieces = formData.Query.Replace("&gt;", ">").Replace("&lt;", "<").Trim().Split(' ');

                if (idPieces[0].ToUpperInvariant() != "SELECT")
                {
                    this.Error("Query must start with SELECT keyword");
                    return;
                }

                // The source is the piece right after the first FROM, here Customers. The switch
                // matches it case-sensitively. A query without FROM makes First throw, which the
                // catch turns into a 500.
                var sourceType = idPieces.SkipWhile(x => x.ToUpperInvariant() != "FROM").Skip(1).First();

                // A source name the switch does not list leaves query null, so a later step throws
                // and the catch answers 500.
                System.Linq.IQueryable query = null;

                switch (sourceType)
                {
					case "BankTransactions":
						// The dictionary is keyed by each bank account's Key, so the filter keeps
						// only transactions whose Account is a bank account.
						var bankAccounts = this.Objects.Get(FileID.Value).OfType<Manager.Model.BankAccount>().ToDictionary(x => x.Key);

						// Each row is copied into a BankTransaction: Category becomes Account, and
						// AccountName is wrapped in a BankAccount. ToArray materializes the rows
						// before AsQueryable, so later dynamic clauses run over the in-memory
						// array.
						query = Manager.Query.BankTransactions.GetCashBankTransactions(this.Objects, FileID.Value)
						.Where(x => bankAccounts.ContainsKey(x.Account))
						.Select(x => new BankTransaction
						{
							Account = x.Category,
							Date = x.Date,
							Reference = x.Reference,
							Description = x.Description,
							Amount = x.Amount,
							Contact = x.Contact,
							BankAccount = new BankAccount
							{
								Name = x.AccountName,
							},
						})
						.ToArray()
						.AsQueryable();
						break;
					case "SalesInvoices":
						// Each source is projected to a fixed set of columns. These property names
						// are the only names usable in WHERE, ORDER BY and SELECT.
						query = ManagerServer.Extensions.SalesInvoices.GetSalesInvoices(this)
							.Select(x => new
							{
								IssueDate = x.IssueDate,
								DueDate = x.DueDate,
								Reference = x.Reference,
								CustomerName = x.CustomerName,
								Description = x.Description,
								TotalAmount = x.TotalAmount,
								BalanceDue = x.BalanceDue
							})
							.AsQueryable();
						break;
					case "Customers":
						// Null names and codes become empty strings, so comparisons and sorting on
						// them in the query text meet a string rather than null.
						query = this.Objects.Get(FileID.Value).OfType<Customer>()
							.Select(x => new
							{
								Name = x.Name ?? string.Empty,
								Code = x.Code ?? string.Empty,
								BillingAddress  = x.BillingAddress,
								BusinessIdentifier = x.BusinessIdentifier,
								Email = x.Email,
								Fax = x.Fax,
								Mobile = x.Mobile,
								Notes = x.Notes,
								Telephone = x.Telephone,
							}).AsQueryable();
						break;
					case "Suppliers":
						query = this.Objects.Get(FileID.Value).OfType<Supplier>()
							.Select(x => new
							{
								Name = x.Name ?? string.Empty,
								Code = x.Code ?? string.Empty,
								Email = x.Email,
								Fax = x.Fax,
								Mobile = x.Mobile,
								Notes = x.Notes,
								Telephone = x.Telephone,
							}).AsQueryable();
						break;
					case "Employees":
						query = this.Objects.Get(FileID.Value).OfType<Employee>()
							.Select(x => new
							{
								Name = x.Name ?? string.Empty,
								Email = x.Email,
								Mobile = x.Mobile,
								Notes = x.Notes,
								Telephone = x.Telephone,
							}).AsQueryable();
						break;
                }

                // The WHERE text is every piece after the first WHERE, up to ORDER. In the example
                // that is Code == "C1".
                var whereClause = idPieces.SkipWhile(x => x.ToUpperInvariant() != "WHERE").Skip(1).TakeWhile(x => x.ToUpperInvariant() != "ORDER").ToArray();
                if (whereClause.Any())
                {
                    query = query.Where(string.Join(" ", whereClause));
                }

                // Skip(2) drops ORDER and the word after it. In the example this leaves Name as
                // the sort expression.
                var orderByClause = idPieces.SkipWhile(x => x.ToUpperInvariant() != "ORDER").Skip(2).ToArray();
                if (orderByClause.Any())
                {
                    query = query.OrderBy(string.Join(" ", orderByClause));
                }

                // The projection is everything between SELECT and FROM. Nothing or * keeps the
                // source columns. Otherwise the text is wrapped, so SELECT Name, Code becomes
                // new(Name, Code), a type with only those two properties.
                var select = string.Join(" ", idPieces.Skip(1).TakeWhile(x => x.ToUpperInvariant() != "FROM").ToArray());
                if (!string.IsNullOrWhiteSpace(select) && select != "*")
                {
                    query = query.Select("new(" + select + ")");
                }

                // Columns are read after projection, so headers and cells follow the SELECT list.
                // Both branches use this one array, in the same order.
                var properties = query.ElementType.GetProperties().Where(x => x.GetIndexParameters().Length == 0).ToArray();
                #endregion
                if (formData.Export == true)
                {
					#region Export
					// The .tsv file name and this content type make the browser save the reply as
					// an attachment.
					Response.ContentDisposition = "attachment;filename=Export.tsv";
					Response.ContentType = "text/tab-separated-values";

					List<string> pieces = new List<string>();

					foreach (var prop in properties)
					{
						pieces.Add(prop.Name);
					}

					// Header names are written first, then one WriteValues call per row, with
					// values in the order of properties.
					this.WriteValues(pieces.ToArray());

					foreach (var item in query)
					{
						pieces = new List<string>();

						foreach (var prop in properties)
						{
							// Null values become empty strings. Dates, decimals and ints use the
							// same display formatters as the HTML table.
							var value = prop.GetValue(item, null) ?? string.Empty;

							if (value is DateTime)
							{
								pieces.Add(((DateTime)value).ToLocalShortDisplayString());
							}
							else if (value is decimal)
							{
								pieces.Add(((decimal)value).ToNumberString());
							}
							else if (value is int)
							{
								pieces.Add(((int)value).ToLocalString());
							}
							else
							{
								pieces.Add(value.ToString());
							}
						}

						this.WriteValues(pieces.ToArray());
					}
					#endregion
				}
				else
				{
					#region Run Query
					// Builds a panel whose heading carries the Export form and whose body is the
					// numbered result table.
					using (Div(null, "panel panel-default", "margin-bottom: 5px"))
					{
						using (Div(null, "panel-heading"))
						using (Table(null, null, "border-collapse: separate; width: 100%"))
						using (Tr())
						{
							using (Td(null, null, "padding-right: 10px; white-space: nowrap; width: 1px"))
							{
								using (Span(null, "header"))
								{
									Write(Strings.Result);
								}
							}
							// A regular form post carries the same query with Export set to true.
							// Because this bypasses the script, the browser itself receives the
							// tab-separated attachment.
							using (Td(null, null, "padding: 0px 10px; white-space: nowrap; width: 1px"))
							using (Form(null, null, "POST"))
							{
								InputHidden(null, "Query", formData.Query);
								InputHidden(null, "Export", "true");
								InputSubmit(null, "btn btn-default btn-sm", "font-weight: bold", null, null, Strings.Export);
							}
							using (Td(null, null, "text-align: right"))
							{
							}
						}

						using (Table(null, "table table-striped"))
						{
							using (THead())
							using (Tr())
							{
								// Empty header over the row-number column.
								using (Th(null, null, "width: 1px"))
								{
								}

								foreach (var prop in properties)
								{
									using (Th())
									{
										Write(prop.Name);
									}
								}
							}

							using (TBody())
							{
								// Row counter shown in each row's first cell, starting at 1.
								int i = 0;

								foreach (var item in query)
								{
									i++;
									using (Tr())
									{
										using (Td(null, null, "width: 1px; background-color: #f5f5f5; border-bottom-width: 1px; box-shadow: 1px 1px 0 #fff inset; color: #656565; text-shadow: 0 1px 0 #fff; text-align: center; font-weight: bold"))
										{
											Write(i.ToString());
										}

										foreach (var prop in properties)
										{
											var value = prop.GetValue(item, null) ?? string.Empty;

											// Decimals align right, dates and ints are centred,
											// and other values keep the default alignment.
											string textAlign = "vertical-align: top";

											if (value is decimal)
											{
												textAlign += "; text-align: right";
											}
											else if (value is DateTime || value is int)
											{
												textAlign += "; text-align: center";
											}

											using (Td(null, null, textAlign))
											{
												if (value is DateTime)
												{
													Write(((DateTime)value).ToLocalShortDisplayString());
												}
												else if (value is decimal)
												{
													Write(((decimal)value).ToNumberString());
												}
												else if (value is int)
												{
													Write(((int)value).ToLocalString());
												}
												else
												{
													Write(value.ToString());
												}
											}
										}
									}
								}
							}
						}
					}
					#endregion
				}
			}
			catch (Exception e)
			{
				// Bad dynamic clauses and failed parsing land here. The script shows the written
				// text in the error paragraph.
				this.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
				this.Write(e.ToString());
			}
		}
		/// <summary>
		/// Sets 400 and writes the message as the body. Each caller returns right after.
		/// </summary>
		private void Error(string error)
		{
			this.Response.StatusCode = (int)System.Net.HttpStatusCode.BadRequest;
			this.Write(error);
		}

		/// <summary>
		/// Filled from the posted form. Export is true only on the request sent by the Export
		/// button's hidden field.
		/// </summary>
		public sealed class FormData
		{
			public string Query;
			public bool Export;
		}

		/// <summary>
		/// Row shape for the BankTransactions source. Query text refers to these property names.
		/// </summary>
		public sealed class BankTransaction
		{
			public DateTime Date { get; set; }
			public BankAccount BankAccount { get; set; }
			public string Reference { get; set; }
			public string Account { get; set; }
			public string Description { get; set; }
			public string Contact { get; set; }
			public decimal Amount { get; set; }
		}

		public sealed class BankAccount
		{
			public string Name { get; set; }
			/// <summary>
			/// Returning Name makes the BankAccount column show the account name when cells call
			/// value.ToString().
			/// </summary>
			public override string ToString()
			{
				return Name;
			}
		}
	}
}
