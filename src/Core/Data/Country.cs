/*
 * A country row; CountryCode is nullable, so a country may lack one.
 */
namespace IS.DaldeNia.Core.Data
{
    public class Country
    {
        public long Id { get; set; }

        public string FullName { get; set; }

        public int? CountryCode { get; set; }
    }
}
