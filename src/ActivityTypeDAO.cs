namespace IS.DaldeNia.DAL.NSI
{
    using IS.DaldeNia.Platform.Core.Data;
    using IS.DaldeNia.Platform.DAL.Common;
    using System.Linq;

    /// <summary>
    /// DAO ActivityType
    /// </summary>
    public class ActivityTypeDAO : AbstractDAO<ActivityType>
    {
        /// <summary>
        /// Creates a DAO ActivityType
        /// </summary>
        /// <param name="context">Database connection context</param>
        public ActivityTypeDAO(UnitOfWorkBase context) : base(context) { }

        /// <summary>
        /// Download collection
        /// </summary>
        public void Load()
        {
            // Materializes the whole table first, then sorts by Name in memory, so ordering
            // follows .NET string comparison, not database collation.
            _list = DbSet.ToList().OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Gets the set of objects for the overridden Get, Fetch and Count methods
        /// </summary>
        protected override IQueryable<ActivityType> DbSetView
        {
            get
            {
                // Until Load has run, _list is whatever the base holds, so Get, Fetch and Count
                // see no fresh data.
                return _list.AsQueryable();
            }
        }
    }
}
