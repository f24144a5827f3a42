/*
 * Fills the inherited list with all organization types, sorted by name descending.
 */
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
    public class JuridicalPersonOrganizationTypeDAO : AbstractDAO<JuridicalPersonOrganizationType>
    {
        public JuridicalPersonOrganizationTypeDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        public void Load()
        {
            // The sort comes after ToList, so it runs in memory and not in the database.
            _list = DbSet.ToList().OrderByDescending(x => x.Name).ToList();
        }
    }
}
