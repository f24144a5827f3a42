/*
 * Reference entity holding only an id and a display name.
 */
namespace IS.DaldeNia.Core.Data
{
    public class TaskStatusType
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
