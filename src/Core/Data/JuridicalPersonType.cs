/*
 * A named juridical person type reference entry, keyed by Id.
 */
namespace IS.DaldeNia.Core.Data
{
    public class JuridicalPersonType
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
