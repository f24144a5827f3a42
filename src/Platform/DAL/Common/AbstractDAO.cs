using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// Base DAO over one entity set of the unit of work.
    /// </summary>
    public abstract class AbstractDAO<T> : IAbstractDAO<T>, IAbstractDAO, IAbstractGetIdDAO<T>, IAbstractGetAllDAO
        where T : class
    {
        /// <summary>
        /// Cached list of a dictionary, shared by every DAO of the same entity; filled by Load.
        /// </summary>
        protected static List<T> _list;

        protected readonly UnitOfWorkBase _unitOfWork;

        protected AbstractDAO(UnitOfWorkBase unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        protected DbSet<T> DbSet
        {
            get { return _unitOfWork.DbSet<T>(); }
        }

        /// <summary>
        /// Gets the set of objects for the Get, Fetch and Count methods
        /// </summary>
        protected virtual IQueryable<T> DbSetView
        {
            get { return DbSet; }
        }

        protected virtual IQueryable<T> GetAllQueryMain(BaseQueryParam param)
        {
            return DbSetView;
        }

        /// <summary>
        /// Wraps a query for one page: rows start + 1 to start + limit in the given sort, Id
        /// breaking ties.
        /// </summary>
        protected static string GetPaging(string s, int start, int limit, string sort)
        {
            return string.Format("select * from (select row_number() over(order by " + sort + ", Id) as _pagenumber, t.* from ({0}) t) q where _pagenumber between {1} and {2} order by " + sort, s, start + 1, start + limit);
        }

        public virtual List<T> GetAll()
        {
            return DbSetView.ToList();
        }

        public virtual T GetById(long id)
        {
            return DbSet.Find(id);
        }

        public virtual List<T> Get(BaseQueryParam param)
        {
            return GetAllQueryMain(param).ToList();
        }

        public virtual List<T> Fetch(BaseQueryParam param, int start, int limit)
        {
            return GetAllQueryMain(param).AsEnumerable().Skip(start).Take(limit).ToList();
        }

        public virtual int Count(BaseQueryParam param)
        {
            return GetAllQueryMain(param).Count();
        }

        /// <summary>
        /// A new entity of the set (a proxy when the context makes them), not yet added.
        /// </summary>
        public virtual T Create()
        {
            return DbSet.Create();
        }

        public virtual T Add(T entity)
        {
            return DbSet.Add(entity);
        }

        public virtual void Delete(long id)
        {
            var entity = GetById(id);
            if (entity != null)
                Delete(entity);
        }

        public virtual void Delete(T entity)
        {
            if (_unitOfWork._context.Entry(entity).State == EntityState.Detached)
            {
                // An entity carrying only the key stands for the one the context may already track.
                var id = typeof(T).GetProperty("Id");
                var tracked = id == null ? null : DbSet.Local.FirstOrDefault(x => Equals(id.GetValue(x), id.GetValue(entity)));
                if (tracked != null)
                    entity = tracked;
                else
                    DbSet.Attach(entity);
            }
            DbSet.Remove(entity);
        }

        public virtual void DeleteAndCommit(T entity)
        {
            Delete(entity);
            _unitOfWork.SaveChanges();
        }

        /// <summary>
        /// Finds the row and deletes it through DeleteAndCommit(entity), so the checks of an
        /// override run; an id that is not there deletes nothing.
        /// </summary>
        public void DeleteAndCommit(long id)
        {
            var entity = GetById(id);
            if (entity != null)
                DeleteAndCommit(entity);
        }
    }
}
