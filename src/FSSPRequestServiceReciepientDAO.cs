/*
 * Reads FSSP request recipients from the plain set, either filtered by a region code or found by a
 * single recipient code.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using System.Linq;
using System.Data.Entity;
using System.Collections.Generic;

namespace IS.DaldeNia.DAL.NSI
{
    public class FSSPRequestServiceReciepientDAO : AbstractDAO<FSSPRequestServiceReciepient>
    {
        public FSSPRequestServiceReciepientDAO(UnitOfWorkBase context) : base(context) { }


        public List<FSSPRequestServiceReciepient> GetAllWithRegionCode(int regionCode)
        {
            // The int region code is compared as text, so 77 matches a CodeVKTO of "77".
            return DbSet.Where(x => x.CodeVKTO == regionCode.ToString()).ToList(); ;
        }

        public FSSPRequestServiceReciepient GetByCode(string code)
        {
            return DbSet.FirstOrDefault(x => x.CodeVKSP == code);
        }
    }
}
