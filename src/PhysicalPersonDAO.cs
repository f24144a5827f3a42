/*
 * Data access for physical-person records on top of the generic AbstractDAO base, working through
 * the shared unit of work held in _unitOfWork. Reads use either the plain DbSet or DbSetView,
 * which eager-loads six related references. Duplicate checks match people by name, birth date, INN
 * or identity document. The two list-save methods insert records inside a ReadCommitted
 * TransactionScope through a separate UnitOfWork, optionally drawing new numbers from PersonDAO. A
 * Number can be shared by several rows that differ in Version, as GetBeforeVersion and the
 * grouping in FindPhysicalPersonNumber assume.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Transactions;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.View;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Common;

namespace IS.DaldeNia.DAL.NSI
{
    public class PhysicalPersonDAO : AbstractDAO<PhysicalPerson>, IPersonDAO<PhysicalPerson>
    {
        public PhysicalPersonDAO(UnitOfWorkBase context) : base(context){}

        /// <summary>
        /// GetById, DeactivatePerson and GetByInspectorateId read through this view, so the
        /// inspectorate, both document types, region, person type and citizenship come back with
        /// the person in one query.
        /// </summary>
        protected override IQueryable<PhysicalPerson> DbSetView
        {
            get
            {
                return DbSet
                    .Include(x => x.Inspectorate)
                    .Include(x => x.IdentityDocumentType)
                    .Include(x => x.Region)
                    .Include(x => x.PhysicalPersonType)
                    .Include(x => x.Citizenship)
                    .Include(x => x.EmpoweredIdentityDocumentType);
            }
        }

        /// <summary>
        /// The Inn match is exact, with no trimming. A null, empty or whitespace-only inn returns
        /// null rather than an empty list, so callers must check for null.
        /// </summary>
        public List<PhysicalPerson> GetByPersonInn(string inn)
        {
            if (!string.IsNullOrWhiteSpace(inn))
                return DbSet.Where(x => x.Inn == inn).ToList();

            return null;
        }

        public string CheckPerson(PhysicalPerson person)
        {
            // The search runs only when surname, first name and birth date are all set, or when an
            // INN is present. Otherwise the method returns null, the same result as "no
            // duplicate". Middlename is not required for the name key.
            if ((person.Firstname != null && person.BirthDate.HasValue && person.Surname != null) || person.Inn != null)
            {
                // Rows with the same Number are excluded, so other versions of the same person are
                // not reported. Middlename gets an explicit both-null branch so two people without
                // a middle name still match. The INN branch is used only for a non-empty INN.
                var similarPerson =
                    DbSet.FirstOrDefault(
                        x => x.Number != person.Number && (
                            (
                                x.Surname == person.Surname &&
                                x.Firstname == person.Firstname &&
                                (x.Middlename == person.Middlename || (x.Middlename == null && person.Middlename == null)) &&
                                x.BirthDate == person.BirthDate) ||
                            ((person.Inn != null && person.Inn != "") && x.Inn == person.Inn)));
                // A non-null result means a duplicate exists. The message shows the match's first
                // name, birth date in short date format and INN.
                if (similarPerson != null)
                {
                    return string.Format(("Подобный владелец найден в справочнике.") + Environment.NewLine + "{0}, Дата рождения {1:d}, ИНН {2}",
                        similarPerson.Firstname, similarPerson.BirthDate, similarPerson.Inn);
                }
            }
            return null;
        }

        public override void DeleteAndCommit(PhysicalPerson person)
        {
            // Only the first photocopy whose Object_Id equals the person's Id and whose ObjectType
            // is "IdentityDocument" is removed; any further matches stay. The removal is pending
            // on _unitOfWork before the base delete runs.
            if (_unitOfWork.DbSet<Photocopy>().Any(x => x.Object_Id == person.Id && x.ObjectType == "IdentityDocument"))
            {
                _unitOfWork.DbSet<Photocopy>().Remove(_unitOfWork.DbSet<Photocopy>().First(x => x.Object_Id == person.Id && x.ObjectType == "IdentityDocument"));
            }

            base.DeleteAndCommit(person);
        }

        /// <summary>
        /// Returns the row with the same Number and a Version one lower; for version 1 it looks for
        /// version 0. SingleOrDefault throws if more than one row matches.
        /// </summary>
        public PhysicalPerson GetBeforeVersion(long number, int version)
        {
           return DbSet.SingleOrDefault(x => x.Number == number && x.Version == version - 1);
        }

        /// <summary>
        /// Single throws if no person has this Id. The entity is tracked, so IsActive = false is
        /// written on SaveChanges. Passing false leaves the change pending, so the caller can save
        /// it together with other work.
        /// </summary>
        public void DeactivatePerson(long person_Id, bool isSaveContextChanges = true)
        {
            DbSetView.Include(x => x.ActivityType).Single(x => x.Id == person_Id).IsActive = false;  
            if (isSaveContextChanges)
                _unitOfWork.SaveChanges();
        }

        public void GetForEmpowered(long id,
            out string Fullname,
            out string IdentityDocumentNumber,
            out DateTime? IdentityDocumentIssueDate,
            out string IdentityDocumentIssued,
            out IdentityDocumentType IdentityDocumentType)
        {
            // Projects only the needed columns and both document type references. The
            // result.First() calls below throw if no person has this id.
            var result = DbSet.Where(pp => pp.Id == id).Select(pp => new
            {
                pp.Firstname,
                pp.Middlename,
                pp.Surname,
                pp.Name,
                pp.IdentityDocumentNumber,
                pp.IdentityDocumentIssueDate,
                pp.IdentityDocumentIssued,
                pp.IdentityDocumentType,
                pp.EmpoweredSurname,
                pp.EmpoweredMiddlename,
                pp.EmpoweredFirstname,
                pp.EmpoweredIdentityDocumentNumber,
                pp.EmpoweredIdentityDocumentIssueDate,
                pp.EmpoweredIdentityDocumentIssued,
                pp.EmpoweredIdentityDocumentType
            }).ToList();

            // A null EmpoweredSurname means there is no empowered representative, so the person's
            // own data is returned. Otherwise every output comes from the Empowered fields.
            if (result.First().EmpoweredSurname == null)
            {
                // A non-blank Name wins over the composed parts. For example, Surname "Ivanov",
                // Firstname "Ivan" and Middlename null give "Ivanov Ivan " with a trailing space.
                if (!string.IsNullOrWhiteSpace(result.First().Name))
                {
                    Fullname = result.First().Name;
                }
                else
                {
                    Fullname = string.Format("{0} {1} {2}",
                                            result.First().Surname,
                                            result.First().Firstname,
                                            result.First().Middlename);
                }
                IdentityDocumentNumber = result.First().IdentityDocumentNumber;
                IdentityDocumentIssueDate = result.First().IdentityDocumentIssueDate;
                IdentityDocumentIssued = result.First().IdentityDocumentIssued;
                IdentityDocumentType = result.First().IdentityDocumentType;
            }
            else
            {
                // This branch ignores Name and always composes surname, first name and middle
                // name.
                Fullname = string.Format("{0} {1} {2}",
                                        result.First().EmpoweredSurname,
                                        result.First().EmpoweredFirstname,
                                        result.First().EmpoweredMiddlename);
                IdentityDocumentNumber = result.First().EmpoweredIdentityDocumentNumber;
                IdentityDocumentIssueDate = result.First().EmpoweredIdentityDocumentIssueDate;
                IdentityDocumentIssued = result.First().EmpoweredIdentityDocumentIssued;
                IdentityDocumentType = result.First().EmpoweredIdentityDocumentType;
            }
        }

        /// <summary>
        /// The concatenation runs inside the database query. The result is null when no row has
        /// this Id.
        /// </summary>
        public string GetOwnerName(long PersonId)
        {
            return
                _unitOfWork.DbSet<PhysicalPerson>().Where(e => e.Id == PersonId).Select(
                    e => (e.Surname + " " + e.Firstname + " " + e.Middlename)).FirstOrDefault();
        }
        
        public DateTime? GetListDateCeritficate(long perosn_id)
        {
            // The person id is written into the SQL text and also passed as a parameter. Rows are
            // sorted ascending by OperationDate, so FirstOrDefault gives the earliest matching
            // date, or null when there is none.
            var hql = string.Format(@"SELECT     OperationSet.OperationDate
                                    FROM         PersonSet INNER JOIN
                                    OperationSet ON PersonSet.Id = OperationSet.Person_Id INNER JOIN
                                    OperationTypeSet ON OperationSet.OperationType_Id = OperationTypeSet.Id
                                    WHERE     (OperationTypeSet.Id = 19) AND (PersonSet.Id = {0})
                                    ORDER BY OperationSet.OperationDate", perosn_id);
            return _unitOfWork.ExecuteQuery<DateTime?>(hql, perosn_id).FirstOrDefault();
        }

        public List<CertificateIssueView> GetPersonsCertificate(long personId)
        {
            // Rows come newest first by DateIssued. personId is interpolated into the SQL text.
            var hql = $@"select * from [vwCertificate] where PersonId = {personId} order by DateIssued desc ";
            return _unitOfWork.ExecuteQuery<CertificateIssueView>(hql, personId).ToList();
        }

        /// <summary>
        /// Matches active persons by first name, surname and birth date. The middle name is ignored
        /// when the search value is null or empty. Document number and issue date must match only
        /// when checkIndentityDocument is true. The inspectorate filter applies only when
        /// isFindPersonOnlyInOwnInspectorate is true.
        /// </summary>
        public long? FindPhysicalPersonNumber(PhysicalPerson person, bool checkIndentityDocument, bool isFindPersonOnlyInOwnInspectorate, long inspectorate_Id, out int resultsCount)
        {
            var resultCol = _unitOfWork.DbSet<PhysicalPerson>()
                .Where(x =>
                    x.IsActive &&
                    (x.Inspectorate_Id == inspectorate_Id || isFindPersonOnlyInOwnInspectorate == false) &&
                    x.Firstname == person.Firstname &&
                    (x.Middlename == person.Middlename || person.Middlename == null || person.Middlename == string.Empty) &&
                    x.Surname == person.Surname &&
                    x.BirthDate == person.BirthDate &&
                    ((x.IdentityDocumentNumber == person.IdentityDocumentNumber && x.IdentityDocumentIssueDate == person.IdentityDocumentIssueDate) || checkIndentityDocument == false));

            // No match gives resultsCount 0 and null. Matches that all share one Number give
            // resultsCount 1 and that Number. Matches spread over several Numbers give the raw
            // count and null. For example, Numbers 5, 5, 5 give 1 and 5, while 5, 5, 7 give 3 and
            // null.
            if (resultCol.Count() != 0)
            {
                resultsCount = resultCol.Count();
                if (resultsCount > 1)
                {
                    if (resultCol.GroupBy(x => x.Number).Count() > 1)
                    {
                        return null;
                    }
                    else
                    {
                        resultsCount = 1;
                        return resultCol.FirstOrDefault().Number;
                    }
                }
                return resultCol.FirstOrDefault().Number;
            }
            resultsCount = 0;
            return null;
        }

        public void SavePhysicalList(List<PhysicalPerson> physList, bool isGenerateNewNumber = false, bool isSaveContextChanges = true)
        {
            // Inserts go through a separate unit of work, not _unitOfWork, inside one
            // ReadCommitted transaction. If any SaveChanges throws, ts.Complete is never reached,
            // and disposing the scope rolls back rows already saved in this call.
            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
            {
                IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted
            }))
            {
                using (var tempUnitOfWork = new UnitOfWork(false))
                {
                    foreach (var ph in physList)
                    {
                        if (isGenerateNewNumber)
                        {
                            // Each person is saved before the next number is drawn, so every
                            // GetPersonNumber call sees the previous inserts within the same
                            // transaction.
                            ph.Number = (new PersonDAO(tempUnitOfWork)).GetPersonNumber();
                        }

                        tempUnitOfWork.DbSet<PhysicalPerson>().Add(ph);

                        tempUnitOfWork.SaveChanges();
                    }
                    if (isSaveContextChanges)
                        tempUnitOfWork.SaveChanges();
                }
                ts.Complete();
            }
        }

        /// <summary>
        /// Same flow as the overload above, except that new numbers are drawn for the given region,
        /// inspectorate and workplace codes.
        /// </summary>
        public void SavePhysicalList(List<PhysicalPerson> physList, byte regionCode, int inspcetorateCode, int workPlaceCode, bool isGenerateNewNumber = false, bool isSaveContextChanges = true)
        {
            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
            {
                IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted
            }))
            {
                using (var tempUnitOfWork = new UnitOfWork(false))
                {
                    foreach (var ph in physList)
                    {
                        if (isGenerateNewNumber)
                        {
                            ph.Number = (new PersonDAO(tempUnitOfWork)).GetPersonNumber(regionCode, inspcetorateCode, workPlaceCode);
                        }

                        tempUnitOfWork.DbSet<PhysicalPerson>().Add(ph);

                        tempUnitOfWork.SaveChanges();
                    }
                    if (isSaveContextChanges)
                        tempUnitOfWork.SaveChanges();
                }
                ts.Complete();
            }
        }

        /// <summary>
        /// Results are untracked, so edits to them are not saved by this unit of work. A null
        /// inspectorate_Id returns every person with the eager-loaded references.
        /// </summary>
        public List<PhysicalPerson> GetByInspectorateId(long? inspectorate_Id)
        {
            if (inspectorate_Id.HasValue)
                return DbSetView.AsNoTracking().Where(x => x.Inspectorate_Id == inspectorate_Id).AsParallel().ToList();
            else
                return DbSetView.AsNoTracking().AsParallel().ToList();
        }

        /// <summary>
        /// Returns null for an unknown id. Any failure, including more than one match, is rethrown
        /// as an ApplicationException whose message joins the query type and the full error text
        /// with a dot.
        /// </summary>
        public override PhysicalPerson GetById(long id)
        {
            try
            {
                return DbSetView.SingleOrDefault(x => x.Id == id);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Ошибка при получении объекта {0}.{1}",
                    DbSetView.GetType(), ExceptionHelper.GetFullMessage(ex)));
            }
        }

        /// <summary>
        /// Same lookup and error wrapping as GetById, but from the plain DbSet, so related
        /// references are not eager-loaded.
        /// </summary>
        public PhysicalPerson GetDbSetById(long id)
        {
            try
            {
                return DbSet.SingleOrDefault(x => x.Id == id);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("Ошибка при получении объекта {0}.{1}",
                    DbSet.GetType(), ExceptionHelper.GetFullMessage(ex)));
            }
        }
    }
}
