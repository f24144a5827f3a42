namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>
    /// An inspector of an inspectorate.
    /// </summary>
    public class Inspector
    {
        public long Id { get; set; }

        public long? Inspectorate_Id { get; set; }

        public virtual Inspectorate Inspectorate { get; set; }
    }
}
