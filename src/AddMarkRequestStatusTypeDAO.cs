/*
 * Data access for status-type reference entries. DbSetView returns the bare DbSet, so queries
 * through the base DAO load no related entities.
 */
namespace IS.DaldeNia.DAL.NSI
{
    using System.Data.Entity;
    using System.Linq;

    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.Platform.DAL.Common;

    public class AddMarkRequestStatusTypeDAO : AbstractDAO<AddMarkRequestStatusType>
    {
        public AddMarkRequestStatusTypeDAO(UnitOfWorkBase context) : base(context)
        {
        }

        protected override IQueryable<AddMarkRequestStatusType> DbSetView
        {
            get
            {
                return DbSet;
            }
        }
    }
}
