/*
 * Reads a file's start date setting; it is null when no StartDate object carries the setting key.
 */
namespace Manager.Query
{
    using System;
    using System.Linq;

    public static class StartDate
    {
        public static DateTime? GetStartDate(ApplicationData objects, Guid fileId)
        {
            var startDate = objects.Get(fileId).OfType<Manager.Model.StartDate>().SingleOrDefault(x => x.Key == Serialization.StartDate);
            return startDate == null ? null : startDate.Date;
        }
    }
}
