namespace IS.DaldeNia.DAL.NSI
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Data.Entity;
    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.Platform.DAL.Common;

    /// <summary>
    /// DAO for Country
    /// </summary>
    public class CountryDAO : AbstractDAO<Country>
    {
        /// <summary>
        /// Creates a DAO Country
        /// </summary>
        /// <param name="context">Database connection context</param>
        public CountryDAO(UnitOfWorkBase context) : base(context) { }

        /// <summary>
        /// Download collection
        /// </summary>
        public void Load()
        {
            // Sorts by FullName in memory after fetching every row. The rows are not tracked, so
            // the names GetAll upper-cases are never saved.
            _list = DbSet.AsNoTracking().ToList().OrderBy(x => x.FullName).ToList();
        }

        /// <summary>
        /// Gets the set of objects for the overridden Get, Fetch and Count methods
        /// </summary>
        protected override IQueryable<Country> DbSetView
        {
            get
            {
                return _list.AsQueryable();
            }
        }

        public Country GetByCode(int code)
        {
            // Queries the database directly, bypassing the cached list, so it works without Load.
            return DbSet.Where(x => x.CountryCode == code).FirstOrDefault();
        }

        public override List<Country> GetAll()
        {
            // Re-sorting by FullName keeps the order even if _list was filled some other way.
            var list = DbSetView.OrderBy(x => x.FullName).ToList();
            // Upper-cases FullName on the cached instances themselves, so later reads from _list
            // see the changed text.
            list.ForEach(x => x.FullName = x.FullName.ToUpper());

            return list;
        }

        public List<Country> GetAllWithoutLoad()
        {
            // Same as GetAll, but reads the database instead of the cache.
            // Read without tracking, so the upper-cased names are never saved.
            var list = DbSet.AsNoTracking().OrderBy(x => x.FullName).ToList();
            list.ForEach(x => x.FullName = x.FullName.ToUpper());

            return list;
        }

        public Country GetById(long? id)
        {
            return DbSet.Where(e => e.Id == id).FirstOrDefault();
        }

        public Country GetByFullName(string name)
        {
            return DbSet.Where(x => x.FullName == name).FirstOrDefault();
        }
    }
}
