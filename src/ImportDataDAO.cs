/*
 * Fetches the import data rows whose ids are in a given list.
 */
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
    public class ImportDataDAO : AbstractDAO<ImportData>
    {
        public ImportDataDAO(UnitOfWorkBase unitOfWork)
            : base(unitOfWork)
        {
        }
        public List<ImportData> GetAllByListId(List<long> listId)
        {
            // The list becomes an IN filter in the query, so an empty list yields an empty result.
            return this.DbSet.Where(x => listId.Contains(x.Id)).ToList();
        }
    }
}
