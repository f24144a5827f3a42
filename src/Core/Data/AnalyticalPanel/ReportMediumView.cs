namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Tractor-driver licences (certificates) issued by an inspectorate in a period.
    /// </summary>
    public class ReportMediumView
    {
        public long? Inspectorate_Id { get; set; }

        public int CertificateCount { get; set; }
    }
}
