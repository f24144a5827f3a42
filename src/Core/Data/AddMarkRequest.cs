namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A request to add a mark to the reference.
    /// </summary>
    public class AddMarkRequest
    {
        public long Id { get; set; }

        public long? Mark_Id { get; set; }

        public virtual Mark Mark { get; set; }
    }
}
