using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

using System.Data.Entity;

namespace IS.DaldeNia.DAL.NSI  
{
    /// <summary>
    /// DAO для работы с таблицей MarkOriginFactory (Марка-Завод изготовитель)
    /// </summary>
    public class MarkOriginFactoryDAO : AbstractDAO<MarkOriginFactory>
    {
        #region .ctor

        public MarkOriginFactoryDAO(UnitOfWorkBase context) 
            : base(context)
        {
        }

        #endregion
        /// <summary>
        /// OriginFactory is eager-loaded for every query built on this view.
        /// </summary>
        protected override IQueryable<MarkOriginFactory> DbSetView 
        {
            get { return this.DbSet.Include(x => x.OriginFactory); }
        }
        /// <summary>
        /// Список всех Марка-ЗавИзг по Марка для отображения в гриде
        /// </summary>
        /// <param name="mark">Марка автомобиля</param>
        /// <returns>Список Марка-ЗавИзг</returns>
        public List<MarkOriginFactory> Get(Mark mark)
        {
            // A null mark gives an empty list.
            if (mark == null)
                return new List<MarkOriginFactory>();

            // Also loads each factory's Certificate. Links to inactive factories are left out.
            return  this.DbSetView.Include (y => y.OriginFactory.Certificate).Where(x => x.Mark.Id == mark.Id && x.OriginFactory.IsActive).ToList ();
        }
        /// <summary>
        /// список всех Марка-ЗавИзг по Марка
        /// </summary>
        /// <param name="mark">Марка автомобиля</param>
        /// <returns>Список Марка-ЗавИзг</returns>
        public List<MarkOriginFactory> GetAllByMark(Mark mark)
        {
            // Unlike Get, mark must not be null here, and inactive factories are kept.
            return this.DbSetView.Where(x => x.Mark.Id == mark.Id).ToList();
        }

        /// <summary>
        /// Список всех Марка-ЗавИзг по Завод_Изготовитель для отображения в гриде 
        /// </summary>
        /// <param name="originFactory">заводы изготовители</param>
        /// <returns>список Марка-ЗавИзг</returns>
        public List<MarkOriginFactory> GetByOriginFactory(OriginFactory originFactory)
        {
            // A null factory gives an empty list.
            if (originFactory == null)
                return new List<MarkOriginFactory>();

            return this.DbSetView.Where(x => x.OriginFactory.Id == originFactory.Id).ToList();
        }

        /// <summary>
        /// Получить объект по заводу и марке
        /// </summary>
        /// <param name="factoryId">идентификатор завода</param>
        /// <param name="markId">идентификатор Марки</param>
        public MarkOriginFactory GetItemByFactoryAndMark(long factoryId, long markId)
        {
            // Single throws when the pair is missing or duplicated.
            return this.DbSet.Single(x => x.Mark.Id == markId && x.OriginFactory.Id == factoryId);
        }

        /// <summary>
        /// Установка признака 'По умолчанию'
        /// </summary>
        /// <param name="markOriginFactoryId">идетификатор записи</param>
        /// <param name="markId">идентификатор Марки</param>
        public void SetDefault(long markOriginFactoryId, long markId)
        {
            //Сбрасываем признак у всех записей с заданной Маркой и с установленным признакои
            var record = this.DbSet.Include(x => x.Mark).Include (x => x.OriginFactory).Where(x => x.Mark.Id == markId && x.IsDefault).ToList();
            // Every current default for the mark is cleared before the chosen record is flagged,
            // so at most one stays default. If the chosen id does not exist, Single throws after
            // the flags are already cleared in memory. Nothing is saved here, so the caller must
            // call SaveChanges.
            foreach (var item in record)
            {
                item.IsDefault = false;
            }
            //Устанавливаем новый признак
            this.DbSet.Include(x => x.Mark).Include(x => x.OriginFactory).Single(x => x.Id == markOriginFactoryId).IsDefault = true;
        }

        /// <summary>
        /// Добавление завода изготовителя к марок
        /// </summary>
        /// <param name="mark">марка автомобиля</param>
        /// <param name="mof">Завод-изготовитель вместе с признаком 'по умолчанию'</param>
        /// <returns>Марка-Завод изготовитель</returns>
        public MarkOriginFactory  AddOriginFactoryToMark(Mark mark, MarkOriginFactory mof)
        {

            // Both DAOs share this unit of work, so the loaded Mark and OriginFactory are tracked
            // by the context that saves mof.
            MarkDAO mDAO = new MarkDAO(this._unitOfWork);
            OriginFactoryDAO ofDAO = new OriginFactoryDAO(_unitOfWork);
            
            // mof.OriginFactory must carry an Id; both ends are reloaded by id.
            mof.Mark = mDAO.GetById(mark.Id);
            mof.OriginFactory = ofDAO.GetById(mof.OriginFactory.Id);
            // Add skips an existing pair and returns null, but mof is returned either way. The
            // return value does not show whether a row was inserted.
            this.Add(mof);
            this._unitOfWork.SaveChanges();

            return mof;
        }
        /// <summary>
        /// Mark and OriginFactory are eager-loaded. Any failure, including a missing id, is
        /// rethrown as ApplicationException.
        /// </summary>
        public override MarkOriginFactory GetById(long id)
        {
            try
            {
                return DbSetView.Include(x => x.Mark)
                    .Include(x => x.OriginFactory)
                        .Single(x => x.Id == id);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Ошибка при получении объекта {0}.{1}", DbSetView.GetType(),
                                                             Platform.Common.ExceptionHelper.GetFullMessage(ex)));
            }
        }

        /// <summary>
        /// Метод проверки связки Марка-Завод-Изготовитель
        /// </summary>
        /// <param name="m">Марка</param>
        /// <param name="of">Завод-Изготовитель</param>
        /// <returns>Возвращает true, если связка найдена.</returns>
        public bool Exists(Mark m, OriginFactory of)
        {
            // m and of must be non-null; only their ids are compared.
            return this.DbSetView.Where(x=>x.OriginFactory.Id == of.Id && x.Mark.Id == m.Id).Count() > 0;
        }

        /// <summary>
        /// A duplicate mark/factory pair returns null and is not added.
        /// </summary>
        public override MarkOriginFactory Add(MarkOriginFactory entity)
        {
            return Exists(entity.Mark, entity.OriginFactory) ? null : base.Add(entity);
        }
    }
}
