using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A request sent to the bailiff service (FSSP) on an administrative-violation decision.
    /// </summary>
    public class FSSPRequestService
    {
        public long Id { get; set; }

        public long? Inspector_Id { get; set; }

        [ForeignKey("Inspector_Id")]
        public virtual Inspector Inspector { get; set; }

        /// <summary>
        /// The inspector who cancelled the request.
        /// </summary>
        public long? CancelInspector_Id { get; set; }

        [ForeignKey("CancelInspector_Id")]
        public virtual Inspector CancelInspector { get; set; }

        public long? AdministrativeViolationDecision_Id { get; set; }

        [ForeignKey("AdministrativeViolationDecision_Id")]
        public virtual AdministrativeViolationDecision AdministrationViolationDecision { get; set; }

        public virtual ICollection<FSSPResolutionSPI> FSSPResolutionSPI { get; set; }

        /// <summary>
        /// One of FSSPRequestServiceConsts.
        /// </summary>
        public int StatusType { get; set; }

        public DateTime? OperationDate { get; set; }

        public string ExternalKey { get; set; }

        public string MessageId { get; set; }
    }
}
