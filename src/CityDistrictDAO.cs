/*
 * Reads city districts: the whole list sorted by name through the base view, or one district
 * looked up by its OKATO code.
 */
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
    public class CityDistrictDAO : AbstractDAO<CityDistrict>
    {
        public CityDistrictDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        public override List<CityDistrict> GetAll()
        {
            return DbSetView.OrderBy(x => x.Name).ToList();
        }


        public CityDistrict GetByOkato(string okato)
        {
            // Returns the first match, or null when no district has this code.
            return DbSet.FirstOrDefault(x => x.Okato == okato);
        }
    }
}
