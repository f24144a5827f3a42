/*
 * Declares two contracts. The non-generic one exposes a nullable maximum number. The generic one,
 * limited to Person subtypes, adds CheckPerson, which returns a string.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.DAL.NSI
{
    public interface IPersonDAO
    {
        long? GetMaxNumber();
    }

    public interface IPersonDAO<T> : IAbstractDAO<T>, IAbstractDAO, IAbstractGetIdDAO<T> where T : IS.DaldeNia.Platform.Core.Data.Person
    {
        string CheckPerson(T item);
    }
}
