/*
 * A district with a name, plus a BTI code and BTI name used for lookups.
 */
namespace IS.DaldeNia.Core.Data
{
    public class District
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public int BTICode { get; set; }

        public string BTIName { get; set; }
    }
}
