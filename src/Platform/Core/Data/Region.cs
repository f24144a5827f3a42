/*
 * A region whose Name leads a Person's FullAddress when it is loaded.
 */
namespace IS.DaldeNia.Platform.Core.Data
{
    public class Region
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public int? Code { get; set; }

        public bool? IsActive { get; set; }
    }
}
