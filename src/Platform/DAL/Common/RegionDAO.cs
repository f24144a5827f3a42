/*
 * Data access to regions with only the behaviour inherited from AbstractDAO.
 */
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Platform.DAL.Common
{
    public class RegionDAO : AbstractDAO<Region>
    {
        public RegionDAO(UnitOfWorkBase context) : base(context)
        {
        }
    }
}
