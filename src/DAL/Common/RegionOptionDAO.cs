using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.Common
{
    public class RegionOptionDAO : AbstractDAO<RegionOption>
    {
        public RegionOptionDAO(UnitOfWork context) : base(context)
        {
        }

        /// <summary>
        /// The option with the given id; null when the region has not set it.
        /// </summary>
        public RegionOption Get(long id)
        {
            return GetById(id);
        }
    }
}
