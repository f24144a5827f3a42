namespace IS.DaldeNia.DAL.NSI
{
    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.Platform.DAL.Common;
    using System.Linq;

    /// <summary>
    /// DAO JuridicalPersonType
    /// </summary>
    public class JuridicalPersonTypeDAO : AbstractDAO<JuridicalPersonType>
    {
        /// <summary>
        /// Creates a DAO JuridicalPersonType
        /// </summary>
        /// <param name="context">Database connection context</param>
        public JuridicalPersonTypeDAO(UnitOfWorkBase context) : base(context) { }

        /// <summary>
        /// Download collection
        /// </summary>
        public void Load()
        {
            // Unlike the other dictionaries, sorted by Name descending, after loading all rows.
            _list = DbSet.ToList().OrderByDescending(x => x.Name).ToList();
        }

        /// <summary>
        /// Gets the set of objects for the overridden Get, Fetch and Count methods
        /// </summary>
        protected override IQueryable<JuridicalPersonType> DbSetView
        {
            get
            {
                // Null until Load has run.
                return _list.AsQueryable();
            }
        }
    }
}
