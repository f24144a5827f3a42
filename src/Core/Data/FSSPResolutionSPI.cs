namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A resolution of the bailiff (SPI) in reply to a request; typeSpi tells its kind.
    /// </summary>
    public class FSSPResolutionSPI
    {
        public long Id { get; set; }

        public long? FSSPRequestService_Id { get; set; }

        public virtual FSSPRequestService FSSPRequestService { get; set; }

        public int typeSpi { get; set; }
    }
}
