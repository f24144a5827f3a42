namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A factory that makes vehicles.
    /// </summary>
    public class OriginFactory
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
