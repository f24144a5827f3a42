using System;

namespace IS.DaldeNia.Platform.Common
{
    public static class DateHelper
    {
        /// <summary>
        /// The earliest date the registers hold: the default start of a period.
        /// </summary>
        public static readonly DateTime TaltatorBeginDate = new DateTime(2000, 1, 1);

        public static DateTime StartOfDay(this DateTime date)
        {
            return date.Date;
        }

        public static DateTime? StartOfDay(this DateTime? date)
        {
            return date.HasValue ? date.Value.Date : (DateTime?)null;
        }

        /// <summary>
        /// The last moment of the day that a SQL Server datetime holds.
        /// </summary>
        public static DateTime? EndOfDay(this DateTime? date)
        {
            return date.HasValue ? date.Value.Date.AddDays(1).AddMilliseconds(-3) : (DateTime?)null;
        }
    }
}
