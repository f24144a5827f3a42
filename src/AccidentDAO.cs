/*
 * Queries accident records: a register filtered by inspectorate, date range and accident type, the
 * highest accident number, and chart data from database functions. DbSetView eagerly includes the
 * inspectorate, harm-to-health type and accident type, and the register and per-inspectorate
 * queries start from it, so the accidents they load carry those related entities. GetByParameters
 * and the GetAllQueryMain override both go through GetQueryRegister, so they apply the same
 * filters. The three diagram methods skip the entity set and run table-valued functions through
 * the unit of work.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace IS.DaldeNia.DAL.NSI
{
    public class AccidentDAO : AbstractDAO<Accident>, IAccidentDAO
    {
        public AccidentDAO(UnitOfWorkBase uow) : base(uow) { }

        protected override IQueryable<Accident> DbSetView
        {
            get
            {
                return DbSet.Include(x => x.Inspectorate)
                    .Include(x => x.AccidentHarmHealthType)
                    .Include(x => x.AccidentType);
            }
        }

        public Int64 GetMaxNumber()
        {
            // Number is nullable, so Max yields null when no row has a number, for example on an
            // empty table, and the method then returns 0.
            var result = DbSet.Max(x => x.Number);
            return result.HasValue ? result.Value : 0;
        }

        public List<Accident> GetByParameters(Int64? inspectorateId, DateTime? startDate, DateTime? endDate, Int64? accidentTypeId)
        {
            return GetQueryRegister(inspectorateId, startDate, endDate, accidentTypeId).ToList();
        }


        private IQueryable<Accident> GetQueryRegister(Int64? inspectorateId, DateTime? startDate, DateTime? endDate, Int64? accidentTypeId)
        {
            // Both bounds are widened to whole days, so an end date includes accidents logged
            // later that same day; a missing start falls back to DateHelper.TaltatorBeginDate.
            var _startDate = startDate.StartOfDay() ?? DateHelper.TaltatorBeginDate;
            // With no end date the range stops at the current time, so accidents dated in the
            // future are left out.
            var _endDate = endDate.EndOfDay() ?? DateTime.Now;

            // A null id compares the column with itself, which drops that filter: inspectorateId 5
            // keeps only rows with Inspectorate_Id 5, while null keeps every inspectorate;
            // accidentTypeId works the same way.
            return DbSetView.Where(x => x.Inspectorate_Id == (inspectorateId.HasValue ? inspectorateId.Value : x.Inspectorate_Id)
                                    && x.Date <= _endDate
                                    && x.Date >= _startDate
                                    && x.AccidentType_Id == (accidentTypeId.HasValue ? accidentTypeId.Value : x.AccidentType_Id));
        }

        protected override IQueryable<Accident> GetAllQueryMain(BaseQueryParam param)
        {
            // The param must be an AccidentQueryParam, because the cast uses as and the next line
            // reads its properties without a null check.
            var query = param as AccidentQueryParam;
            return GetQueryRegister(query.inspectorate_Id, query.StartDate, query.EndDate, query.accidentType_Id);
        }

        public List<Accident> GetAllForInspectorate(Int64? inspectorateId)
        {
            return DbSetView.Where(x => x.Inspectorate_Id == (inspectorateId.HasValue ? inspectorateId.Value : x.Inspectorate_Id)).ToList();
        }


        public List<AccidentDiagrammView> GetAccidentsDataByInspectorate(long? inspectorate_Id, DateTime? startDate, DateTime? endDate)
        {
            // The arguments fill {0}, {1} and {2} in order, so their order must match the
            // parameter order of the database function.
            return _unitOfWork.ExecuteQuery<AccidentDiagrammView>("SELECT * FROM fnGetAccidentsByInspectorate({0}, {1}, {2})",
                inspectorate_Id, startDate, endDate).ToList();
        }

        public List<AccidentDiagrammView> GetAccidentsDataByMonth(long? inspectorate_Id, int? month, int? year)
        {
            return _unitOfWork.ExecuteQuery<AccidentDiagrammView>("SELECT * FROM fnGetAccidentsByMonth({0}, {1}, {2})",
                inspectorate_Id, month, year).ToList();
        }

        public List<AccidentDiagrammView> GetAccidentsDataByYear(long? inspectorate_Id, int? year)
        {
            return _unitOfWork.ExecuteQuery<AccidentDiagrammView>("SELECT * FROM fnGetAccidentsByYear({0}, {1})",
                inspectorate_Id, year).ToList();
        }
    }
}
