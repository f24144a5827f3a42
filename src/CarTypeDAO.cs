/*
 * Data access for car types with no behaviour beyond the base DAO.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;


namespace IS.DaldeNia.DAL.NSI
{
    public class CarTypeDAO : AbstractDAO<CarType>
    {
        public CarTypeDAO(UnitOfWorkBase context) : base(context)
        {
        }
   }
}
