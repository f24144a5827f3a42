/*
 * Holds a request-service row with its inspector, inspectorate, status and send date; [NotMapped]
 * keeps it out of the Entity Framework model.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A row of vwFSSPRequestService.
    /// </summary>
    [NotMapped]
    public class FSSPRequestServiceView
    {
        public long Id { get; set; }

        public long? Inspector_Id { get; set; }

        public long? Inspectorate_Id { get; set; }

        public int StatusType { get; set; }

        /// <summary>
        /// Null when the row holds no send date.
        /// </summary>
        public DateTime? SendDate { get; set; }
    }
}
