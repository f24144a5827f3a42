namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A payment of a person received from the state payments system (GIS GMP).
    /// </summary>
    public class GISGMPPayment
    {
        public long Id { get; set; }

        public long? Person_Id { get; set; }
    }
}
