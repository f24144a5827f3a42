/*
 * Reads the add-mark request register from the vwAddMarkRequestActual view, which serves as both
 * register and view name for the base register DAO, with StatusLastDate newest first as its
 * ordering.
 */
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data.Domain.NSI.CarReferences;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
    public class AddMarkRequestViewDAO : AbstractRegisterDAO<AddMarkRequestView>
    {
        public AddMarkRequestViewDAO(UnitOfWorkBase context) : base(context)
        {
        }

        protected override string registerName => "vwAddMarkRequestActual";
        protected override string viewName => "vwAddMarkRequestActual";
        protected override string orderBy => "StatusLastDate DESC";

        public override List<AddMarkRequestView> GetAll()
        {
            // This plain select has no ORDER BY and does not use orderBy, so rows come back in no
            // set order.
            return _unitOfWork.ExecuteQuery<AddMarkRequestView>("select * from vwAddMarkRequestActual").ToList();
        }
    }
}
