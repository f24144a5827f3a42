namespace IS.DaldeNia.DAL.NSI
{
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.Platform.DAL.Common;

    /// <summary>
    /// DAO для работы с таблицей AddMarkRequest (Заявка на добавление Марка)
    /// </summary>
    public class AddMarkRequestDAO : AbstractDAO<AddMarkRequest>
    {
        #region .ctor

        public AddMarkRequestDAO(UnitOfWorkBase context)
            : base(context)
        {
        }
        #endregion
        /// <summary>
        /// Eager-loads Mark so callers can read a request's mark without a separate query per row.
        /// </summary>
        protected override IQueryable<AddMarkRequest> DbSetView
        {
            get { return base.DbSetView.Include(x => x.Mark); }
        }

        /// <summary>
        /// Получить список заявок по марке
        /// </summary>
        /// <param name="markId"> Идентификатор марки </param>
        /// <returns> Список заявок </returns>
        public List<AddMarkRequest> GetAllActiveByMark(long markId)
        {
            // Reads base.DbSetView, not this class's override. Requests whose mark is inactive are
            // left out, and an unknown markId gives an empty list.
            return base.DbSetView.Where(x => x.Mark.Id == markId && x.Mark.IsActive).ToList();
        }
    }
}
