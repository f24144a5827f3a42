using System;
using System.Collections.Generic;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// An entry of the report register: a report of one template for one period (PeriodType holds
    /// a ReportRegisterPeriodType), with the inspectorates allowed to fill it.
    /// </summary>
    public class ReportRegister
    {
        public long Id { get; set; }

        public int PeriodType { get; set; }

        public DateTime? BeginDate { get; set; }

        public bool? ReportDelivered { get; set; }

        public long? ReportTemplate_Id { get; set; }

        public virtual ReportTemplate ReportTemplate { get; set; }

        public virtual ICollection<ReportRegisterAccess> ReportRegisterAccess { get; set; }
    }
}
