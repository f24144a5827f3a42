/*
 * Reads car marks for web screens. Marks can be listed by origin factory. They can also be
 * collapsed into (mark group, mark name, car name) rows under a node of the mark-group tree, and
 * those rows can then be turned back into mark ids for a search. Marks can also be read page by
 * page from the vwMark view. GetWithPaging builds one SQL text through GetMarkQuery twice: once as
 * a COUNT and once as the row query passed to GetPaging. Inspection rules appear in several
 * places: with no inspection all marks show; a centralized reference also admits the zero
 * inspection; otherwise only the inspection's own marks show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Core.Data.Domain;
using IS.DaldeNia.Core.Data.Domain.NSI.CarReferences;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using System.Data.Entity;

namespace IS.DaldeNia.DAL.NSI
{
    public class MarkWebDAO : MarkDAO
    {
        public MarkWebDAO(UnitOfWorkBase context)
            : base(context)
        { }

        public List<Mark> Get(OriginFactory originFactory, string sortString,
            IDictionary<string, SearchItem> searchBy, IDictionary<string, string> searchByType, string defaultSortBy)
        {
            // Keeps marks linked to the given factory, and Include loads each mark's car name and
            // mark group together with the marks.
            return DbSetView
                .Where(x => x.MarkOriginFactory.Any(y => y.OriginFactory.Id == originFactory.Id))
                .Include(x => x.CarName.MarkGroup)
                .WhereDynamic(searchBy, searchByType)
                .OrderDynamic(sortString, defaultSortBy)
                .ToList();
        }

        /// <summary>
        /// The result depends on the node type. Only CarType and CarTypeGroup nodes are handled,
        /// and any other type throws NotSupportedException.
        /// </summary>
        public List<MarkGroupedWeb> GetGroupedMark(MarkGroupTreeNode markGroup, List<MarkGroupTreeNode> markGroupList, long? inspectorateId, bool centralizedMarkReference, long? zeroInspectorate)
        {
            var mark = new List<MarkListItem>();

            switch (markGroup.Type)
            {
                case MarkGroupType.CarType: //получим все дочерние марки авто и их id
                    StringBuilder childList = new StringBuilder();

                    // TreeWalker.Walk is given a child selector that picks nodes of type MarkGroup
                    // whose ParentId is the current node's Id. Each walked id is written with a
                    // trailing comma.
                    foreach (var child in TreeWalker.Walk(markGroup, x => 
                                        markGroupList.Where(y => y.ParentId == x.Id && y.Type == MarkGroupType.MarkGroup)
                                        )
                            )
                    {
                        childList.Append(child.Id + ",");
                    }

                    if (childList.Length > 0)
                    {
                        // Drops the trailing comma, so ids 5, 7 and 9 become "5,7,9" for the IN
                        // list. With no ids, mark stays empty and the method returns an empty
                        // list.
                        childList.Remove(childList.Length - 1, 1);

                        var childStr = childList.ToString();

                        var result = new List<MarkListItem>();

                        if (inspectorateId.HasValue)
                        {
                            // Collects the distinct non-null Inspectorate_Id values of
                            // markGroupList, joined by ", ". For example, null, 3 and 4 give "3,
                            // 4". With none, the SQL gets IN(NULL), which matches no rows.
                            var insps = markGroupList.Select(x => x.Inspectorate_Id).Distinct().ToList();

                            string insp = string.Empty;

                            foreach (var item in insps)
                            {
                                if (item.HasValue)
                                {
                                    if (string.IsNullOrEmpty(insp))
                                    {
                                        insp += item.Value.ToString();
                                    }
                                    else
                                    {
                                        insp += ", " + item.Value.ToString();
                                    }
                                }
                            }

                            result = _unitOfWork.ExecuteQuery<MarkListItem>(
                            @"
                        SELECT
                    	    [Extent1].[Id] AS [Id], 
                    	    [Extent1].[Name] AS [Name], 
                    	    [Extent3].[MarkGroup_Id] AS [MarkGroup_Id], 
                    	    [Extent3].[Name] AS [CarName]
                    	FROM [dbo].[MarkSet] AS [Extent1]
                        LEFT OUTER JOIN [dbo].[CarNameSet] AS [Extent3] ON [Extent1].[CarName_Id] = [Extent3].[Id]
                        WHERE [Extent3].[MarkGroup_Id] IN(" + childStr + @")
                            AND [Extent1].[Inspectorate_Id] IN(" + (string.IsNullOrEmpty(insp) ? "NULL" : insp) + @")",
                            inspectorateId, zeroInspectorate, centralizedMarkReference).ToList();
                        }
                        else
                        {
                            // Placeholders {0}, {1} and {2} take inspectorateId, zeroInspectorate
                            // and centralizedMarkReference in that order. The filter uses the same
                            // three-way inspection rule as the CarTypeGroup branch.
                            result = _unitOfWork.ExecuteQuery<MarkListItem>(
                                       @"
                        SELECT
                    	    [Extent1].[Id] AS [Id], 
                    	    [Extent1].[Name] AS [Name], 
                    	    [Extent3].[MarkGroup_Id] AS [MarkGroup_Id], 
                    	    [Extent3].[Name] AS [CarName]
                    	FROM [dbo].[MarkSet] AS [Extent1]
                        LEFT OUTER JOIN [dbo].[CarNameSet] AS [Extent3] ON [Extent1].[CarName_Id] = [Extent3].[Id]
                        WHERE [Extent3].[MarkGroup_Id] IN(" + childStr + @")
                        AND ({0} IS NULL
                            OR ({2} = 1 AND {1} IS NOT NULL AND ([Extent1].[Inspectorate_Id] = {0} OR [Extent1].[Inspectorate_Id] = {1}))
                            OR [Extent1].[Inspectorate_Id] = {0})",
                                       inspectorateId, zeroInspectorate, centralizedMarkReference).ToList();
                        }

                        // Gives a stable order by name, then car name, then group before the rows
                        // are collapsed below.
                        mark = result.OrderBy(x => x.Name).ThenBy(x => x.CarName).ThenBy(x => x.MarkGroup_Id).ToList();
                    }
                    break;
                case MarkGroupType.CarTypeGroup: //тут все проще
                    // Matches marks whose car name equals the node's name and whose mark group is
                    // the node's parent. The inspection filter runs as part of the database query.
                    mark =
                        DbSet.Where(x => x.CarName.Name == markGroup.Name && x.CarName.MarkGroup.Id == markGroup.ParentId
                            && (inspectorateId == null //если инспекции нет, то просто сразу выведем марки
                                || (centralizedMarkReference == true && zeroInspectorate != null //если инспекция есть, то проверим централированную или раздельную подгрузку 
                                && (x.Inspectorate_Id == inspectorateId || x.Inspectorate_Id == zeroInspectorate))
                                || x.Inspectorate_Id == inspectorateId)) //если раздельно
                            .Select(x => new MarkListItem() { Id = x.Id, Name = x.Name, MarkGroup_Id = x.CarName.MarkGroup.Id, CarName = x.CarName.Name })
                            .OrderBy(x => x.Name)
                            .ThenBy(x => x.CarName)
                            .ThenBy(x => x.MarkGroup_Id)
                            .ToList();

                    break;
                default:
                    throw new NotSupportedException("Неподдерживаемый тип MarkGroupType.");
            }

            // Marks that share group, name and car name, for example the same mark held by two
            // inspections, collapse into one row. Each row starts unselected for search.
            var returnVal =
                mark.Select(x => new { MarkGroupId = x.MarkGroup_Id, x.Name, x.CarName })
                    .Distinct()
                    .Select(x => new MarkGroupedWeb(){MarkGroupId = x.MarkGroupId, Name = x.Name, CarName = x.CarName, IsSelectedForSearch = false })
                    .OrderBy(x => x.Name)
                    .ToList();

            return returnVal;
        }


        /// <summary>
        /// Reverses the grouping in GetGroupedMark by looking up every mark id behind each (group,
        /// name, car name) row. markList must already exist, and ids are appended to it rather than
        /// replacing its contents.
        /// </summary>
        public void GetMarkIdForUniversalSearch(List<MarkGroupedWeb> listMarkGroup, ref List<long> markList)
        {
            foreach (var mark in listMarkGroup)
            {
                // Runs one query per row, and ids found for several rows are added again each
                // time.
                List<long> markIdTmpList = _unitOfWork.ExecuteQuery<long>(@"
                    SELECT [MarkSet].[Id]
                    FROM [dbo].[MarkSet]
                    JOIN [CarNameSet] ON [MarkSet].[CarName_Id] = [CarNameSet].[Id]
                    AND [CarNameSet].[MarkGroup_Id] = {0} 
                    AND [MarkSet].[Name] = {1} 
                    AND [CarNameSet].[Name] = {2}", mark.MarkGroupId, mark.Name, mark.CarName).ToList();

                markList.AddRange(markIdTmpList);
            }
        }

        /// <summary>
        /// Постраничное получение
        /// </summary>
        /// <param name="isMain">Главная ли инспекция?</param>
        /// <param name="CentralizedMarkReference">Централирован ли справочник марок?</param>
        /// <param name="isRegister">Является ли запрос на получение списка для регистрации изделия? (Нужны доп. поля)</param>
        public List<MarkView> GetWithPaging(MarkGroup markGroup, CarName carName, bool onlyActive, bool isMain, bool CentralizedMarkReference, bool isRegister,
            long? Inspectorate_Id, int start, int limit, string sort, out int count, string search = "", string factorySearch = "")
        {
            try
            {
                Inspectorate inspectorate = null;
                if (Inspectorate_Id.HasValue)
                {
                    // The inspection is loaded so GetMarkQuery can test it for null and read its
                    // Id.
                    inspectorate = new InspectorateDAO(_unitOfWork).GetById(Inspectorate_Id.Value);
                }

                // The count runs first with isCount set, and count is assigned before any rows are
                // read.
                count = _unitOfWork.ExecuteQueryWithoutBuildQuery<int>(GetMarkQuery(markGroup, carName, onlyActive, isMain, CentralizedMarkReference, isRegister,
                    inspectorate, search, factorySearch, true)).Single();

                // When nothing matches, the second, paged query is skipped.
                if (count == 0)
                {
                    return new List<MarkView>();
                }

                // The same filter text is rebuilt without isCount and wrapped by GetPaging with
                // start, limit and sort.
                var records = _unitOfWork.ExecuteQueryWithoutBuildQuery<MarkView>(GetPaging(GetMarkQuery(markGroup, carName, onlyActive, isMain,
                    CentralizedMarkReference, isRegister, inspectorate, search, factorySearch), start, limit, sort)).ToList();

                return records;
            }
            catch (Exception e)
            {
                // Any failure, including in the count, is rethrown with errorMassage as its
                // message and the original as the inner exception.
                throw new Exception(this.errorMassage, e);
            }
        }

        /// <summary>
        /// markGroup must not be null, because its fields are read directly. search and
        /// factorySearch are inserted into the SQL as given, so each must be a complete clause
        /// fragment starting with a connector such as AND.
        /// </summary>
        protected string GetMarkQuery(MarkGroup markGroup, CarName carName, bool onlyActive, bool isMain, bool CentralizedMarkReference, bool isRegister,
            Inspectorate inspectorate, string search, string factorySearch, bool isCount = false)
        {
            var mgIds = markGroup.ChildMarkGroupString;

            // Registration screens need the extra product fields, which are appended to the column
            // list.
            var registerParams = isRegister ? ", Mass, MaxSpeed, Length, Width, Height, MoverType, IsActive, MarkGroup, EngineType, EngineCount, Country_Id"
                : string.Empty;

            // Uses the child group id list when there is one, otherwise the group's own Id. For
            // example, "3,4" yields MarkGroup_Id IN (3,4).
            var mgIdsString = !string.IsNullOrWhiteSpace(markGroup.ChildMarkGroupString) ? mgIds : markGroup.Id.ToString();

            // With isCount the select list is COUNT(*). In "{0} = 0 OR IsActive = 1", passing
            // false for onlyActive keeps inactive marks too.
            string query = @"SELECT " + (isCount ? "COUNT(*)" : "Id, Inspectorate_Id, InspectorateCode, CarName, Mark, IsOsagoRequired, Note, IsNotCheckUp, IsNot1KCH" + registerParams) +
                " FROM vwMark WHERE ({0} = 0 OR IsActive = 1) AND MarkGroup_Id IN (" + mgIdsString + ")";

            if (!string.IsNullOrWhiteSpace(search))
            {
                // The leading space is the only separator, so the fragment supplies its own AND or
                // OR.
                query += " " + search;
            }
            if (!string.IsNullOrWhiteSpace(factorySearch))
            {
                // factorySearch follows "WHERE 1 = 1 ", so it filters origin factories and must
                // begin with AND. Marks are kept if they link to any matching factory.
                query += " AND Id IN(SELECT Mark_Id FROM MarkOriginFactorySet WHERE OriginFactory_Id IN (SELECT Id FROM OriginFactorySet WHERE 1 = 1 " + factorySearch + "))";
            }
            if (carName != null)
            {
                query += " AND CarName_Id = {1}";
            }
            // A non-main inspection sees its own marks when the reference is separate, or
            // InspectorateCode 0 marks when it is centralized. A main inspection sees the given
            // inspection's marks, or code 0 marks when none is given.
            if (!isMain)
            {//если не "главная"
                if (!CentralizedMarkReference)
                {
                    query += " AND (Inspectorate_Id = {2})";
                }
                else
                {
                    query += " AND (InspectorateCode = 0)";
                }
            }
            else
            {//если "главная"
                if (inspectorate != null)
                { //и инспекция есть
                    query += " AND (Inspectorate_Id = {2})";
                }
                else
                {//если нет
                    query += " AND (InspectorateCode = 0)";
                }
            }

            // The array order must match {0} onlyActive, {1} car name Id and {2} inspection Id.
            // Absent values are passed as null longs.
            object[] paramObj = new object[3] { onlyActive, carName == null ? (long?)null : carName.Id, inspectorate == null ? (long?)null : inspectorate.Id };
            return _unitOfWork.BuildQueryString(query, paramObj);
        }
    }
}
