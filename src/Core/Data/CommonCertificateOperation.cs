using System;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// An operation on a certificate issued to a physical person.
    /// </summary>
    public class CommonCertificateOperation
    {
        public long Id { get; set; }

        public long? Person_Id { get; set; }

        public DateTime DateIssued { get; set; }
    }
}
