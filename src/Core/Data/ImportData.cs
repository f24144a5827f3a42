/*
 * A named import data entry, identified by its Id key.
 */
namespace IS.DaldeNia.Core.Data
{
    public class ImportData
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
