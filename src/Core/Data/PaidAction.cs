namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A payment made towards an administrative violation.
    /// </summary>
    public class PaidAction
    {
        public long Id { get; set; }

        public long? Payment_Id { get; set; }

        public virtual GISGMPPayment Payment { get; set; }
    }
}
