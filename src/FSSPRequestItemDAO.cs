/*
 * Data access for FSSP request items and for matching each item against the local register of
 * persons and machines. Read methods load request items with their reply, inspector, request and
 * requested cars, either flattened into view rows or filtered and paged in memory. The matching
 * methods look a person up by INN, then by normalized name plus birth date, then by name alone,
 * and build unsaved FSSPReplyItem objects. Depending on the request kind they attach machine rows,
 * decision status notes or UTM data to each reply item. Lookups run on this DAO's own unit of
 * work, while new reply-car rows are added through a DAO built on the unit of work the caller
 * passes in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.Entity;
using System.Data.SqlClient;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using Person = IS.DaldeNia.Platform.Core.Data.Person;




namespace IS.DaldeNia.DAL.NSI
{
    /// <summary>
    /// Repository for FSSPRequestItem. Raw SQL calls scope results by inspectorate: when
    /// Current.IsMain is true they pass null, and ISNULL turns the filter into Inspectorate_Id =
    /// Inspectorate_Id, which matches every row with a non-null inspectorate.
    /// </summary>
    public class FSSPRequestItemDAO : AbstractDAO<FSSPRequestItem>
    {

        public FSSPRequestItemDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        /// <summary>
        /// Base query for every read in this class. It eager-loads the reply item, inspector,
        /// parent request and requested cars, so the callers below can read those navigations
        /// without further loads.
        /// </summary>
        protected override IQueryable<FSSPRequestItem> DbSetView
        {
            get { return DbSet.Include(x => x.FSSPReplyItem).Include(x => x.Inspector).Include(x => x.FSSPRequest).Include(x => x.FSSPRequestItemCar); }
        }

        /// <summary>
        /// Builds flat grid rows for one request, ordered by RequestDate. A null request gives an
        /// empty list. UTM requests take the second branch, which also loads FSSPReplyUtm and fills
        /// the UTM columns. Items with no reply keep empty reply fields.
        /// </summary>
        public List<FSSPRequestItemView> Get(FSSPRequestView request)
        {

            var result = new List<FSSPRequestItemView>();
            if (request != null)
            {
                // Both branches fill the same request and reply fields; only the UTM branch reads
                // FSSPReplyUtm, so only that branch includes it.
                if (!request.IsRequestByUtm)
                {
                    foreach (var requestItem in DbSetView.Include(x => x.FSSPReplyItem).Where(x => x.FSSPRequest.Id == request.Id).OrderBy(x => x.RequestDate))
                    {
                        // TypePersonRequest is "ФЛ" only when IsFiz is true; false and null both
                        // give "ЮЛ".
                        var ri = new FSSPRequestItemView() { Id = requestItem.Id, CodeRequest = requestItem.Unicode, UserRequest = requestItem.UserName, NameRequest = requestItem.Name, INNRequest = requestItem.INN, TypePersonRequest = requestItem.IsFiz == true ? "ФЛ" : "ЮЛ" };

                        if (requestItem.FSSPReplyItem != null)
                        {
                            ri.INNReply = requestItem.FSSPReplyItem.INN;
                            ri.NameReply = requestItem.FSSPReplyItem.Name;
                            ri.AddressReply = requestItem.FSSPReplyItem.Address;
                        }

                        result.Add(ri);
                    }
                }
                else
                {
                    foreach (var requestItem in DbSetView.Include(x => x.FSSPReplyItem).Include(x => x.FSSPReplyItem.FSSPReplyUtm).Where(x => x.FSSPRequest.Id == request.Id).OrderBy(x => x.RequestDate))
                    {
                        var ri = new FSSPRequestItemView() { Id = requestItem.Id, CodeRequest = requestItem.Unicode, UserRequest = requestItem.UserName, NameRequest = requestItem.Name, INNRequest = requestItem.INN, TypePersonRequest = requestItem.IsFiz == true ? "ФЛ" : "ЮЛ" };

                        if (requestItem.FSSPReplyItem != null)
                        {
                            ri.INNReply = requestItem.FSSPReplyItem.INN;
                            ri.NameReply = requestItem.FSSPReplyItem.Name;
                            ri.AddressReply = requestItem.FSSPReplyItem.Address;

                            if (requestItem.FSSPReplyItem.FSSPReplyUtm != null)
                            {
                                ri.UtmCategoryReply =requestItem.FSSPReplyItem.FSSPReplyUtm.Category;
                                // Nullable dates become "dd.MM.yyyy" text, or an empty string when
                                // absent.
                                ri.UtmEndDateReply = requestItem.FSSPReplyItem.FSSPReplyUtm.UtmEndDate.HasValue? string.Format("{0:dd.MM.yyyy}", requestItem.FSSPReplyItem.FSSPReplyUtm.UtmEndDate.Value):"";
                                ri.UtmIssueDateReply = requestItem.FSSPReplyItem.FSSPReplyUtm.UtmIssueDate.HasValue ? string.Format("{0:dd.MM.yyyy}", requestItem.FSSPReplyItem.FSSPReplyUtm.UtmIssueDate.Value) : "";
                                // The number is zero-padded to six digits, so 42 becomes "000042";
                                // a missing number gives "".
                                ri.UtmNumberReply = requestItem.FSSPReplyItem.FSSPReplyUtm.UtmNumber.HasValue ?requestItem.FSSPReplyItem.FSSPReplyUtm.UtmNumber.Value.ToString().PadLeft(6,'0') : "";
                                ri.UtmSerieReply = requestItem.FSSPReplyItem.FSSPReplyUtm.UtmSerie;
                                ri.UtmSpecialMarksReply = requestItem.FSSPReplyItem.FSSPReplyUtm.SpecialMarks;
                            }
                        }

                        result.Add(ri);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns all items of a request. With groupByPersonKey it keeps one item per PersonKey,
        /// the one with the highest Id.
        /// </summary>
        public List<FSSPRequestItem> Get(long idFSSPRequest, bool groupByPersonKey)
        {
            if (groupByPersonKey)
            {
                // For a PersonKey held by items with Ids 10, 15 and 12, only item 15 is returned.
                return DbSetView.Where(x => x.FSSPRequest.Id == idFSSPRequest).GroupBy(x => x.PersonKey).Select(x => x.OrderByDescending(y => y.Id).FirstOrDefault()).ToList();
            }
            else
            {
                return DbSetView.Where(x => x.FSSPRequest.Id == idFSSPRequest).ToList();
            }
        }

        /// <summary>
        /// Filters, sorts and pages the items of one request in memory. All items of the request
        /// are loaded first, then the three match flags, the dynamic search, the sort and the
        /// paging run in that order. The out count is the number of rows before paging.
        /// </summary>
        public List<FSSPRequestItem> Get(long idFSSPRequest, bool groupByPersonKey, out int count, int start, int limit, string sort, Dictionary<string, SearchItem> searchDictionary, Dictionary<string, string> searchTypeDictionary, bool showFullMatch, bool showPartMatch, bool showNotSelected)
        {
            // The request's reply and the reply's items with their cars are eager-loaded here
            // because later code may walk these graphs after ToList has closed the query.
            var requestItems = DbSetView.Where(x => x.FSSPRequest.Id == idFSSPRequest).Include(x => x.FSSPRequest.FSSPReply).Include(x => x.FSSPRequest.FSSPReply.FSSPReplyItem.Select(y => y.FSSPReplyCar)).ToList();


            List<FSSPRequestItem> selected = new List<FSSPRequestItem>();
            foreach (var i in requestItems)
            {
                // An item is kept if any enabled flag accepts it, so the three flags combine with
                // OR.
                var show = false;
                // Full match: found by INN, or found by name together with birth date.
                if (showFullMatch)
                {
                    if (i.IsFindedOnINN || i.IsFindedOnNameAndBirthDate)
                    {
                        show = true;
                    }
                }
                // Partial match: not found by INN or by name plus birth date, but it either has a
                // reply item or was edited by a user.
                if (showPartMatch && !i.IsFindedOnINN)
                {
                    if (i.FSSPReplyItem!=null || i.IsEditingByUser)
                    {
                        if (!i.IsFindedOnNameAndBirthDate)
                        {
                            show = true;
                        }
                    }
                }
                // Not selected: neither match flag is set. Inside this block IsFindedOnINN is
                // already false, so the inner test reduces to the item having no reply item.
                if (showNotSelected && !i.IsFindedOnINN && !i.IsFindedOnNameAndBirthDate)
                {
                    if (i.IsFindedOnINN || i.FSSPReplyItem==null)
                    {
                        show = true;
                    }
                }

                if (show)
                {
                    selected.Add(i);
                }
            }



            // The count is taken after the match and search filters, before paging.
            selected = selected.WhereDynamic(searchDictionary, searchTypeDictionary).ToList();
            count = selected.Count;
            // With no sort given, the default is RequestDate with the flag true. Skip and Take
            // then cut the page from the filtered list.
            selected = selected.OrderDynamic(sort, "RequestDate:true").Skip(start).Take(limit).ToList();

            // Grouping runs after paging on the page already cut. A page can therefore hold fewer
            // than limit rows, and count still holds the ungrouped total.
            if (groupByPersonKey)
            {
                selected = selected.GroupBy(x => x.PersonKey).Select(x => x.OrderByDescending(y => y.Id).FirstOrDefault()).ToList();
            }

            return selected;
        }

        /// <summary>
        /// Same as Get(idFSSPRequest, groupByPersonKey) but with explicit includes of the request
        /// and reply item. Grouping again keeps the item with the highest Id for each PersonKey.
        /// </summary>
        public List<FSSPRequestItem> GetWithItems(long idFSSPRequest, bool groupByPersonKey)
        {
            if (groupByPersonKey)
            {
                return DbSetView.Where(x => x.FSSPRequest.Id == idFSSPRequest).Include(x => x.FSSPRequest).Include(x => x.FSSPReplyItem).GroupBy(x => x.PersonKey).Select(x => x.OrderByDescending(y => y.Id).FirstOrDefault()).ToList();
            }
            else
            {
                return DbSetView.Where(x => x.FSSPRequest.Id == idFSSPRequest).Include(x => x.FSSPRequest).Include(x => x.FSSPReplyItem).ToList();
            }
        }


    /// <summary>
    /// Row shape for the raw person queries below. The SQL selects columns under these property
    /// names so that ExecuteQuery can fill them.
    /// </summary>
    public class FsspPerson
        {
            public long? Id { get; set; }
            public string Inn { get; set; }
            public string NameNew { get; set; }
            public DateTime? BirthDate { get; set; }
            public string FullAddress { get; set; }
            public string Fullname { get; set; }
            public bool IsPhysical { get; set; }
            public long Number { get; set; }

        }


    
        /// <summary>
        /// Counts distinct person Numbers in vwPersonCommon, first by INN and then by normalized
        /// name. It returns the first nonzero count, or null when both lookups are skipped or find
        /// nothing.
        /// </summary>
        public int? GetPersonCount(string name, string INN)
        {
            int cnt;

            // The INN lookup wins whenever it finds anyone; the name lookup runs only when the INN
            // is blank or has no matches.
            if (!string.IsNullOrWhiteSpace(INN))
            {
                cnt =
                    _unitOfWork.ExecuteQuery<int>("SELECT COUNT(distinct number) FROM vwPersonCommon WHERE Inn = {0} and Inspectorate_Id=ISNULL({1},Inspectorate_Id)", INN, Current.IsMain ? null : Current.Inspectorate_Id).ToList().FirstOrDefault();
                if (cnt > 0)
                {
                    return cnt;
                }
            }
            if (!string.IsNullOrWhiteSpace(name))
            {


                // Upper-cases the name, strips quotes, apostrophes, *, (, ), -, _, # and spaces,
                // and replaces Ё with Е. For example, ООО "Ёлка-2" becomes ОООЕЛКА2. A row matches
                // only when its NameForFssp holds the same text.
                name = name.ToUpper().Replace("\"", "").Replace("'", "").Replace("*", "").Replace("(", "").Replace(")", "").Replace("-", "").Replace("_", "").Replace("#", "").Replace(" ", "").Replace("Ё", "Е");

                cnt = _unitOfWork.ExecuteQuery<int>(
                    @"SELECT COUNT(distinct number) FROM vwPersonCommon WHERE Inspectorate_Id=ISNULL({1},Inspectorate_Id) AND Id in (
                        SELECT Id FROM PersonSet_PhysicalPerson where NameForFssp = {0}
                        UNION
                        SELECT Id FROM PersonSet_JuridicalPerson where NameForFssp = {0})", name, Current.IsMain ? null : Current.Inspectorate_Id).ToList().FirstOrDefault();
                if (cnt > 0)
                {
                    return cnt;
                }
            }


            // Zero counts are reported as null, not 0.
            return null;
        }

        /// <summary>
        /// Birth date of the person with this Id within the inspectorate scope. With several rows,
        /// the one with the highest Number wins; with none, the result is null.
        /// </summary>
        public DateTime? GetPersonBirthdate(long person_Id)
        {
            return _unitOfWork.ExecuteQuery<DateTime?>("SELECT  Birthdate FROM vwPersonCommon WHERE Id = {0} AND Inspectorate_Id=ISNULL({1},Inspectorate_Id)  ORDER BY Number DESC", person_Id, Current.IsMain ? null : Current.Inspectorate_Id).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Birth date by INN first, then by normalized name. The first non-null date is returned,
        /// or null if neither lookup gives one.
        /// </summary>
        public DateTime? GetPersonBirthdate(string personName, string inn)
        {
            DateTime? result;

            if (!string.IsNullOrWhiteSpace(inn))
            {
                // TOP(1) has no ORDER BY here, so when several rows share the INN, any of them may
                // supply the date, including one with a null birth date.
                result = _unitOfWork.ExecuteQuery<DateTime?>("SELECT TOP(1) Birthdate FROM vwPersonCommon WHERE  Inn = {0} AND Inspectorate_Id=ISNULL({1},Inspectorate_Id)", inn, Current.IsMain ? null : Current.Inspectorate_Id).ToList().FirstOrDefault();
                if (result != null)
                {
                    return result;
                }
            }
            if (!string.IsNullOrWhiteSpace(personName))
            {
                personName = personName.ToUpper().Replace("\"", "").Replace("'", "").Replace("*", "").Replace("(", "").Replace(")", "").Replace("-", "").Replace("_", "").Replace("#", "").Replace(" ", "").Replace("Ё", "Е");

                result = _unitOfWork.ExecuteQuery<DateTime?>("SELECT TOP(1) Birthdate FROM vwPersonCommon WHERE  nameForFssp = {0} AND Inspectorate_Id=ISNULL({1},Inspectorate_Id)", personName, Current.IsMain ? null : Current.Inspectorate_Id).ToList().FirstOrDefault();
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Counts non-archived machines of the person's Number within the inspectorate scope.
        /// </summary>
        public int GetPersonCarCount(long? person_Id)
        {
            // If no PersonSet row has this Id, FirstOrDefault yields 0, and the count below then
            // runs for PersonNumber 0.
            var personNumber = _unitOfWork.ExecuteQuery<long>("SELECT Number FROM PersonSet WHERE Id = {0}", person_Id).FirstOrDefault();

            return _unitOfWork.ExecuteQuery<int>("SELECT count(Id) FROM vwCar WHERE PersonNumber = {0} and IsArchive = 0 AND Inspectorate_Id=ISNULL({1},Inspectorate_Id)", personNumber, Current.IsMain ? null : Current.Inspectorate_Id).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Machine count by INN first, then by normalized name. Returns null when no lookup applies
        /// or no person matches the name. A matched name can still yield 0.
        /// </summary>
        public int? GetPersonCarCount(string personName, string inn)
        {
            int result;

            if (!string.IsNullOrWhiteSpace(inn))
            {
                // This count reads INN straight from vwCar. A zero result falls through to the
                // name lookup.
                result = _unitOfWork.ExecuteQuery<int>("SELECT COUNT(Id) FROM vwCar WHERE Inn = {0} and IsArchive = 0 AND Inspectorate_Id=ISNULL({1},Inspectorate_Id)", inn, Current.IsMain ? null : Current.Inspectorate_Id).ToList().FirstOrDefault();
                if (result > 0)
                {
                    return result;
                }
            }
            if (!string.IsNullOrWhiteSpace(personName))
            {
                personName = personName.ToUpper().Replace("\"", "").Replace("'", "").Replace("*", "").Replace("(", "").Replace(")", "").Replace("-", "").Replace("_", "").Replace("#", "").Replace(" ", "").Replace("Ё", "Е");

                // Checks that at least one person carries this normalized name; if none does, the
                // method returns null instead of 0.
                result = _unitOfWork.ExecuteQuery<int>("SELECT  Count(Number) FROM vwPersonCommon where NameForFssp = {0} AND Inspectorate_Id=ISNULL({1},Inspectorate_Id)", personName, Current.IsMain ? null : Current.Inspectorate_Id).ToList().FirstOrDefault();

                if (result == 0)
                {
                    return null;
                }

                // Counts non-archived machines of every person Number with this name. The
                // inspectorate condition applies to the person subquery, not to vwCar.
                result = _unitOfWork.ExecuteQuery<int>("SELECT Count(id) FROM vwCar WHERE PersonNumber in (SELECT Number FROM vwPersonCommon where NameForFssp = {0} AND Inspectorate_Id=ISNULL({1},Inspectorate_Id)) AND IsArchive = 0", personName, Current.IsMain ? null : Current.Inspectorate_Id).ToList().FirstOrDefault();

                return result;
            }

            return null;
        }

        /// <summary>
        /// Builds one unsaved FSSPReplyItem for each register person matching request item i, with
        /// machines, decision notes or UTM data added by request kind. inspectorId, isMain and
        /// inspectorateId override the Current values when given. The returned list can be empty;
        /// the method does not set i.FSSPReplyItem, it only clears it when a reply is dropped.
        /// </summary>
        public List<FSSPReplyItem> FindReplyItems(FSSPRequestItem i, bool isDeleteWithoutCar, bool fullMatchSearch, UnitOfWorkBase uow, long? inspectorId = null, bool? isMain = null,long? inspectorateId = null)
        {

            var result = new List<FSSPReplyItem>();
            // A non-blank INN that fails Person.CheckInn ends the search with an empty list before
            // any query runs. A blank INN skips this check.
            if (!string.IsNullOrWhiteSpace(i.INN))
            {
                if (!Person.CheckInn(i.INN))
                {
                    return result;
                }
            }
            

            // Same normalization as in GetPersonCount. Removing "''" before "'" changes nothing in
            // the result, since every single apostrophe is removed afterwards.
            string newName = i.Name == null ? null : i.Name.ToUpper().Replace("\"", "").Replace("''", "").Replace("*", "").Replace("(", "").Replace(")", "").Replace("-", "").Replace("_", "").Replace("#", "").Replace(" ", "").Replace("'", "").Replace("Ё", "Е");
            // UTM requests only consider persons with PersonGroup_Id 1. The query also reports
            // IsPhysical as false only for PersonGroup_Id 2.
            var requestUtmFilter = i.FSSPRequest.IsRequestByUtm ? " AND PersonGroup_Id = 1" : "";

            // Candidates are persons in scope whose physical or juridical NameForFssp equals the
            // normalized name, or whose Inn equals the raw INN. Parameter {2} is the inspectorate,
            // with null meaning every inspectorate.
            var query =
                @"Select Id, Inn, NameNew, BirthDate,FullAddress,Fullname,IsPhysical, Number from (
                    Select
                    id,
                   Address as FullAddress,
                   Name as Fullname,
                  CAST( CASE
		WHEN PersonGroup_Id=2  THEN 0
		ELSE 1 
	END  as bit)AS IsPhysical,
                    Inn, Number,
                    --UPPER(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(Name,' ',''),'#',''),'_',''),'-',''),')',''),'(',''),'*',''),'""',''),'''','')) as NameNew,
                    NameForFssp as NameNew,
                    BirthDate
                from vwPersonCommon where Inspectorate_Id=ISNULL({2},Inspectorate_Id) and 
                (Id in (
                    SELECT Id FROM PersonSet_PhysicalPerson where NameForFssp = {0}
                    UNION
                    SELECT Id FROM PersonSet_JuridicalPerson where NameForFssp = {0}) or Inn={1})" + requestUtmFilter + ") p";


            // Scope rule: if isMain (or, when isMain is null, Current.IsMain) is true, pass null.
            // Otherwise pass inspectorateId, falling back to Current.Inspectorate_Id.
            var persons = _unitOfWork.ExecuteQuery<FsspPerson>(query, newName, i.INN, (isMain ?? Current.IsMain) ? null : (inspectorateId==null? Current.Inspectorate_Id:inspectorateId)).ToList();

            List<long?> idsPerson = null;
            if (persons.Count > 0)
            {
                // Tier one is an exact INN match, keeping the first candidate for each Number so
                // that one person with several rows yields one reply.
                idsPerson = persons.Where(x => x.Inn == i.INN && !string.IsNullOrWhiteSpace(i.INN)).GroupBy(x => x.Number).Select(x => x.First()).Select(x => x.Id).ToList();
                if (idsPerson.Count == 0)
                {
                    // Tier two runs only when no INN match exists. It needs the same normalized
                    // name and an equal, non-null birth date, and it does not deduplicate by
                    // Number.
                    idsPerson = persons.Where(x => x.NameNew == newName && x.BirthDate == i.BirthDate && i.BirthDate != null).Select(x => x.Id).ToList();
                }
                if (idsPerson.Count == 0 && !fullMatchSearch)
                {
                    // Tier three, name only, runs only when fullMatchSearch is false. So with
                    // fullMatchSearch true, a person found by name alone gives no reply.
                    idsPerson = persons.Where(x => x.NameNew == newName).Select(x => x.Id).ToList();

                }




                // Each chosen Id becomes one reply item. Physical persons also carry their birth
                // date.
                foreach (var id in idsPerson)
                {
                    FSSPReplyItem fsi = null;
                    var person = persons.FirstOrDefault(x => x.Id == id);
                    if (person != null)
                    {
                        fsi = new FSSPReplyItem()
                        {
                            Address = person.FullAddress,
                            Name = person.Fullname,
                            INN = person.Inn,
                            Person_Id = person.Id,
                            Inspector_Id = inspectorId==null?Current.Inspector_Id:inspectorId,
                        };
                        if (person.IsPhysical)
                        {
                            fsi.IsFiz = true;
                            fsi.BirthDate = person.BirthDate;
                        }
                        else
                        {
                            fsi.IsFiz = false;
                        }
                    }
                    // Request kinds are checked in this order, so IsRequestByCarsAndUtm takes
                    // precedence over the decision flag and the UTM flag.
                    if (i.FSSPRequest.IsRequestByCarsAndUtm == true)
                    {
                        AddCarOnFSSPReplyItem(fsi, uow,inspectorId);
                        // With isDeleteWithoutCar, a reply whose loaded car list is empty is
                        // dropped and the request item's reply link is cleared. The UTM step that
                        // follows accepts the null.
                        if(isDeleteWithoutCar && fsi!=null && fsi.FSSPReplyCar!=null && fsi.FSSPReplyCar.Count==0)
                        {
                            fsi = null;
                            i.FSSPReplyItem = null;
                        }
                        // onlyCurrent is true here and false in the plain UTM branch below; the
                        // flag goes to the table function as its second argument.
                        AddUtmOnFSSPReplyItem(fsi, true);
                    }
                    else if (i.FSSPRequest.IsRequestByDecision == true)
                    {
                        // The decision step reads Name, NumIsp, decision type and requested cars
                        // through fsi.FSSPRequestItem, so this link must be set first.
                        fsi.FSSPRequestItem = i;
                        AddCarByDecisionOnFSSPReplyItem(fsi, uow, inspectorId);
                    }
                    else if (!i.FSSPRequest.IsRequestByUtm)
                    {
                        // Plain requests attach every current machine of the person, with the same
                        // drop rule for an empty list.
                        AddCarOnFSSPReplyItem(fsi, uow, inspectorId);
                        if (isDeleteWithoutCar && fsi != null && fsi.FSSPReplyCar != null && fsi.FSSPReplyCar.Count == 0)
                        {
                            fsi = null;
                            i.FSSPReplyItem = null;
                        }
                    }
                    else
                    {
                        // UTM-only requests attach UTM data and no machines.
                        AddUtmOnFSSPReplyItem(fsi, false);
                    }


                    // Dropped replies are not added to the result.
                    if (fsi != null)
                    {
                        result.Add(fsi);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Single-result variant of FindReplyItems that uses only the Current scope and inspector.
        /// It applies the same three match tiers, then loads the full Person entity. It sets
        /// i.FSSPReplyItem on a match and adds cars or UTM data. Returns null when nobody matches
        /// or the reply is dropped.
        /// </summary>
        public FSSPReplyItem FindReplyItem(FSSPRequestItem i, bool isDeleteWithoutCar, bool fullMatchSearch, UnitOfWork uow)
        {
            long? idPersonMain = null;
            FSSPReplyItem result = null;

            string newName = i.Name == null ? null : i.Name.ToUpper().Replace("\"", "").Replace("''", "").Replace("*", "").Replace("(", "").Replace(")", "").Replace("-", "").Replace("_", "").Replace("#", "").Replace(" ", "").Replace("'", "").Replace("Ё", "Е");
            var requestUtmFilter = i.FSSPRequest.IsRequestByUtm ? " AND PersonGroup_Id = 1" : "";

            // The name-or-INN condition is applied on the outer select, over NameNew, rather than
            // through the physical and juridical tables as in FindReplyItems.
            var query =
                @"Select Id, Inn, NameNew, BirthDate from (
                    Select
                    id,
                    Inn,
                    --UPPER(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(Name,' ',''),'#',''),'_',''),'-',''),')',''),'(',''),'*',''),'""',''),'''','')) as NameNew,
                    NameForFssp as NameNew,
                    BirthDate
                from vwPersonCommon where Inspectorate_Id=ISNULL({2},Inspectorate_Id)" + requestUtmFilter + @") p
                where p.NameNew={0} or Inn={1}";
            var persons = _unitOfWork.ExecuteQuery<FsspPerson>(query, newName, i.INN, Current.IsMain ? null : Current.Inspectorate_Id).ToList();



            // FirstOrDefault over the nullable Id gives null when no row matches, which lets the
            // next tiers run.
            idPersonMain = persons.Where(x => x.Inn == i.INN && !string.IsNullOrWhiteSpace(i.INN)).Select(x => x.Id).FirstOrDefault();

            if (idPersonMain == null)
            {
                idPersonMain = persons.Where(x => x.NameNew == newName && x.BirthDate == i.BirthDate && i.BirthDate != null).Select(x => x.Id).FirstOrDefault();
            }
            if (idPersonMain == null && !fullMatchSearch)
            {
                idPersonMain = persons.Where(x => x.NameNew == newName).Select(x => x.Id).FirstOrDefault();
            }
            
            if (idPersonMain != null)
            {
                // The reply is built from the tracked Person entity rather than the query row.
                // Physical persons are told apart by their runtime type, PhysicalPerson.
                var person = _unitOfWork.DbSet<Person>().Include(x => x.Region).FirstOrDefault(x => x.Id == idPersonMain.Value);
                if (person != null)
                {
                    result = new FSSPReplyItem()
                    {
                        Address = person.FullAddress,
                        Name = person.Fullname,
                        INN = person.Inn,
                        Person_Id = person.Id,
                        Inspector_Id = Current.Inspector_Id,
                    };
                    if (person is PhysicalPerson)
                    {
                        result.IsFiz = true;
                        result.BirthDate = (person as PhysicalPerson).BirthDate;
                    }
                    else
                    {
                        result.IsFiz = false;
                    }
                    i.FSSPReplyItem = result;
                }
            }

            // Both helpers accept a null reply, so this step also runs when no person was found.
            if (!i.FSSPRequest.IsRequestByUtm)
            {
                AddCarOnFSSPReplyItem(result, uow);
                if (isDeleteWithoutCar && result != null && result.FSSPReplyCar !=null && result.FSSPReplyCar.Count == 0)
                {
                    result = null;
                    i.FSSPReplyItem = null;
                }
            }
            else
            {
                AddUtmOnFSSPReplyItem(result, false);
            }

            return result;
        }

        /// <summary>
        /// Fills a decision reply: it checks the debtor, repeated decisions and, for a
        /// cancellation, the prior restriction. It then matches each requested car to a registered
        /// machine and sets DecisionNoteType_Id and DecisionNoteComment.
        /// fsspReplyItem.FSSPRequestItem must be set. Matched cars get new FSSPReplyCar rows added
        /// through a DAO on uow.
        /// </summary>
        public void AddCarByDecisionOnFSSPReplyItem(FSSPReplyItem fsspReplyItem, UnitOfWorkBase uow, long? inspectorId = null)
        {
            if (fsspReplyItem != null)
            {
                var mainDAO = new FSSPReplyCarDAO(uow);

                // A Person_Id with no PersonSet row yields Number 0.
                var personNumber = _unitOfWork.ExecuteQuery<long>("SELECT TOP(1) Number FROM PersonSet WHERE Id = {0}", fsspReplyItem.Person_Id).FirstOrDefault();
                // A debtor missing from the register starts as not completed, with a "debtor not
                // found" comment, which the check after the machines keeps.
                if (personNumber == 0)
                {
                fsspReplyItem.DecisionNoteType_Id = DecisionNoteTypeConsts.NotCompleted;
                fsspReplyItem.DecisionNoteComment = string.Format("Должник {0} не найден", fsspReplyItem.FSSPRequestItem.Name);
                }
                var cars = new List<CarView>();

                var items = new List<FSSPRequestItem>();
                using (var lookupUnitOfWork = new UnitOfWork(false))
                {
                    // Other decision items of the same decision type with the same NumIsp and Name
                    // mark this one as a repeat. The lookup uses its own unit of work, disposed
                    // once ToList has run.
                    items = lookupUnitOfWork.DbSet<FSSPRequestItem>().Where(x => x.FSSPRequest.IsRequestByDecision == true && x.RequestByDecisionType_Id == fsspReplyItem.FSSPRequestItem.RequestByDecisionType_Id && x.NumIsp == fsspReplyItem.FSSPRequestItem.NumIsp && x.Name == fsspReplyItem.FSSPRequestItem.Name && x.Id != fsspReplyItem.FSSPRequestItem.Id).ToList();
                }
                if (items.Count > 0)
                {
                    fsspReplyItem.DecisionNoteType_Id = DecisionNoteTypeConsts.NotCompleted;
                    fsspReplyItem.DecisionNoteComment = "Повторное постановление";
                }

                // A cancellation needs an earlier restriction decision with the same NumIsp and
                // Name. Without one, the method returns before any car is matched.
                if (fsspReplyItem.FSSPRequestItem.RequestByDecisionType_Id == RequestByDecisionTypeConsts.CancelRestriction)
                {
                    using (var lookupUnitOfWork = new UnitOfWork(false))
                    {
                        items = lookupUnitOfWork.DbSet<FSSPRequestItem>().Where(x => x.FSSPRequest.IsRequestByDecision == true && x.NumIsp == fsspReplyItem.FSSPRequestItem.NumIsp && x.Name == fsspReplyItem.FSSPRequestItem.Name && x.RequestByDecisionType_Id == RequestByDecisionTypeConsts.Restriction && x.Id != fsspReplyItem.FSSPRequestItem.Id).ToList();
                    }
                    if (items.Count == 0)
                    {
                        fsspReplyItem.DecisionNoteType_Id = DecisionNoteTypeConsts.NotCompleted;
                        fsspReplyItem.DecisionNoteComment = "Не найдено первичное постановление";
                        return;
                    }
                }
                var notFindedItems = new List<FSSPRequestItemCar>();

                // Each requested car is matched on WorkNumber equal to its ChassisNumber. Only
                // when ChassisNumber is null is it matched on EngineNumber. Both queries require a
                // non-null WorkNumber, skip archived machines, and take the earliest registration.
                foreach (var requestItemCar in fsspReplyItem.FSSPRequestItem.FSSPRequestItemCar)
                {
                    CarView car;
                    if (requestItemCar.ChassisNumber != null)
                    {
                        car =
                            _unitOfWork.ExecuteQuery<CarView>(
                                "SELECT * FROM vwCar WHERE PersonNumber = {0} AND IsArchive=0  AND (WorkNumber = {1} AND WorkNumber IS NOT NULL) ORDER BY RegistrationDate"
                                , personNumber, requestItemCar.ChassisNumber)
                                .FirstOrDefault();
                    }
                    else
                    {
                        car =
                            _unitOfWork.ExecuteQuery<CarView>(
                                "SELECT * FROM vwCar WHERE PersonNumber = {0} AND IsArchive=0  AND (EngineNumber = {1} AND WorkNumber IS NOT NULL) ORDER BY RegistrationDate"
                                , personNumber, requestItemCar.EngineNumber)
                                .FirstOrDefault();
                    }


                    if (car != null)
                    {
                        cars.Add(car);
                        var reply = mainDAO.Create();
                        // The request car and the reply car are linked both ways, so each side can
                        // reach the other.
                        requestItemCar.FSSPReplyCar = reply;
                        reply.FSSPRequestItemCar = requestItemCar;

                        // Checkup text is the checkup serie and number, a comma, then the date as
                        // dd.MM.yyyy.
                        reply.Checkup = string.Format("{0},{1:dd.MM.yyyy}", car.CheckupSerieNumber, car.CheckupDate);
                        reply.Color = car.Color;
                        reply.Constraint = car.ConstraintReason;
                        reply.ConstraintDate = car.ConstraintDate;
                        reply.EngineNumber = car.EngineNumberText;
                        reply.GRZ = car.IssuedGrz;
                        reply.Inspector_Id = inspectorId == null ?Current.Inspector_Id:inspectorId;
                        reply.Leasing = car.LeasingIsMortgageeText;
                        reply.MainAxleNumber = car.AllAxleNumbersText;
                        reply.Mark = car.Mark;
                        reply.Name = car.CarName;
                        reply.OutputYear = car.IssueYear;
                        // PSM and SVR take the discard value when nothing is issued. Otherwise SVR
                        // joins its serie with the number padded to six digits, so serie plus 1234
                        // ends in 001234.
                        reply.Psm = car.IssuedPsm == null ? car.DiscardPsm : car.PSMSerieNumber;
                        reply.RegistrationDate = car.RegistrationDate;
                        if (car.IsInStealing != null && car.IsInStealing == true)
                        {
                            reply.StealingDate = car.DateStealing;
                        }
                        reply.Svr = car.IssuedSvr == null ? car.DiscardSvr : (car.SvrSerie + car.SvrNumber.ToString().PadLeft(6, '0'));
                        reply.TransmisionNumber = car.TransmissionNumberText;
                        reply.VIN = car.VIN;
                        reply.ZalodNumber = car.WorkNumberText;

                        // Leasing is read through a new unit of work for each machine.
                        using (var leasingUnitOfWork = new IS.DaldeNia.DAL.Common.UnitOfWork(false))
                        {
                        // The leasing address comes from the first Leasing row of this machine, if
                        // there is one.
                        var leasingCompany =
                            leasingUnitOfWork.DbSet<Leasing>().Where(
                                x => x.Car.Id == car.Car_Id).Include(x => x.LeasingCompany).FirstOrDefault();
                        if (leasingCompany != null)
                        {
                            reply.LeasingAddress = leasingCompany.LeasingCompany.Address;
                        }
                        }
                        reply.Notes = car.SpecialNotes;
                        reply.Category = car.Category;
                        reply.EngineKind = car.EngineModel;
                        // RequireDoc is set to 1 only when a certificate is present; otherwise it
                        // keeps its prior value.
                        if (!string.IsNullOrEmpty(car.Certificate))
                        {
                            reply.RequireDoc = 1;
                        }
                        reply.HasStealed = car.IsInStealing == true ? 1 : 0;
                        reply.DesignSpeed = car.MaxSpeed.ToString();
                        reply.Manufacturer = car.OriginFactoryName;
                        reply.EngineVolume = car.EngineVolume.ToString();
                        reply.DesignWeight = car.Mass.ToString();
                        reply.HasWritedOf = car.IsArchive == true ? 1 : 0;
                        reply.HasRestricted = car.IsInConstraint == true ? 1 : 0;
                        reply.EnginePowerHp = car.EnginePowerLSRounded.ToString();
                        reply.EnginePowerKwh = car.EnginePowerKWRounded.ToString();
                        reply.OtherMfgNumber = car.OtherAxleNumbersText;
                        reply.RequiredDocNumber = car.CertificateNumber;
                        reply.RequiredDocIssued = car.CertificateIssued;
                        // The level-1 mark group selects a MachineKind code. Agricultural machines
                        // also get a MachineSubkind code from three specific mark groups. Groups
                        // outside these four leave MachineKind unset.
                        if (MarkGroupDAO.GetLevel1MarkGroup(car.MarkGroup_Id) == MarkGroupConsts.Tractor)
                        {
                            reply.MachineKind = 22;
                        }
                        if (MarkGroupDAO.GetLevel1MarkGroup(car.MarkGroup_Id) == MarkGroupConsts.RoadBuilding)
                        {
                            reply.MachineKind = 23;
                        }
                        if (MarkGroupDAO.GetLevel1MarkGroup(car.MarkGroup_Id) == MarkGroupConsts.Other)
                        {
                            reply.MachineKind = 24;
                        }
                        if (MarkGroupDAO.GetLevel1MarkGroup(car.MarkGroup_Id) == MarkGroupConsts.Agricultural)
                        {
                            reply.MachineKind = 25;
                            if (car.MarkGroup_Id == MarkGroupConsts.KombineZ)
                            {
                                reply.MachineSubkind = 1;
                            }
                            if (car.MarkGroup_Id == MarkGroupConsts.KombineK)
                            {
                                reply.MachineSubkind = 2;
                            }
                            if (car.MarkGroup_Id == MarkGroupConsts.KombineP)
                            {
                                reply.MachineSubkind = 9;
                            }
                        }

                        // Type is 1 for the trailer group and 2 for every other group.
                        reply.Type = MarkGroupDAO.GetLevel1MarkGroup(car.MarkGroup_Id) == MarkGroupConsts.Trailer ? 1 : 2;

                        reply.Car_Id = car.Car_Id;

                        // The reply car goes both into the reply item's collection and into the
                        // uow DAO, so it becomes part of the caller's unit of work.
                        fsspReplyItem.FSSPReplyCar.Add(reply);
                        mainDAO.Add(reply);
                    }
                    else
                    {
                        notFindedItems.Add(requestItemCar);
                    }
                }

                // A NotCompleted status set earlier, for a missing debtor or a repeated decision,
                // is final and keeps its earlier comment.
                if (fsspReplyItem.DecisionNoteType_Id == DecisionNoteTypeConsts.NotCompleted)
                {
                    return;
                }
                // No missing cars gives Completed; this includes a request with no cars at all.
                if (notFindedItems.Count == 0)
                {
                    fsspReplyItem.DecisionNoteType_Id = DecisionNoteTypeConsts.Completed;
                }
                else if (notFindedItems.Count < fsspReplyItem.FSSPRequestItem.FSSPRequestItemCar.Count)
                {

                    // Some cars missing: the comment lists each one with its name and chassis
                    // number, and the status becomes PartCompleted. For example, with 3 requested
                    // and 1 missing, 1 < 3 leads here.
                    fsspReplyItem.DecisionNoteComment =
                        string.Format("Машины должника {0} не найдены: ", fsspReplyItem.FSSPRequestItem.Name);
                    foreach (var n in notFindedItems)
                    {
                        fsspReplyItem.DecisionNoteComment += string.Format("{0}, зав.номер = {1}; ", n.Name,
                            n.ChassisNumber);
                    }
                    if (fsspReplyItem.DecisionNoteType_Id != DecisionNoteTypeConsts.NotCompleted)
                    {
                        fsspReplyItem.DecisionNoteType_Id = DecisionNoteTypeConsts.PartCompleted;
                    }
                }
                else
                {
                    // Every requested car is missing, so the item is NotCompleted and the comment
                    // lists them all.
                    fsspReplyItem.DecisionNoteType_Id = DecisionNoteTypeConsts.NotCompleted;
                    fsspReplyItem.DecisionNoteComment = string.Format("Машины должника {0} не найдены: ", fsspReplyItem.FSSPRequestItem.Name);
                    foreach (var n in notFindedItems)
                    {
                        fsspReplyItem.DecisionNoteComment += string.Format("{0}, зав.номер = {1}; ", n.Name, n.ChassisNumber);
                    }

                }


            }
        }

        /// <summary>
        /// Attaches every non-archived machine of the reply's person as a new FSSPReplyCar, ordered
        /// by registration date. Rows are added to the reply item and to a DAO on uow. A null reply
        /// is ignored. It fills the same fields as the decision variant, but sets no Car_Id and no
        /// link to a requested car.
        /// </summary>
        public void AddCarOnFSSPReplyItem(FSSPReplyItem fsspReplyItem, UnitOfWorkBase uow, long? inspectorId = null)
        {
            if (fsspReplyItem != null)
            {
                var mainDAO = new FSSPReplyCarDAO(uow);

                // A missing PersonSet row gives Number 0, and the machine query then runs with
                // PersonNumber 0.
                var personNumber = _unitOfWork.ExecuteQuery<long>("SELECT TOP(1) Number FROM PersonSet WHERE Id = {0}", fsspReplyItem.Person_Id).FirstOrDefault();



                foreach (var carView in _unitOfWork.ExecuteQuery<CarView>("SELECT * FROM vwCar WHERE PersonNumber = {0} AND IsArchive=0 ORDER BY RegistrationDate", personNumber).ToList())
                {
                    var reply = mainDAO.Create();
                    reply.Checkup = string.Format("{0},{1:dd.MM.yyyy}", carView.CheckupSerieNumber, carView.CheckupDate);
                    reply.Color = carView.Color;
                    reply.Constraint = carView.ConstraintReason;
                    reply.ConstraintDate = carView.ConstraintDate;
                    reply.EngineNumber = carView.EngineNumberText;
                    reply.GRZ = carView.IssuedGrz;
                    reply.Inspector_Id = inspectorId == null ? Current.Inspector_Id : inspectorId;
                    reply.Leasing = carView.LeasingIsMortgageeText;
                    reply.MainAxleNumber = carView.AllAxleNumbersText;
                    reply.Mark = carView.Mark;
                    reply.Name = carView.CarName;
                    reply.OutputYear = carView.IssueYear;
                    reply.Psm = carView.IssuedPsm == null ? carView.DiscardPsm : carView.PSMSerieNumber;
                    reply.RegistrationDate = carView.RegistrationDate;
                    if (carView.IsInStealing != null && carView.IsInStealing == true)
                    {
                        reply.StealingDate = carView.DateStealing;
                    }
                    reply.Svr = carView.IssuedSvr == null ? carView.DiscardSvr : (carView.SvrSerie + carView.SvrNumber.ToString().PadLeft(6, '0'));
                    reply.TransmisionNumber = carView.TransmissionNumberText;
                    reply.VIN = carView.VIN;
                    reply.ZalodNumber = carView.WorkNumberText;

                    // Unlike the decision variant, leasing is read through this DAO's own unit of
                    // work.
                    var leasingCompany =
                        _unitOfWork.DbSet<Leasing>().Where(
                            x => x.Car.Id == carView.Car_Id).Include(x => x.LeasingCompany).FirstOrDefault();
                    if (leasingCompany != null)
                    {
                        reply.LeasingAddress = leasingCompany.LeasingCompany.Address;
                    }
                    reply.Notes = carView.SpecialNotes;
                    reply.Category = carView.Category;
                    reply.EngineKind = carView.EngineModel;
                    if (!string.IsNullOrEmpty(carView.Certificate))
                    {
                        reply.RequireDoc = 1;
                    }
                    reply.HasStealed = carView.IsInStealing == true ? 1 : 0;
                    reply.DesignSpeed = carView.MaxSpeed.ToString();
                    reply.Manufacturer = carView.OriginFactoryName;
                    reply.EngineVolume = carView.EngineVolume.ToString();
                    reply.DesignWeight = carView.Mass.ToString();
                    reply.HasWritedOf = carView.IsArchive == true ? 1 : 0;
                    reply.HasRestricted = carView.IsInConstraint == true ? 1 : 0;
                    reply.EnginePowerHp = carView.EnginePowerLSRounded.ToString();
                    reply.EnginePowerKwh = carView.EnginePowerKWRounded.ToString();
                    reply.OtherMfgNumber = carView.OtherAxleNumbersText;
                    reply.RequiredDocNumber = carView.CertificateNumber;
                    reply.RequiredDocIssued = carView.CertificateIssued;
                    if (MarkGroupDAO.GetLevel1MarkGroup(carView.MarkGroup_Id) == MarkGroupConsts.Tractor)
                    {
                        reply.MachineKind = 22;
                    }
                    if (MarkGroupDAO.GetLevel1MarkGroup(carView.MarkGroup_Id) == MarkGroupConsts.RoadBuilding)
                    {
                        reply.MachineKind = 23;
                    }
                    if (MarkGroupDAO.GetLevel1MarkGroup(carView.MarkGroup_Id) == MarkGroupConsts.Other)
                    {
                        reply.MachineKind = 24;
                    }
                    if (MarkGroupDAO.GetLevel1MarkGroup(carView.MarkGroup_Id) == MarkGroupConsts.Agricultural)
                    {
                        reply.MachineKind = 25;
                        if (carView.MarkGroup_Id == MarkGroupConsts.KombineZ)
                        {
                            reply.MachineSubkind = 1;
                        }
                        if (carView.MarkGroup_Id == MarkGroupConsts.KombineK)
                        {
                            reply.MachineSubkind = 2;
                        }
                        if (carView.MarkGroup_Id == MarkGroupConsts.KombineP)
                        {
                            reply.MachineSubkind = 9;
                        }
                    }

                    // Same rule as the decision path: 1 for trailers, 2 for everything else.
                    reply.Type = MarkGroupDAO.GetLevel1MarkGroup(carView.MarkGroup_Id) == MarkGroupConsts.Trailer ? 1 : 2;

                    fsspReplyItem.FSSPReplyCar.Add(reply);
                    mainDAO.Add(reply);
                }
            }
        }

        /// <summary>
        /// Sets the reply's FSSPReplyUtm from the first row of fnFSSPGetReplyItemForUtmRequest for
        /// the person. onlyCurrent is passed through as the function's second argument. A null
        /// reply is ignored.
        /// </summary>
        public void AddUtmOnFSSPReplyItem(FSSPReplyItem replyItem, bool onlyCurrent)
        {
            if (replyItem != null)
            {

                var replyUtm =
                    _unitOfWork.ExecuteQuery<FSSPReplyUtm>(
                        "SELECT * FROM fnFSSPGetReplyItemForUtmRequest({0}, {1})",
                        replyItem.Person_Id, onlyCurrent).FirstOrDefault();

                if (replyUtm != null)
                {
                    // The Id read from the function is cleared to 0 before the object is attached
                    // to the reply.
                    replyUtm.Id = 0;
                }

                // When the function returns no row, this stores null and replaces any UTM data
                // already on the reply.
                replyItem.FSSPReplyUtm = replyUtm;



            }
        }

        /// <summary>
        /// One request item with its request and the request's reply, or null if the Id does not
        /// exist.
        /// </summary>
        public FSSPRequestItem GetByIdWithItems(long id)
        {
            return DbSetView.Where(x => x.Id == id).Include(x => x.FSSPRequest).Include(x => x.FSSPRequest.FSSPReply).FirstOrDefault();
        }
    }
}
