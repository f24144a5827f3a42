using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A model name in a leaf group of the model tree, kept by an inspectorate.
    /// </summary>
    public class CarName
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }

        public long? MarkGroup_Id { get; set; }

        public virtual MarkGroup MarkGroup { get; set; }

        public long? Inspectorate_Id { get; set; }

        public virtual Inspectorate Inspectorate { get; set; }
    }
}
