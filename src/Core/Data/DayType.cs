/*
 * A day-type row, with an id and a name, whose ids DayTypeEnum names.
 */
namespace IS.DaldeNia.Core.Data
{
    public class DayType
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
