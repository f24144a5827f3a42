/*
 * Builds the printable vehicle list per okatoCode as raw SQL over dbo.fnGetCar joined to
 * dbo.PersonSet. It keeps non-archived cars of person group 1 and orders them by owner name.
 * GetReport formats its parameters into the query text and runs it through the unit of work,
 * returning CarByOkatoReportView rows as a list.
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
    /// Отчет для печати по "Списку транспортных средств по округам (Физические лица, состоящих на учете в отделении Госавтоинспекции по округам и районам)"
    /// </summary>
    public class CarByOkatoPhysicalReportDAO : AbstractDAO
    {
        public CarByOkatoPhysicalReportDAO(UnitOfWork unitOfWork)
            : base(unitOfWork)
        {

        }

        public List<CarByOkatoReportView> GetReport(long? inspectorate_Id, DateTime? endDate, string okatoCode)
        {
            // Single quotes are doubled so the code stays inside its SQL string literal; for
            // example, O'K becomes O''K. A null code formats as an empty string, which makes the
            // '{2}' = '' test true and drops the area filter.
            okatoCode = okatoCode == null ? null : okatoCode.Replace("'", "''");
            // The end date is written as yyyyMMdd digits inside quotes, and a null date formats as
            // an empty quoted literal. The area code appears twice, as {2}, so that one condition
            // can either match it or be switched off.
            var query = string.Format(@"SELECT c.PersonName, c.PersonAddress address, p.OkatoCode, c.RegistrationDate, (c.CarName +', '+c.Mark) CarName,
                                           c.IssueYear, c.WorkNumber FactoryNumber, c.EngineNumber, (c.SvrSerie+' '+(convert(varchar(1000),c.SvrNumber))) svr, c.CurrentPsm Psm, (c.GrzSerie+' '+(convert(varchar(1000),c.GrzNumber))) grz      
                                           FROM dbo.fnGetCar({0}, '{1:yyyyMMdd}', DEFAULT, DEFAULT) c, dbo.PersonSet p
                                           where c.IsArchive = 0
                                           and c.PersonGroup_Id = 1 
                                           and p.Id = c.Person_Id 
                                           and (p.okatoCode = '{2}' or '{2}' = '')
                                           ORDER BY c.PersonName", inspectorate_Id, endDate, okatoCode);
            // A null inspectorate would format as nothing and leave fnGetCar with an empty first
            // argument. The query is therefore rebuilt with a literal null there, and the
            // remaining placeholders shift down: the end date becomes {0} and the area code {1}.
            if (!inspectorate_Id.HasValue)
            {
                query = string.Format(@"SELECT c.PersonName, c.PersonAddress address, p.OkatoCode, c.RegistrationDate, (c.CarName +', '+c.Mark) CarName,
                                           c.IssueYear, c.WorkNumber FactoryNumber, c.EngineNumber, (c.SvrSerie+' '+(convert(varchar(1000),c.SvrNumber))) svr, c.CurrentPsm Psm, (c.GrzSerie+' '+(convert(varchar(1000),c.GrzNumber))) grz      
                                           FROM dbo.fnGetCar(null, '{0:yyyyMMdd}', DEFAULT, DEFAULT) c, dbo.PersonSet p
                                           where c.IsArchive = 0
                                           and c.PersonGroup_Id = 1 
                                           and p.Id = c.Person_Id 
                                           and (p.okatoCode = '{1}' or '{1}' = '')
                                           ORDER BY c.PersonName", endDate, okatoCode);
            }

            return _unitOfWork.ExecuteQuery<CarByOkatoReportView>(query).ToList();
        }

    }   
}
