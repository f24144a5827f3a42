/*
 * A named engine type reference entry, identified by its Id key.
 */
namespace IS.DaldeNia.Core.Data
{
    public class EngineType
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
