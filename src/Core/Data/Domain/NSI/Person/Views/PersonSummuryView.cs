namespace IS.DaldeNia.Core.Data.Domain.NSI.Person.Views
{
    /// <summary>
    /// The summary of one person's cars on a date (fnGetSummuryOnPerson), with the residues of
    /// the duties for the payment summary (fnGetSummuryPaymentOnPerson).
    /// </summary>
    public class PersonSummuryView
    {
        public int Count { get; set; }
        public int? TempRegistration { get; set; }
        public int WithCheckup { get; set; }
        public int? WithCheckupTempRegistration { get; set; }
        public int WithoutGRZ { get; set; }
        public int? CheckupShownCount { get; set; }
        public decimal? DutyResidue { get; set; }
        public decimal? GovernmentDutyResidue { get; set; }
    }
}
