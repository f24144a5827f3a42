/*
 * A kind of activity that a Person refers to by ActivityType_Id.
 */
namespace IS.DaldeNia.Platform.Core.Data
{
    public class ActivityType
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
