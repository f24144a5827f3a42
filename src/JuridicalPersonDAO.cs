/*
 * Data access for juridical persons, stored as versions that share a Number and differ by Version.
 * The DbSetView override eager-loads the related inspectorate, region, empowered-person document
 * type and subsidiary. GetById, GetChangingOrganizationType, DeactivatePerson and GetByNameAndInn
 * read through that view, while the other lookups use the bare DbSet. Besides lookups, the class
 * warns about similar owners, copies empowered-person fields for another record, deactivates a
 * person and bulk-inserts lists in a separate unit of work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.DAL.Common;
using System.Data.Entity;
using IS.DaldeNia.Core.Data.Dto;
using System.Data.SqlClient;

namespace IS.DaldeNia.DAL.NSI
{
    public class JuridicalPersonDAO : AbstractDAO<JuridicalPerson>, IPersonDAO<JuridicalPerson>
    {
        public JuridicalPersonDAO(UnitOfWorkBase context) : base(context) { }

        protected override IQueryable<JuridicalPerson> DbSetView
        {
            get
            {
                return DbSet.Include(x=>x.Inspectorate).Include(x => x.Region)
                    .Include(x => x.EmpoweredIdentityDocumentType)
                    .Include(x => x.JuridicalPersonSubsidiary);
            }
        }

        public List<JuridicalPerson> GetByJuridicalPersonInnKpp(string inn, string kpp)
        {
            // Both INN and KPP must be non-blank; otherwise the method returns null rather than an
            // empty list, so callers must check for null.
            if (!String.IsNullOrWhiteSpace(inn) && !String.IsNullOrWhiteSpace(kpp))
            {
                return DbSet.Where(x => x.Inn == inn && x.Kpp == kpp).ToList();
            }
            return null;
        }

        public string CheckPerson(JuridicalPerson person)
        {
            // With no name, INN or OGRN there is nothing to match on, so no warning is produced.
            if (person.Name == null && person.Inn == null && person.Ogrn == null)
            {
                return null;
            }

            // Other versions of the same person are skipped by Number; a missing name and blank
            // tax and registration numbers are not used for matching.
            var jp = DbSet.FirstOrDefault(x => x.Number != person.Number &&((person.Name != null && x.Name == person.Name) || (person.Inn != null && person.Inn!= "" && x.Inn == person.Inn) || (person.Ogrn !=null && person.Ogrn !="" && x.Ogrn == person.Ogrn)));
            // A non-null result is a user-facing warning naming the matched owner; null means no
            // similar owner was found.
            if (jp != null)
                return String.Format("Подобный владелец найден в справочнике.{0}{1}, ИНН {2}, ОГРН {3}", Environment.NewLine, jp.Fullname, jp.Inn, jp.Ogrn);

            return null;
        }

        public JuridicalPerson GetBeforeVersion(long number, int version)
        {
            // Finds the version directly before the given one, so version 3 looks up version 2.
            // SingleOrDefault throws if two rows share that number and version.
            return DbSet.SingleOrDefault(x => x.Number == number && x.Version == version-1);
        }

        public void DeactivatePerson(long person_Id)
        {
            // Sets IsActive on the tracked entity and saves at once through this DAO's unit of
            // work. Single throws when the id is absent.
            DbSetView.Include(x => x.ActivityType).Single(x => x.Id == person_Id).IsActive = false;
            this._unitOfWork.SaveChanges();
        }

        /// <summary>
        /// Получаем данные ЮЛя для заполнения в оформленное лицо.
        /// </summary>
        /// <param name="id">Идентификатор ЮЛ</param>
        public void GetForEmpowered(long id, out string Fullname, out string IdentityDocumentNumber,
            out DateTime? IdentityDocumentIssueDate, out string IdentityDocumentIssued,out IdentityDocumentType IdentityDocumentType)
        {
            // Projects only the empowered-person columns. Each First call throws if no row has
            // this id. Fullname is built in the order surname, first name, middle name, separated
            // by spaces.
            var person = DbSet.Where(pp => pp.Id == id).Select(pp => new { pp.EmpoweredSurname, pp.EmpoweredMiddlename, pp.EmpoweredFirstname, pp.EmpoweredIdentityDocumentNumber, pp.EmpoweredIdentityDocumentIssueDate, pp.EmpoweredIdentityDocumentIssued, pp.EmpoweredIdentityDocumentType }).ToList();
            Fullname = String.Format("{0} {1} {2}", person.First().EmpoweredSurname, person.First().EmpoweredFirstname, person.First().EmpoweredMiddlename);
            IdentityDocumentNumber = person.First().EmpoweredIdentityDocumentNumber;
            IdentityDocumentIssueDate = person.First().EmpoweredIdentityDocumentIssueDate;
            IdentityDocumentIssued = person.First().EmpoweredIdentityDocumentIssued;
            IdentityDocumentType = person.First().EmpoweredIdentityDocumentType;
        }

        public JuridicalPerson GetByNumberAndVersion(long number, int version)
        {
            return DbSet.FirstOrDefault(x=>x.Number == number && x.Version == version);
        }

        public void SaveJuridicalList(List<JuridicalPerson> juridList)
        {
            // Uses a new UnitOfWork rather than this DAO's context, so all rows go in one
            // SaveChanges, apart from any pending changes on the shared context.
            using (UnitOfWork context = new UnitOfWork(false))
            {
                foreach (var person in juridList)
                {
                    context.DbSet<JuridicalPerson>().Add(person);
                }
                context.SaveChanges();
            }
        }

        public bool GetChangingOrganizationType(long id)
        {
            // First throws when the id is absent.
            return DbSetView.Where(x => x.Id == id).First().OrganizationTypeChange;
        }

        public override JuridicalPerson GetById(long id)
        {
            try
            {
                // Any failure, including more than one match, is rethrown as an
                // ApplicationException carrying the full inner message chain.
                return DbSetView.SingleOrDefault(x => x.Id == id);
            }
            catch (Exception ex)
            {
                throw new ApplicationException($"Ошибка при получении объекта {DbSetView.GetType()}.{Platform.Common.ExceptionHelper.GetFullMessage(ex)}");
            }
        }

        public JuridicalPerson GetByNameAndInn(string name, string inn)
        {
            try
            {
                // A blank name returns null without querying; otherwise the first row matching
                // both name and inn is returned.
                if (!string.IsNullOrWhiteSpace(name))
                {
                    return DbSetView.FirstOrDefault(x => x.Name == name && x.Inn == inn);
                }
                return null;
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ошибка получения данных по юридическому лицу:" + Environment.NewLine +
                                               Platform.Common.ExceptionHelper.GetFullMessage(ex));
            }
        }
    }
}
