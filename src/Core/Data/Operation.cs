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
    }
}
