/*
 * Gives data access for Abbreviation entities, adding nothing to AbstractDAO beyond handing it the
 * unit of work.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using System.Data.Entity;

namespace IS.DaldeNia.DAL.NSI
{
    public class AbbreviationDAO : AbstractDAO<Abbreviation>
    {
        public AbbreviationDAO(UnitOfWorkBase context) : base(context)
        {

        }
 
    }
}
