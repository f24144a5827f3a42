/*
 * Reference entity pairing an id with a name, used by PhysicalPerson.
 */
namespace IS.DaldeNia.Core.Data
{
    public class PhysicalPersonType
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
