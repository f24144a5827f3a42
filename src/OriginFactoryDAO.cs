using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.NSI;
using IS.DaldeNia.Platform.DAL.Common;
using System.Data.Entity;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.DAL.NSI
{
    /// <summary>
    /// DAO для работы с таблицей OriginFactory (Завод изготовитель)
    /// </summary>
    public class OriginFactoryDAO : AbstractDAO<OriginFactory>
    {
        #region .ctor

        public OriginFactoryDAO(UnitOfWorkBase context) 
            : base(context)
        {
        }

        #endregion
        /// <summary>
        /// Inspectorate is eager-loaded for every query built on this view.
        /// </summary>
        protected override IQueryable<OriginFactory> DbSetView
        {
            get { return this.DbSet.Include(x => x.Inspectorate); }
        }

        /// <summary>
        /// Получить активные записи для грида (Главный эксперт)
        /// </summary>
        /// <returns> Список активных записей для грида </returns>
        public List<OriginFactory> GetActiveOriginFactory(Inspectorate curretnInsp, bool isMain, bool CentralizedMarkReference)
        {
            // The IsActive filter runs in memory after Get has loaded all matching rows.
            return this.Get(curretnInsp, isMain, CentralizedMarkReference).Where(x => x.IsActive).ToList();
        }
        public OriginFactory GetWithCertificate(long id)
        {
            // Single throws when the id does not exist.
            return this.DbSetView.Include(x => x.Certificate).Single(x => x.Id == id);
        }
        /// <summary>
        /// Получить записи для грида (Главный эксперт)
        /// </summary>
        /// <returns> Список записей для грида </returns>
        public List<OriginFactory > Get(Inspectorate curretnInsp, bool isMain, bool CentralizedMarkReference)
        {
            // If not main: the current inspectorate, or inspectorate code 0 when the reference is
            // centralized. If main: the given inspectorate, or code 0 when none is given. For the
            // non-main, non-centralized case, curretnInsp must not be null.
            if(!isMain)
            {
                if(!CentralizedMarkReference)
                    return this.DbSetView.Where(x => x.Inspectorate.Id == curretnInsp.Id).ToList();
                return this.DbSetView.Where(x => x.Inspectorate.Code == 0).ToList();
            }
            else
            {
                if (curretnInsp != null)
                    return this.DbSetView.Where(x => x.Inspectorate.Id == curretnInsp.Id).ToList();
                else
                    return this.DbSetView.Where(x => x.Inspectorate.Code == 0).ToList();
            }
        }

        /// <summary>
        /// Получить заводы по инспекции и/или региону
        /// </summary>
        /// <param name="codeRegion"> Регион </param>
        /// <param name="codeInspectorate">Инспекция</param>
        /// <returns> Список записей для грида </returns>
        public List<OriginFactory> GetAll(int codeRegion, int codeInspectorate)
        {
            // Both the region code and the inspectorate code must match, and only active factories
            // are returned.
            return this.DbSetView.Where(x => x.Inspectorate.RegionCode == codeRegion && x.Inspectorate.Code == codeInspectorate && x.IsActive).ToList();
        }

        /// <summary>
        /// поиск Завода рзготовителя по наименованию и инспекции
        /// </summary>
        /// <param name="name">наименование Завода изготовителя</param>
        /// <param name="inspId">id инспекции</param>
        public OriginFactory GetMarkByNameAndInspectorate(string name, long inspId)
        {
            // Returns null when nothing matches. With duplicate names, the first row in
            // unspecified order is returned.
            return this.DbSetView.FirstOrDefault(x => x.Name == name && x.Inspectorate_Id == inspId && x.IsActive);
        }

        public OriginFactory GetMarkByNameAndInspectorateCode(string name, long inspCode)
        {
            return this.DbSetView.FirstOrDefault(x => x.Name == name && x.Inspectorate.Code == inspCode && x.IsActive);
        }

        /// <summary>
        /// Удаление записи в таблице
        /// </summary>
        /// <param name="id">ID записи для удаления</param>
        public void DeactivateAndCommit(long id)
        {
            // Deactivation only clears IsActive; the row stays. Any failure, including an unknown
            // id, is wrapped with the original as the inner exception.
            try
            {
                GetById(id).IsActive = false;
                _unitOfWork.SaveChanges();
            }
            catch (Exception exc)
            {
                throw new ApplicationException("Невозможно удалить запись. Вероятно, запись используется другими таблицами.", exc);    
            }
        }

        protected override System.Linq.IQueryable<OriginFactory> GetAllQueryMain(BaseQueryParam param)
        {
            // Only OriginFactoryQueryParam is accepted; any other parameter type throws.
            if (!(param is OriginFactoryQueryParam))
            {
                throw new Exception("param не является типом OriginFactoryQueryParam.");
            }

            OriginFactoryQueryParam originParam = (OriginFactoryQueryParam)param;

            // Only active factories. && binds before ||, so results are filtered by
            // inspectorate_Id when main or when not centralized, and by code 0 otherwise. Unlike
            // Get, main never falls back to code 0.
            var originFactory = DbSetView.Where(x => x.IsActive);

            //После пересмотра, и бесед с экспертами было принято решение что фильтрация по инспекциям должна быть только если Не (Центр или выбран он кокретный центр)
            if (!originParam.IsMain && !originParam.IsCentralizedMarkReference || originParam.IsMain)
            {
                originFactory = originFactory.Where(x => x.Inspectorate.Id == originParam.inspectorate_Id);
            }
            else
            {
                originFactory = originFactory.Where(x => x.Inspectorate.Code == 0);
            }

            return originFactory;
        }
    }
}
