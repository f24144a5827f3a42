/*
 * Manages certificates issued to origin factories. DbSetView loads each certificate's factory and
 * inspectorate. Lookups return only active certificates of one factory. Deletion only clears
 * IsActive.
 */
namespace IS.DaldeNia.DAL.NSI
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.DAL.Common;
    using IS.DaldeNia.Platform.DAL.Common;

    public class CertificateDAO : AbstractDAO<Certificate>
    {
        public CertificateDAO(UnitOfWorkBase context) : base(context)
        {
        }

        public List<Certificate> GetCertificateByFactory(OriginFactory factory)
        {
            // Matches by factory Id, so factory must not be null. The result equals
            // GetActiveCertificate's.
            return DbSetView.Where(x => x.OriginFactory.Id == factory.Id && x.IsActive).ToList();
        }

        protected override IQueryable<Certificate> DbSetView
        {
            get
            {
                return DbSet
                    .Include(x => x.OriginFactory)
                    .Include(x => x.Inspectorate);
            }
        }

        public List<Certificate> GetActiveCertificate(OriginFactory currentOriginFactory)
        {

            return DbSetView.Where(x => x.IsActive && x.OriginFactory.Id == currentOriginFactory.Id).ToList();
        }

        /// <summary>
        /// Sets IsActive to false and commits. Any failure, including a missing id, is rethrown
        /// with a generic "record in use" message and the original exception as inner.
        /// </summary>
        public void DiactivateAndCommit(long id)
        {
            try
            {
                Certificate certificate = GetById(id);
                certificate.IsActive = false;
                _unitOfWork.SaveChanges();
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Невозможно удалить запись. Вероятно, запись используется другими таблицами.", ex);
            }
        }
    }
}
