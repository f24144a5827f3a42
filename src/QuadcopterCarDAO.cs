/*
 * Builds the car query for the paged list and picks a filter from the select type in the query
 * parameter. Cars whose Archive is null are split by whether they have a car operation id.
 * Archived means Archive is true. Any other select type returns every car whose Archive is null.
 */
using System.Linq;
using IS.DaldeNia.BLL.NSI.Param;
using IS.DaldeNia.BLL.NSI.Param.SRService;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.NSI.Interface;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
    public class QuadcopterCarDAO : AbstractDAO<QuadcopterCar>, IQuadcopterCarDAO
    {
        public QuadcopterCarDAO(UnitOfWork unitOfWork)
            : base(unitOfWork)
        {
        }

        protected override IQueryable<QuadcopterCar> GetAllQueryMain(BaseQueryParam param)
        {
            IQueryable<QuadcopterCar> q = DbSetView;

            // A parameter of another type casts to null, and reading SelectType from it throws
            // NullReferenceException.
            switch ((param as QuadcopterCarQueryParam).SelectType)
            {
                case QuadcopterCarSelectType.ScheduledInspection:
                    return q.Where(x => x.CarOperation_Id != null && x.Archive == null);
                case QuadcopterCarSelectType.NonScheduledInspection:
                    return q.Where(x => x.CarOperation_Id == null && x.Archive == null);
                case QuadcopterCarSelectType.Archived:
                    return q.Where(x => x.Archive ?? false);
                default:
                    return q.Where(x => x.Archive == null);
            }

        }
    }
}
