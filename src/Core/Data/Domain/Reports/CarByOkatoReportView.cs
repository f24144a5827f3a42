using System;

namespace IS.DaldeNia.Core.Data.Domain.Reports
{
    /// <summary>
    /// A car of the reports by OKATO code, with its owner.
    /// </summary>
    public class CarByOkatoReportView
    {
        public string PersonName { get; set; }
        public string Address { get; set; }
        public string OkatoCode { get; set; }
        public DateTime? RegistrationDate { get; set; }
        public string CarName { get; set; }
        public int? IssueYear { get; set; }
        public string FactoryNumber { get; set; }
        public string EngineNumber { get; set; }
        public string Svr { get; set; }
        public string Psm { get; set; }
        public string Grz { get; set; }
    }
}
