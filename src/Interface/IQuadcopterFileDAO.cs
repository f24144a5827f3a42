/*
 * Quadcopter file access with the shared CRUD, by-id and get-all operations, plus FindDuplicate,
 * which returns a bool for the given file.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI.Interface
{
    public interface IQuadcopterFileDAO : IAbstractDAO<QuadcopterFile>, IAbstractDAO, IAbstractGetIdDAO<QuadcopterFile>, IAbstractGetAllDAO
    {
        bool FindDuplicate(QuadcopterFile file);
    }
}
