/*
 * A territorial inspectorate; persons, inspectors and the session's Current refer to it by
 * Inspectorate_Id.
 */
namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>
    /// A territorial inspectorate.
    /// </summary>
    public class Inspectorate
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public int Code { get; set; }

        public int RegionCode { get; set; }
    }
}
