namespace IS.DaldeNia.DAL.NSI
{
    using System.Collections.Generic;
    using System.Linq;
    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.Core.Data.Dto;
    using IS.DaldeNia.Platform.DAL.Common;
    using System.Data.Entity;
    using IS.DaldeNia.Platform.Core.Data;


    /// <summary>
    /// QR codes are always loaded together with their inspector, because selection goes through the
    /// inspector's inspectorate.
    /// </summary>
    public class QRCodeDAO : AbstractDAO<QRCode>
    {
        /// <summary>
        ///  Инициализирует новый экземпляр класса <see cref="AbstractDAO{QRCode}">QRCodeDAO</see> 
        /// </summary>
        /// <param name="context">Контекст базы</param>
        public QRCodeDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        /// <summary>
        /// Представление набора данных модели.
        /// </summary>
        protected override IQueryable<QRCode> DbSetView
        {
            get
            {
                // Any query through DbSetView already has Inspector loaded.
                return DbSet.Include(x => x.Inspector);
            }
        }

        /// <summary>
        /// Метод получает список QR кода по территориальному управлению ГТН
        /// </summary>
        /// <param name="inspectorate_Id">Территориальное управление ГТН</param>
        /// <returns>Список QR кода</returns>
        public List<QRCode> Get(long inspectorate_Id)
        {
            // Filters through the inspector's inspectorate, not a field of the QR code itself, so
            // a code with no inspector is never returned.
            return DbSet.Where(x => x.Inspector.Inspectorate_Id == inspectorate_Id).Include(x => x.Inspector).ToList();
        }
     }
}
