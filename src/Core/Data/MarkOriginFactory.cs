namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A factory that makes a mark; at most one per mark is the default.
    /// </summary>
    public class MarkOriginFactory
    {
        public long Id { get; set; }

        public long? Mark_Id { get; set; }

        public virtual Mark Mark { get; set; }

        public long? OriginFactory_Id { get; set; }

        public virtual OriginFactory OriginFactory { get; set; }

        public bool IsDefault { get; set; }
    }
}
