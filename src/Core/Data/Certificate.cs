using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A certificate of an origin factory, kept by an inspectorate.
    /// </summary>
    public class Certificate
    {
        public long Id { get; set; }

        public bool IsActive { get; set; }

        public long? OriginFactory_Id { get; set; }

        public virtual OriginFactory OriginFactory { get; set; }

        public long? Inspectorate_Id { get; set; }

        public virtual Inspectorate Inspectorate { get; set; }
    }
}
