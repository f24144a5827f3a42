using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A payment document charged to a person.
    /// </summary>
    public class PaymentDocument
    {
        public long Id { get; set; }

        public long? Person_Id { get; set; }

        public virtual Person Person { get; set; }

        /// <summary>
        /// The operation paid for.
        /// </summary>
        public long? Operation_Id { get; set; }

        public decimal Sum { get; set; }
    }
}
