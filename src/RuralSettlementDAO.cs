/*
 * Handles rural settlements. The GetAll override returns every settlement from the view, sorted by
 * Name.
 */
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
  public class RuralSettlementDAO : AbstractDAO<RuralSettlement>
    {
        public RuralSettlementDAO(UnitOfWorkBase context) : base(context)
        {
        }

        public override List<RuralSettlement> GetAll()
        {
            return DbSetView.OrderBy(x => x.Name).ToList();
        }
    }
}
