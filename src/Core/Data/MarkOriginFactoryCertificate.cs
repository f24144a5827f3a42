namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A certificate that covers a mark of a factory.
    /// </summary>
    public class MarkOriginFactoryCertificate
    {
        public long Id { get; set; }

        public long? MarkOriginFactory_Id { get; set; }

        public virtual MarkOriginFactory MarkOriginFactory { get; set; }

        public long? Certificate_Id { get; set; }

        public virtual Certificate Certificate { get; set; }
    }
}
