using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using System.Data.Entity;

namespace IS.DaldeNia.DAL.NSI
{
    /// <summary>
    /// Lookup DAO for harm-to-health categories; it relies only on AbstractDAO behaviour.
    /// </summary>
    public class AccidentHarmHealthTypeDAO : AbstractDAO<AccidentHarmHealthType>
    {
        public AccidentHarmHealthTypeDAO(UnitOfWorkBase context) : base(context)
        {

        }



    }
}
