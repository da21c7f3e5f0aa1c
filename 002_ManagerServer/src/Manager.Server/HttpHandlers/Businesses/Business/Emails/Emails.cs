/*
 * Lists every email of the file, newest first, as a table of date, recipients and subject. Each
 * row opens an EmailView bound to that email's Key. The cells of each row are built in the same
 * order as the columns from GetColumns.
 */
using System;
using System.Linq;
using ManagerServer.Extensions;
using Manager;
using Manager.Globalization;
using Manager.Model;
using HttpFramework;

namespace ManagerServer.HttpHandlers.Businesses.Business.Emails
{
	sealed class Emails : Table2
	{
		#region Methods

		protected override string GetTitle()
		{
			return Strings.Emails;
		}

		protected override Column[] GetColumns()
		{
			return new Column[]
			{
				new Column
				{
					Name = Strings.Date,
					Type = typeof (DateTime),
				},

				new Column
				{
					Name = Strings.To
				},

				new Column
				{
					Name = Strings.Subject,
				},
			};
		}

		protected override Row[] GetRows()
		{
			var emails = Objects
				.Get(FileID.Value)
				.OfType<global::Manager.Model.Email>()
				.OrderByDescending(x => x.Date)
				.ToArray();

		    // One row per email; a file with no emails yields an empty array.
		    var rows = new Row[emails.Length];
		    for (var i = 0; i < rows.Length; i++)
		    {
		        rows[i] = new Row();
		        rows[i].View = new EmailView
		        {
		            FileID = FileID,
		            Key = emails[i].Key,
		        };

		        // Cell order must match GetColumns: the date converted to local time, the
		        // recipients joined with ", ", then the subject.
		        rows[i].Cells = new[]
		        {
		            new Cell {Value = DateTimeWithTimeZone.ToLocalTime(emails[i].Date), },
		            new Cell {Value = string.Join(", ", emails[i].To), },
		            new Cell {Value = emails[i].Subject, }
		        };
		    }

		    return rows;
		}

	    #endregion
	}
}
