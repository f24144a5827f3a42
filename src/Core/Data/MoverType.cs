/*
 * Reference entity pairing an id with a name, used by Mark.
 */
namespace IS.DaldeNia.Core.Data
{
    public class MoverType
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
