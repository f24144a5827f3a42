/*
 * Builds raw SQL over person views for paged person pickers and lists. It runs each query twice,
 * once wrapped in a COUNT and once passed through GetPaging for the page rows. Parameters are
 * bound by position, so each placeholder number must match the order of the values passed to
 * ExecuteQuery. The FSSP picker can skip SQL entirely and load checked persons one by one. The
 * full list can pin a newly created person to the top of the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Domain;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
    public class PersonViewWebDAO : PersonViewDAO
    {
        public PersonViewWebDAO(UnitOfWorkBase context)
            : base(context)
        { }

        public List<PersonView> GetForSelectWithPaging(int? personsGroup, string name, long? Inspectorate_Id, int start, int limit, string sort, out int count, string search = "")
        {
            var personViewQueryString = string.Empty;
            // Placeholder {0} is personsGroup, {1} is Inspectorate_Id, {2} is
            // Current.Inspectorate_Id and {3} is name. The "X IS NULL OR" form turns a null filter
            // value into no filter.
            personViewQueryString = @"SELECT BirthDate,Id, InspectorateCode, Number, Version, PersonGroupName, Name, Address, Inn, Ogrn, Kpp, RegisteredCarCount, HasNoGostax,IdentityDocument,IdentityDocumentNumber,IdentityDocumentIssued,IdentityDocumentIssueDate,Snils,Sex,
                ArchivedCarCount,  PhoneNumber, IsActive, Note, PersonGroup_Id, ActivityType_Id, Inspectorate_Id, CreatedInspectorate_Id, OkatoCode, IsLiquidated, IsReceivership, ReceivershipRemovingDate, ReceivershipCause, UTMLimitationByFSSP, IdentityDocumentType_Id
                FROM vwPersonLight" + @" WHERE ({0} IS NULL OR PersonGroup_Id = {0}) AND ({1} IS NULL OR Inspectorate_Id={1})";

            // The search text is appended verbatim after the WHERE clause, so it must be a
            // complete continuation such as an AND condition.
            if (!string.IsNullOrWhiteSpace(search))
                personViewQueryString += " " + search;
            if (!string.IsNullOrWhiteSpace(name))
                personViewQueryString += " AND Name like '%' + {3} + '%'";

            // The same argument list is passed to the count and to the page query, so the
            // placeholders resolve identically in both.
            count = _unitOfWork.ExecuteQuery<int>(string.Format("SELECT COUNT(*) FROM ({0}) t", personViewQueryString), personsGroup, Inspectorate_Id, Current.Inspectorate_Id, name).First();

            return _unitOfWork.ExecuteQuery<PersonView>(GetPaging(personViewQueryString, start, limit, sort), personsGroup, Inspectorate_Id, Current.Inspectorate_Id, name).ToList();
        }

        public List<PersonView> GetAllForSelectePersonWithPaging(bool isOnlyIndividualBusinessmen, bool isPhysical, bool isJuridical, bool isEpgu, long? inspectorate_Id, string name, int start, int limit, string sort, out int count, string search = "")
        {
            var personViewQueryString = GetQueryAllForSelectedPerson(isOnlyIndividualBusinessmen, isPhysical, isJuridical, isEpgu, Current.IsUniversal, inspectorate_Id);
            var personViewCountQueryString = GetQueryAllForSelectedPerson(isOnlyIndividualBusinessmen, isPhysical, isJuridical, isEpgu, Current.IsUniversal, inspectorate_Id, true);

            if (!string.IsNullOrWhiteSpace(search))
            {
                personViewQueryString += " " + search;
                personViewCountQueryString += " " + search;
            }
            if (!string.IsNullOrWhiteSpace(name))
            {
                // This path runs without query parameters, so the name is inlined into the LIKE
                // pattern after its quotes are doubled.
                var escapedName = EscapeSqlLiteral(name);
                personViewQueryString += " AND Name like '%" + escapedName + "%'";
                personViewCountQueryString += " AND Name like '%" + escapedName + "%'";
            }

            // When either query text is blank, count becomes 0 and an empty list is returned
            // without querying the database.
            if (string.IsNullOrWhiteSpace(personViewQueryString) || string.IsNullOrWhiteSpace(personViewCountQueryString))
            {
                count = 0;
                return new List<PersonView>();
            }

            count = _unitOfWork.ExecuteQueryWithoutBuildQuery<int>(personViewCountQueryString).First();

            return _unitOfWork.ExecuteQueryWithoutBuildQuery<PersonView>(GetPaging(personViewQueryString, start, limit, sort)).ToList();
        }
        public List<PersonView> GetForSelectFSSPWithPaging(int? personsGroup, string name, long? Inspectorate_Id, int start, int limit, string sort, out int count, List<string> listIds, bool onlyChecked, string search = "")
        {
            var listPersons = new List<PersonView>();
            // With onlyChecked and a list of ids, the database paging and filters are bypassed.
            // Each id is parsed with long.Parse and loaded through GetById, and then kept only if
            // its Name contains the name case-insensitively in the current culture. For example,
            // ids "5" and "7" with a name filter keep only the matching ones. The count is the
            // number kept, and start and limit are ignored.
            if (onlyChecked && listIds != null)
            {
                foreach (var id in listIds)
                {
                    var model = GetById(long.Parse(id));
                    if (!string.IsNullOrEmpty(name))
                    {
                        if (model.Name.IndexOf(name, StringComparison.CurrentCultureIgnoreCase) >= 0)
                        {
                            listPersons.Add(model);
                        }
                    }
                    else
                    {
                        listPersons.Add(model);
                    }
                }
                count = listPersons.Count;
            }
            else
            {
                listPersons = GetForSelectWithPaging(personsGroup, name, Inspectorate_Id, start, limit, sort, out count, search);
            }
            return listPersons;
        }
        public PersonView GetPersonByOperationId(long operation_id)
        {
            // The WHERE on o.Id drops persons with no matching operation, so FirstOrDefault gives
            // null when the operation id is unknown.
            var query = @"SELECT * FROM vwPerson p LEFT JOIN OperationSet o on o.Person_Id = p.Id WHERE o.Id ={0}";
            return _unitOfWork.ExecuteQuery<PersonView>(query, operation_id).FirstOrDefault();
        }

        public List<PersonView> GetWithPaging(bool onlyActive, int? personsGroup, long? activityType, string inn, string ogrn, string name, long? Inspectorate_Id, int queryType, int start, int limit, string sort, out ITotalCounter count, List<long> selectedIds, long? createId, string search = "", Inspectorate currentInspectorate = null)
        {
            var personViewQueryString = GetPersonViewQueryWithPaging(inn, ogrn, name, queryType, search, selectedIds, createId);
            // One aggregate query returns the row count and the sums of registered and archived
            // cars. Its bound values are onlyActive, personsGroup, Inspectorate_Id, activityType
            // and the inspectorate id, where the explicit currentInspectorate wins over Current.
            count = _unitOfWork.ExecuteQuery<PersonTotalCounter>(string.Format("SELECT COUNT(*) as Count, SUM(RegisteredCarCount) as RegisteredCarCount, SUM(ArchivedCarCount) as ArchivedCarCount  FROM ({0}) t", personViewQueryString), onlyActive, personsGroup, Inspectorate_Id, activityType, currentInspectorate != null ? currentInspectorate.Id : Current.Inspectorate_Id).First();

            #region  если есть createId, то производим выборку записи, которую нужно поднять наверх, чтобы после создания сразу было видно

            string sortForOne = string.Empty;
            var query = string.Empty;

            if (createId != null) // если есть createId
            {
                var personViewQueryStringForCreateId = GetPersonViewQueryWithPaging(string.Empty, string.Empty, string.Empty, queryType, string.Empty, null, null);
                // Remove(0, 7) strips the leading "SELECT ", which lets a constant _pagenumber
                // column of 0 be spliced in. The built query must therefore start with exactly
                // that text. This unfiltered query is then narrowed to the created Id.
                var queryForCreateId = string.Concat(@"SELECT 0 as _pagenumber, ", personViewQueryStringForCreateId.Remove(0, 7),
                    string.Format(" AND Id = {0}", createId));

                sortForOne = "_pagenumber";

                if (!string.IsNullOrWhiteSpace(sort))
                {
                    sortForOne = sortForOne + ", " + sort;
                }

                // The pinned row is joined with UNION ALL and the page takes limit - 1 rows, so a
                // limit of 20 yields 19 paged rows plus the created one. Sorting first by
                // _pagenumber puts the created row on top.
                query = queryForCreateId + " UNION ALL " + GetPaging(personViewQueryString, start, limit - 1, sort, sortForOne);
            }
            else
            {
                query = GetPaging(personViewQueryString, start, limit, sort);
            }
            #endregion

            return _unitOfWork.ExecuteQuery<PersonView>(query
                , onlyActive
                , personsGroup
                , Inspectorate_Id
                , activityType
                , currentInspectorate != null ? currentInspectorate.Id : Current.Inspectorate_Id).ToList();
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubles every single quote, for example a'b becomes a''b. A null value would throw,
            // so callers check for blank input first.
            return value.Replace("'", "''");
        }
    }
}
