/*
 * Data access for TaskTaltatorStatus records. It adds nothing beyond the shared AbstractDAO
 * behavior.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
    public class TaskTaltatorStatusDAO : AbstractDAO<TaskTaltatorStatus>
    {
        public TaskTaltatorStatusDAO(UnitOfWorkBase unitOfWork)
            : base(unitOfWork)
        {

        }
    }
}
