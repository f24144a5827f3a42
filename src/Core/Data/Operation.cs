using System;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A registration operation done for a person.
    /// </summary>
    public class Operation
    {
        public long Id { get; set; }

        public long? Person_Id { get; set; }

        public long OperationType_Id { get; set; }

        public DateTime OperationDate { get; set; }

        /// <summary>
        /// The car of a car operation (registration 8, deregistration 14).
        /// </summary>
        public long? Car_Id { get; set; }

        public long? DeregistrationReason_Id { get; set; }

        /// <summary>
        /// The registration certificate (SVR) handed in at the operation.
        /// </summary>
        public string DiscardSvr { get; set; }
    }
}
