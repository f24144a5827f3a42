using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.UTM;
using IS.DaldeNia.Platform.DAL.Common;
using System.Data.Entity;

namespace IS.DaldeNia.DAL.NSI
{
    /// <summary>
    /// Data Access Object для сущности (Автомобиль в запросе ФССП)
    /// </summary>
    public class FSSPRequestItemCarDAO : AbstractDAO<FSSPRequestItemCar>
    {

        /// <summary>
        /// Adds no members; all access to FSSPRequestItemCar comes from AbstractDAO over the given
        /// unit of work.
        /// </summary>
        public FSSPRequestItemCarDAO(UnitOfWorkBase context) : base(context) { }
    }
}
