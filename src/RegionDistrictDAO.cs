/*
 * Finds a region district by its BTI code. Any query failure is wrapped in an exception with a
 * message, and the original is kept as the inner exception.
 */
using System;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
    public class RegionDistrictDAO : AbstractDAO<RegionDistrict>
    {
        public RegionDistrictDAO(UnitOfWorkBase unitOfWork)
            : base(unitOfWork)
        {
        }

        public RegionDistrict GetByBTICode(int btiCode)
        {
            try
            {
                // Returns null when no district has this code.
                return DbSet.FirstOrDefault(x => x.Code == btiCode);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при получении района округа по коду БТИ! ", e);
            }
        }
    }
}
