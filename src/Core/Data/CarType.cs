/*
 * A reference-book row with an id and a name.
 */
namespace IS.DaldeNia.Core.Data
{
    public class CarType
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
