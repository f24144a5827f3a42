using System;

namespace IS.DaldeNia.Core.Data.View
{
    /// <summary>
    /// A certificate issued to a person (a row of vwCertificate).
    /// </summary>
    public class CertificateIssueView
    {
        public long PersonId { get; set; }

        public DateTime DateIssued { get; set; }
    }
}
