namespace IS.DaldeNia.DAL.NSI
{
    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.Platform.DAL.Common;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// DAO PhysicalPersonType
    /// </summary>
    public class PhysicalPersonTypeDAO : AbstractDAO<PhysicalPersonType>
    {
        /// <summary>
        /// Creates a DAO PhysicalPersonType
        /// </summary>
        /// <param name="context">Database connection context</param>
        public PhysicalPersonTypeDAO(UnitOfWorkBase context) : base(context) { }

        /// <summary>
        /// Download collection
        /// </summary>
        public void Load()
        {
            // Sorted by Name in memory after loading all rows.
            _list = DbSet.ToList().OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Gets the set of objects for the overridden Get, Fetch and Count methods
        /// </summary>
        protected override IQueryable<PhysicalPersonType> DbSetView
        {
            get
            {
                return _list.AsQueryable();
            }
        }

        /// <summary>
        /// Excludes the entry whose Id is 1 and keeps every other loaded type; works on the cache,
        /// so Load must run first.
        /// </summary>
        public List<PhysicalPersonType> GetOnlyIndividualBusinessmen()
        {
            return DbSetView.Where(x => x.Id != 1).ToList();
        }
    }
}
