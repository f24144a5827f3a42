/*
 * A reference-book row: an id, a name and an Okato string.
 */
namespace IS.DaldeNia.Core.Data
{
    public class CityDistrict
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Okato { get; set; }
    }
}
