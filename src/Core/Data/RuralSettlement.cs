/*
 * Reference entity holding only an id and a name.
 */
namespace IS.DaldeNia.Core.Data
{
    public class RuralSettlement
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
