/*
 * Combines the generic DAO contracts for QuadcopterCar and adds no members of its own.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI.Interface
{
    public interface IQuadcopterCarDAO : IAbstractDAO<QuadcopterCar>, IAbstractDAO, IAbstractGetIdDAO<QuadcopterCar>, IAbstractGetAllDAO
    {
    }
}
