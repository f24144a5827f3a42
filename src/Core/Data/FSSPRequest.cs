using System;
using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A request from the bailiff service (FSSP) about debtors: plain (their machines), by UTM
    /// (their tractor-driver licences), by machines and UTM, or by a decision on given machines.
    /// </summary>
    public class FSSPRequest
    {
        public long Id { get; set; }

        /// <summary>
        /// The number of the request in its office.
        /// </summary>
        public int? Identity { get; set; }

        public DateTime? DateOfRequest { get; set; }

        public string FileName { get; set; }

        public bool IsRequestByUtm { get; set; }

        public bool? IsRequestByCarsAndUtm { get; set; }

        public bool? IsRequestByDecision { get; set; }

        public long? Inspector_Id { get; set; }

        public virtual Inspector Inspector { get; set; }

        public virtual ICollection<FSSPRequestItem> FSSPRequestItem { get; set; }

        /// <summary>
        /// The reply to the request (it keeps the request's key).
        /// </summary>
        public virtual FSSPReply FSSPReply { get; set; }
    }
}
