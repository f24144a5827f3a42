/*
 * Single check that returns whether a report register has access set for a given inspectorate.
 */
using IS.DaldeNia.Core.Data;
using System.Data.OleDb;

namespace IS.DaldeNia.DAL.NSI.Reports.Interface
{
    public interface IReportRegisterAccessDAO
    {

        bool IsAccessToReportExist(long reportRegisterId, long inspectorateId);


    }
}
