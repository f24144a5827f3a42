namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// Payment documents of the operations of one type in a period: their number and sum.
    /// </summary>
    public class APPaymentsByOperation
    {
        public long OperationType_Id { get; set; }

        public int PaymentCount { get; set; }

        public decimal Sum { get; set; }
    }
}
