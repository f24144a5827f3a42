/*
 * Adds nullable counts of registered and archived cars to the totals inherited from
 * TotalCounterBase.
 */
using IS.DaldeNia.BLL.NSI.Param;
using IS.DaldeNia.Core.Data;

namespace IS.DaldeNia.DAL.NSI
{
    /**
     * Результаты для подсчета итогов формы Собственники
     */ 
    public class PersonTotalCounter : IS.DaldeNia.Platform.DAL.Common.TotalCounterBase
    {
        public int? RegisteredCarCount { get; set; }
        public int? ArchivedCarCount { get; set; }
    }

}
