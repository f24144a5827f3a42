using System.Linq;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// Base DAO of the register of owners: the person numbers.
    /// </summary>
    public class PersonDAOPlatform : AbstractDAO<Person>
    {
        public PersonDAOPlatform(UnitOfWorkBase unitOfWork)
            : base(unitOfWork)
        {
        }

        /// <summary>
        /// The largest person number, or null when there are no persons.
        /// </summary>
        public long? GetMaxNumber()
        {
            return DbSet.Max(x => (long?)x.Number);
        }

        /// <summary>
        /// The next free person number.
        /// </summary>
        public long GetPersonNumber()
        {
            return (GetMaxNumber() ?? 0) + 1;
        }

        /// <summary>
        /// The next free person number of a work place: the region code, the inspectorate code in
        /// three digits and the work place code in two, followed by a sequence of six digits.
        /// </summary>
        public long GetPersonNumber(byte regionCode, int inspectorateCode, int workPlaceCode)
        {
            var first = ((regionCode * 1000L + inspectorateCode) * 100 + workPlaceCode) * 1000000;
            var last = first + 999999;
            var max = DbSet.Where(x => x.Number > first && x.Number <= last).Max(x => (long?)x.Number);
            return (max ?? first) + 1;
        }
    }
}
