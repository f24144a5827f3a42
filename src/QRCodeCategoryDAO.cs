namespace IS.DaldeNia.DAL.NSI
{
    using System.Collections.Generic;
    using System.Linq;
    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.Platform.DAL.Common;

    /// <summary>
    /// Looks up QR code categories by exact equality on one field at a time.
    /// </summary>
    public class QRCodeCategoryDAO : AbstractDAO<QRCodeCategory>
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="QRCodeCategoryDAO">QRCodeCategoryDAO</see> 
        /// </summary>
        /// <param name="context">Контекст базы</param>
        public QRCodeCategoryDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        /// <summary>
        /// Метод получает список категории по Категории TALTATOR
        /// </summary>
        /// <param name="category">В ведённый текст для сравнения</param>
        /// <returns>Список категорий QR кода</returns>
        public List<QRCodeCategory> GetByCategory(string category)
        {
            // Comparison happens in the database, so whether case matters depends on the column
            // collation there.
            return DbSet.Where(x => x.Category == category).ToList();
        }

        /// <summary>
        /// Метод получает список категории по KBK
        /// </summary>
        /// <param name="KBKtext">В ведённый текст для сравнения</param>
        /// <returns>Список категорий QR кода</returns>
        public List<QRCodeCategory> GetByKBK(string KBKtext)
        {
            return DbSet.Where(x => x.KBK == KBKtext).ToList();
        }

        /// <summary>
        /// Метод получает список категории по Операции TALTATOR
        /// </summary>
        /// <param name="operationName">В ведённый текст для сравнения</param>
        /// <returns>Список категорий QR кода</returns>
        public List<QRCodeCategory> GetByOperation(string operationName)
        {
            return DbSet.Where(x => x.OperationNameTALTATOR == operationName).ToList();
        }
    }
}
