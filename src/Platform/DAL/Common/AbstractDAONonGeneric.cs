namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// Base of the DAOs that only run queries (reports) on the unit of work.
    /// </summary>
    public abstract class AbstractDAO
    {
        protected readonly UnitOfWorkBase _unitOfWork;

        protected AbstractDAO(UnitOfWorkBase unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }
    }
}
