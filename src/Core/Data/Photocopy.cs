namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A scanned copy of a document, kept for the object of ObjectType with the id Object_Id.
    /// </summary>
    public class Photocopy
    {
        public long Id { get; set; }

        public long Object_Id { get; set; }

        public string ObjectType { get; set; }
    }
}
