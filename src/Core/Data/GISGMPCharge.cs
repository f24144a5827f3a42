namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A charge of a person sent to the state payments system (GIS GMP).
    /// </summary>
    public class GISGMPCharge
    {
        public long Id { get; set; }

        public long? Person_Id { get; set; }
    }
}
