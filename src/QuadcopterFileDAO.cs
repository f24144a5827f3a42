/*
 * Reads quadcopter files with their car loaded, and checks whether a file with the same name and
 * video date is already stored.
 */
using System.Linq;
using System.Data.Entity;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.DAL.NSI.Interface;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
    public class QuadcopterFileDAO : AbstractDAO<QuadcopterFile>, IQuadcopterFileDAO
    {
        public QuadcopterFileDAO(UnitOfWork unitOfWork) : base(unitOfWork)
        {
        }

        protected override IQueryable<QuadcopterFile> DbSetView
        {
            get
            {
                return DbSet.Include(x => x.QuadcopterCar);
            }
        }

        public bool FindDuplicate(QuadcopterFile file)
        {
            // Matches on name and video date only; ids are not compared.
            return DbSet.Any(x => x.Name == file.Name && x.VideoDate == file.VideoDate);
        }
    }
}
