/*
 * Reads and writes links between a Mark and an EngineModel on top of the AbstractDAO base, which
 * supplies DbSet and the base Add. Most queries go through DbSetView, so each result comes with
 * its EngineModel loaded. SetDefault only changes IsDefault flags on loaded entities and nothing
 * here saves them. Add uses Exists to keep a single link for each mark and engine model pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Common;
using System.Data.Entity;


namespace IS.DaldeNia.DAL.NSI
{
    public class MarkEngineModelDAO : AbstractDAO<MarkEngineModel>
    {
        public MarkEngineModelDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        protected override IQueryable<MarkEngineModel> DbSetView
        {
            get
            {
                return DbSet.Include(x => x.EngineModel);
            }
        }

        public override MarkEngineModel GetById(long id)
        {
            try
            {
                // Single throws when no row or more than one row matches, and the catch turns
                // either case into an ApplicationException that carries the full inner message.
                // Mark is loaded here as well, unlike in the other queries.
                return DbSetView.Include(x => x.Mark).Single(x => x.Id == id);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Ошибка при получении объекта {0}.{1}", DbSetView.GetType(), ExceptionHelper.GetFullMessage(ex)));
            }
        }

        public List<MarkEngineModel> Get(Mark mark)
        {
            if (mark == null) return new List<MarkEngineModel>();

            // A null mark gives an empty list instead of an exception. Links to inactive engine
            // models are left out here, but GetByEngineModel returns them regardless.
            return DbSetView.Where(x => x.Mark.Id == mark.Id && x.EngineModel.IsActive == true).ToList();
        }

        public List<MarkEngineModel> GetByEngineModel(EngineModel engineModel)
        {
            if (engineModel == null) return new List<MarkEngineModel>();

            return DbSetView.Where(x => x.EngineModel.Id == engineModel.Id).ToList();
        }

        public List<MarkEngineModel> Get(AddMarkRequest addMarkRequest)
        {
            if (addMarkRequest == null) return new List<MarkEngineModel>();

            return DbSetView.Where(x => x.Mark.Id == addMarkRequest.Mark_Id && x.EngineModel.IsActive == true).ToList();
        }

        public void SetDefault(MarkEngineModel markEngineModel, Mark mark )
        {
            // SingleOrDefault throws if the mark already has two default links, so at most one is
            // expected. mark must be non-null.
            var exsisting = DbSet.Where(x => x.Mark.Id == mark.Id && x.IsDefault == true).Include(x=>x.EngineModel).SingleOrDefault();
            if(exsisting!=null)
                exsisting.IsDefault = false;

            // If the id is missing, GetById throws after the old default has already been cleared
            // in memory.
            var result = GetById(markEngineModel.Id);
            result.IsDefault = true;
        }

        public bool Exists(Mark m, EngineModel em)
        {
            return DbSetView.Where(x => x.Mark.Id == m.Id && x.EngineModel.Id == em.Id).Count() > 0;
        }

        public bool Exists(long? m_Id, long? em_Id)
        {
            return DbSetView.Where(x => x.Mark.Id == m_Id && x.EngineModel.Id == em_Id).Count() > 0;
        }

        public override MarkEngineModel Add(MarkEngineModel entity)
        {
            // When the pair already exists, this returns null instead of adding, so callers must
            // check the result.
            return (!Exists(entity.Mark_Id, entity.EngineModel_Id)) ? base.Add(entity) : null;
        }

        public List<MarkEngineModel> GetAll(int codeRegion, int codeInspectorate)
        {
            // This queries DbSet directly, so EngineModel is not eager-loaded.
            return DbSet.Where(x => x.Mark.Inspectorate.Code == codeInspectorate && x.Mark.Inspectorate.RegionCode == codeRegion).ToList();
        }
    }
}
