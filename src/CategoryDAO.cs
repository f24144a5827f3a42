/*
 * Caches Category rows in _list, ordered by Code, and answers GetAll and GetByName from that cache
 * instead of the database, so Load must run before either call.
 */
namespace IS.DaldeNia.DAL.NSI
{
    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.Platform.DAL.Common;
    using System.Collections.Generic;
    using System.Linq;

    public class CategoryDAO : AbstractDAO<Category>
    {
        public CategoryDAO(UnitOfWorkBase context) : base(context) 
        {
            // _list may already be filled when the base constructor returns; attaching each cached
            // entity makes this context track them.
            if (_list != null)
                _list.ForEach(x => DbSet.Attach(x));
        }

        public void Load()
        {
            _list = DbSet.OrderBy(x => x.Code).ToList();
        }

        /// <summary>
        /// Gets the set of objects for the overridden Get, Fetch and Count methods
        /// </summary>
        protected override IQueryable<Category> DbSetView
        {
            get
            {
                return _list.AsQueryable();
            }
        }

        public override List<Category> GetAll()
        {
            return DbSetView.ToList();
        }

        public Category GetByName(string name)
        {
            // Compares the argument with Code and returns null when no cached category matches.
            return DbSetView.Where(x => x.Code == name).FirstOrDefault();
        }
    }
}
