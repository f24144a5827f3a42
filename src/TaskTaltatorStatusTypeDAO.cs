/*
 * Data access whose entity is TaskStatusType, despite the class name. It adds only the AbstractDAO
 * base behavior.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
    public class TaskTaltatorStatusTypeDAO : AbstractDAO<TaskStatusType>
    {
        public TaskTaltatorStatusTypeDAO(UnitOfWorkBase unitOfWork)
            : base(unitOfWork)
        {

        }
    }
}
