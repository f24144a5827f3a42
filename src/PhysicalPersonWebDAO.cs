namespace IS.DaldeNia.DAL.NSI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.Core.Data.Consts;
    using IS.DaldeNia.Platform.DAL.Common;
    using System.Data.Entity;

    /// <summary>
    /// DAO for work with PhysicalPerson
    /// </summary>
    public class PhysicalPersonWebDAO : PhysicalPersonDAO
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса PhysicalPersonWebDAO.
        /// </summary>
        /// <param name="context">Контекст</param>
        public PhysicalPersonWebDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        /// <summary>Получить коллекцию записей где PersonINN == inn
        /// Если inn==null или "" или пусто то вернет ничего
        /// </summary>
        /// <param name="number">Номер проверяемой записи</param>
        /// <param name="inn">Инн проверяемой записи</param>
        /// <returns>Коллекция записей PhysicalPerson</returns>
        public List<PhysicalPerson> GetByPersonInnForCreate(long number, string inn)
        {
            // A null or whitespace INN gives null rather than an empty list, so callers must check
            // for null.
            if (!string.IsNullOrWhiteSpace(inn))
            {
                // A record with the same Number is left out, so the record being created is not
                // counted as its own duplicate.
                return DbSetView.Where(x => x.Number != number && x.Inn == inn).ToList();
            }

            return null;
        }

        /// <summary>Получить коллекцию записей где PersonINN == inn и Id != id
        /// Если inn==null или "" или пусто то вернет ничего
        /// </summary>
        /// <param name="number">Номер проверяемой записи</param>
        /// <param name="id">Id проверяемой записи</param>
        /// <param name="version">Версия проверяемой записи</param>
        /// <param name="inn">Инн проверяемой записи</param>
        /// <returns>Коллекция записей PhysicalPerson</returns>
        public List<PhysicalPerson> GetByPersonInnForUpdate(long number, long id, long version, string inn)
        {
            if (!string.IsNullOrWhiteSpace(inn))
            {
                // A match must differ in Number and Id, so the checked record and its other
                // versions are not reported.
                return DbSetView.Where(x => x.Number != number && x.Id != id && x.Inn == inn).ToList();
            }

            return null;
        }

        /// <summary>
        /// Метод получает список ФЛ по массиву ID.
        /// </summary>
        /// <param name="ids">Идентификаторы.</param>
        /// <returns>Массив объектов.</returns>
        public List<PhysicalPerson> GetPersonListIds(List<long> ids)
        {
           // Contains becomes an SQL IN list, so a very large id list makes a very large query. An
           // empty list returns an empty result.
           return DbSetView.Where(x => ids.Contains(x.Id)).ToList();
        }
    }
}
