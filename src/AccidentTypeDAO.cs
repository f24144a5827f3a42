using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using System.Data.Entity;


namespace IS.DaldeNia.DAL.NSI
{
    /// <summary>
    /// Lookup DAO for accident types; it takes the concrete UnitOfWork.
    /// </summary>
    public class AccidentTypeDAO : AbstractDAO<AccidentType>
    {
        public AccidentTypeDAO(UnitOfWork uow) : base(uow) { }
    }
}
