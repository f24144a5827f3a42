/*
 * Marks a calendar date with a day type through DayTypeId and DayType.
 */
namespace IS.DaldeNia.Core.Data
{
    public class BusinessCalendar
    {
        public long Id { get; set; }

        public System.DateTime? Date { get; set; }

        public long DayTypeId { get; set; }

        public virtual DayType DayType { get; set; }
    }
}
