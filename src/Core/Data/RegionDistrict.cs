/*
 * Reference entity holding an id, a name and an integer Code.
 */
namespace IS.DaldeNia.Core.Data
{
    public class RegionDistrict
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public int Code { get; set; }
    }
}
