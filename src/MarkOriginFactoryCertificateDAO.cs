using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;

using System.Data.Entity;

namespace IS.DaldeNia.DAL.NSI
{
    /// <summary>
    /// DAO для работы с таблицей MarkOriginFactoryCertificate (Марка изготовителя-Сертификат)
    /// </summary>
    public class MarkOriginFactoryCertificateDAO : AbstractDAO<MarkOriginFactoryCertificate>
    {
        #region .ctor

        public MarkOriginFactoryCertificateDAO(UnitOfWorkBase context)
            : base(context)
        {
        }
        #endregion
        /// <summary>
        /// Built on DbSet directly, with only Certificate eager-loaded.
        /// </summary>
        protected override IQueryable<MarkOriginFactoryCertificate> DbSetView
        {

            get { return this.DbSet.Include(x => x.Certificate); }
        }
        /// <summary>
        /// Искать объект по марка изготовителя/сертификат
        /// </summary>
        /// <param name="marOriginFactoryId">Идентификатор марки изготовителя</param>
        /// <param name="certificate">Идендификатор сертификата</param>
        /// <returns>объект соединения</returns>
        public MarkOriginFactoryCertificate GetOnMarkOriginFactoryAndCertificate(long marOriginFactoryId, long certificate)
        {
            // Single throws when the pair has no link or several links. DbSet is used, so
            // Certificate is not eager-loaded here.
            return this.DbSet.Single(x => x.MarkOriginFactory.Id == marOriginFactoryId && x.Certificate.Id == certificate);
        }

        /// <summary>
        /// Получить все связанные сертификаты
        /// </summary>
        /// <param name="markOriginFactory">Марка изготовителя</param>
        /// <returns>список объектов соединения</returns>
        public List<MarkOriginFactoryCertificate> Get(MarkOriginFactory markOriginFactory)
        {
            // A null factory mark gives an empty list instead of an exception.
            if (markOriginFactory == null)
                return new List<MarkOriginFactoryCertificate> ();

            // Links to inactive certificates are omitted.
            return this.DbSetView.Where(x => x.MarkOriginFactory.Id == markOriginFactory.Id && x.Certificate.IsActive).ToList();
        }

        /// <summary>
        /// Добавление сертификата к марке изготовителя с сохранением изменений
        /// </summary>
        /// <param name="cer">сертификат</param>
        /// <param name="mofc">объект соединения</param>
        public void AddCertificateToMarkOriginFactoryCertificate (Certificate cer, MarkOriginFactoryCertificate mofc)
        {
            // Both DAOs share this unit of work, so the entities they load are tracked by the same
            // context and saved by the one SaveChanges below.
            CertificateDAO cDAO = new CertificateDAO(this._unitOfWork);
            MarkOriginFactoryDAO mofDAO = new MarkOriginFactoryDAO(_unitOfWork);

            // Reloads both ends by id so the link points at tracked instances.
            // mofc.MarkOriginFactory must already be set and carry an Id.
            mofc.Certificate = cDAO.GetById(cer.Id);
            mofc.MarkOriginFactory = mofDAO.GetById(mofc.MarkOriginFactory.Id);
            // The key ids are copied because Add checks for duplicates by these id fields, not by
            // navigation properties.
            mofc.Certificate_Id = mofc.Certificate.Id;
            mofc.MarkOriginFactory_Id = mofc.MarkOriginFactory.Id;
            // If the pair already exists, Add returns null and adds nothing, but SaveChanges still
            // runs.
            this.Add(mofc);
            this._unitOfWork.SaveChanges();

        }

        /// <summary>
        /// Проверка существования объекта связи
        /// </summary>
        /// <param name="cer_Id">Идентификатор сертификата</param>
        /// <param name="mof_Id">Идетификатор Марка изготовителя</param>
        /// <returns>Признак существования объекта</returns>
        public bool Exists(long? cer_Id, long? mof_Id)
        {
            // Matches on the key columns, so it works before any navigation property is loaded.
            return this.DbSet.Where(x => x.MarkOriginFactory_Id == mof_Id && x.Certificate_Id == cer_Id).Count() > 0;
        }
        /// <summary>
        /// Проверка привязки записи таблицы к Car
        /// </summary>
        /// <param name="markOriginFactoryCertificateId">Идентификатор записи</param>
        /// <returns>Признак отсутствия привязки</returns>
        public bool NotInUse(long markOriginFactoryCertificateId)
        {
            // True when no Car references this id. The link itself does not have to exist.
            return !this._unitOfWork.DbSet<Car>().Any(x => x.MarkOriginFactoryCertificate_Id == markOriginFactoryCertificateId);
        }

        /// <summary>
        /// Добавление связи марка изготовителя - сертификат
        /// </summary>
        /// <param name="entity">Новое значение </param>
        public override MarkOriginFactoryCertificate Add(MarkOriginFactoryCertificate entity)
        {
            // A duplicate certificate/factory-mark pair returns null, so callers must check the
            // result.
            return Exists(entity.Certificate_Id, entity.MarkOriginFactory_Id) ? null : base.Add(entity);
        }

        /// <summary>
        /// Получить запись по ее ID
        /// </summary>
        /// <param name="id">id записи</param>
        public override MarkOriginFactoryCertificate GetById(long id)
        {
            try
            {
                // Extends the Certificate include with the factory mark, its Mark and its
                // OriginFactory.
                return DbSetView.Include(x => x.MarkOriginFactory)
                    .Include(x => x.MarkOriginFactory.Mark)
                    .Include(x => x.MarkOriginFactory.OriginFactory)
                        .Single(x => x.Id == id);
            }
            catch (Exception ex)
            {
                // Any failure, including no matching row, becomes an ApplicationException. The
                // original exception is only in the message text, not attached as InnerException.
                throw new ApplicationException(string.Format("Ошибка при получении объекта {0}.{1}", DbSetView.GetType(),
                                                             Platform.Common.ExceptionHelper.GetFullMessage(ex)));
            }
        }
    }
}
