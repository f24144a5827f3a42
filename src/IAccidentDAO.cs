/*
 * Accident access contract that combines the shared get, get-all and by-id operations with
 * GetMaxNumber, which returns a long.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using System.Data.Entity;

namespace IS.DaldeNia.DAL.NSI
{
    /// <summary>
    /// ДТП
    /// </summary>
    public interface IAccidentDAO : IAbstractGetAllDAO, IAbstractDAO<Accident>, IAbstractDAO, IAbstractGetIdDAO<Accident>
    {
        long GetMaxNumber();
    }

}
