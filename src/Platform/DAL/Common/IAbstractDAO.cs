/*
 * The contracts that AbstractDAO<T> implements, each covering one part of it: deleting by id,
 * adding, deleting and reading, finding by id, and counting.
 */
using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Platform.DAL.Common
{
    public interface IAbstractDAO
    {
        /// <summary>
        /// In AbstractDAO an id with no row deletes nothing, and the removal is saved only by a
        /// later SaveChanges.
        /// </summary>
        void Delete(long id);
    }

    public interface IAbstractDAO<T> where T : class
    {
        T Add(T entity);
        void Delete(T entity);
        void DeleteAndCommit(T entity);
        List<T> Get(BaseQueryParam param);
        List<T> Fetch(BaseQueryParam param, int start, int limit);
    }

    public interface IAbstractGetIdDAO<T> where T : class
    {
        T GetById(long id);
    }

    public interface IAbstractGetAllDAO
    {
        int Count(BaseQueryParam param);
    }
}
