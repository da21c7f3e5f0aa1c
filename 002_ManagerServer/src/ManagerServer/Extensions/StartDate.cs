/*
 * Reads the opening balances date from the single StartDate object keyed by
 * Serialization.StartDate, and returns null when that object is missing or has no date.
 */
using System;
using System.Linq;
using Manager;
using Manager.Model;

namespace ManagerServer.Extensions
{
	internal static class StartDate
	{
		internal static DateTime? GetOpeningBalancesDate(this HttpHandler httpHandler)
		{
			
			var d = httpHandler.Objects.Get(httpHandler.FileID.Value).OfType<Manager.Model.StartDate>().SingleOrDefault(x => x.Key == Serialization.StartDate);

			if (d != null && d.Date.HasValue)
			{
				return d.Date.Value;
			}
			else
			{
				return null;
			}
		}
	}
}
