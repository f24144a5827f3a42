/*
 * Status of a TaskTaltator, linked through TaskTaltator.TaskTaltatorStatus_Id, with an id and a
 * name.
 */
namespace IS.DaldeNia.Core.Data
{
    public class TaskTaltatorStatus
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
