/*
 * Builds the report of vehicles without a passed technical checkup, per okatoCode, as raw SQL over
 * dbo.fnGetCar joined to dbo.PersonSet. It keeps non-archived cars flagged HasNoCheckup and orders
 * them by owner name. Parameters are formatted into the query text, and rows come back as
 * CarByOkatoReportView through the unit of work.
 */
using IS.DaldeNia.Core.Data.Domain.Reports;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IS.DaldeNia.DAL.NSI.CarReferences
{
    /// <summary>
    /// Отчет по "Списку транспортных средств по районам округа, не прошедших государственный технический осмотр"
    /// </summary>
    public class CarByOkatoWithFailedCheckupReportDAO : AbstractDAO
    {
        public CarByOkatoWithFailedCheckupReportDAO(UnitOfWork unitOfWork)
            : base(unitOfWork)
        {

        }

        public List<CarByOkatoReportView> GetReport(long? inspectorate_Id, DateTime? startDate, DateTime? endDate, string okatoCode)
        {
            // Doubling single quotes keeps the code inside its SQL literal; for example, A'B
            // becomes A''B. A null code becomes an empty string, so '{3}' = '' holds and every
            // area is included.
            okatoCode = okatoCode == null ? null : okatoCode.Replace("'", "''");
            // Placeholders map by position in the trailing argument list: {0} is the inspectorate,
            // {1} the end date passed to fnGetCar, and {3} the area code. Reordering those
            // arguments changes which value lands in each slot.
            var query = string.Format(@"SELECT c.PersonName, c.PersonAddress address, p.OkatoCode, c.RegistrationDate, (c.CarName +', '+c.Mark) CarName,
                                           c.IssueYear, c.WorkNumber FactoryNumber, c.EngineNumber, (c.SvrSerie+' '+(convert(varchar(1000),c.SvrNumber))) svr, c.CurrentPsm Psm, (c.GrzSerie+' '+(convert(varchar(1000),c.GrzNumber))) grz      
                                           FROM dbo.fnGetCar({0}, '{1:yyyyMMdd}', DEFAULT, DEFAULT) c, dbo.PersonSet p
                                           where p.id = c.person_id 
                                          -- and c.CheckupDate >= IsNull('{2:yyyyMMdd}',c.CheckupDate)
                                          -- and c.CheckupDate <= IsNull('{1:yyyyMMdd}',c.CheckupDate)
                                           and c.HasNoCheckup = 1
                                           and (p.okatoCode = '{3}' or '{3}' = '')
                                           and c.IsArchive = 0
                                           ORDER BY c.PersonName",
                                                                                                inspectorate_Id, endDate, startDate, okatoCode);
            // A null inspectorate would leave fnGetCar with an empty first argument, so this
            // variant writes a literal null instead. The end date then becomes {0} and the area
            // code {2}.
            if (!inspectorate_Id.HasValue)
            {
                query = string.Format(@"SELECT c.PersonName, c.PersonAddress address, p.OkatoCode, c.RegistrationDate, (c.CarName +', '+c.Mark) CarName,
                                           c.IssueYear, c.WorkNumber FactoryNumber, c.EngineNumber, (c.SvrSerie+' '+(convert(varchar(1000),c.SvrNumber))) svr, c.CurrentPsm Psm, (c.GrzSerie+' '+(convert(varchar(1000),c.GrzNumber))) grz      
                                           FROM dbo.fnGetCar(null, '{0:yyyyMMdd}', DEFAULT, DEFAULT) c, dbo.PersonSet p
                                           where p.id = c.person_id 
                                          -- and c.CheckupDate >= IsNull('{1:yyyyMMdd}',c.CheckupDate)
                                          -- and c.CheckupDate <= IsNull('{0:yyyyMMdd}',c.CheckupDate)
                                           and c.HasNoCheckup = 1
                                           and (p.okatoCode = '{2}' or '{2}' = '')
                                           and c.IsArchive = 0
                                           ORDER BY c.PersonName", endDate, startDate, okatoCode);
            }

            // Rows come back as CarByOkatoReportView, collected into a list.
            return _unitOfWork.ExecuteQuery<CarByOkatoReportView>(query).ToList();
        }
    }
}
