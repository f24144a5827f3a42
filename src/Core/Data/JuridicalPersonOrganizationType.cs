/*
 * A named organisation type of juridical persons, keyed by Id.
 */
namespace IS.DaldeNia.Core.Data
{
    public class JuridicalPersonOrganizationType
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
