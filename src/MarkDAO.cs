/*
 * Reads and changes vehicle mark records. It uses Entity Framework queries through DbSet and
 * DbSetView with eager loads, and raw SQL through _unitOfWork.ExecuteQuery against the vwMark view
 * and the MarkSet/CarNameSet tables. Name lookups are limited either to one inspectorate id or,
 * when a region option marks the reference as centralized, to marks whose inspectorate Code is 0.
 * That option is read once per instance and then cached. The tree Get walks the mark-group
 * hierarchy, loads matching marks and folds them into MarkCheckedItem entries. Each entry carries
 * every mark id that shares a name, group and car name. The merge and deactivate methods change
 * tracked entities and call SaveChanges once at the end, so their changes are persisted together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Transactions;
using System.Text;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Core.Data.Domain.NSI.CarReferences;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using System.Data.SqlClient;
using System.Data.Entity;

namespace IS.DaldeNia.DAL.NSI
{
    /// <summary>
    /// Typed over Mark, with DbSet, DbSetView and _unitOfWork coming from the AbstractDAO base;
    /// every query here runs on the unit of work passed to the constructor.
    /// </summary>
    public class MarkDAO : AbstractDAO<global::IS.DaldeNia.Core.Data.Mark>
    {
        /// <summary>
        /// Null until IsCentrilized first runs; after that it holds the region option result for
        /// the lifetime of this DAO instance, so a change to the option is not seen by an instance
        /// that already read it.
        /// </summary>
        private bool? _isCentrilized = null;

        public MarkDAO(UnitOfWorkBase context)
            : base(context)
        {

        }

        #region helper

        /// <summary>
        /// Loads region option 12 through a new RegionOptionDAO on the same unit of work and treats
        /// a ValueData of exactly "1" as true; any other value gives false. Only the first call
        /// queries, later calls return the cached flag.
        /// </summary>
        private bool IsCentrilized()
        {
            if (!_isCentrilized.HasValue)
            {
                _isCentrilized = new RegionOptionDAO(_unitOfWork as UnitOfWork).Get(12).ValueData == "1";
            }
            return _isCentrilized.Value;
        }

        /// <summary>
        /// Fixed message prefix for errors about reading mark data, exposed to derived classes.
        /// </summary>
        protected string errorMassage
        {
            get
            {
                return "Ошибка получения данных по марке ТС:";
            }
        }

        #endregion

        ///<summary>
        /// Вид
        ///</summary>
        protected override IQueryable<Mark> DbSetView
        {
            get
            {
                // Base view used by most lookups below: every query built on DbSetView gets
                // CarName and MoverType loaded, and callers add deeper paths such as
                // CarName.MarkGroup themselves.
                return DbSet.Include(x => x.CarName)
                            .Include(x => x.MoverType);
            }
        }

        /// <summary>
        /// Возвращает марку с привязанными сущностями: Группа марки, Тип ТС, Тип двигателя
        /// </summary>
        /// <param name="id">Код марки</param>
        public override Mark GetById(long id)
        {
            // Single throws when no mark or more than one mark has this id. Unlike
            // GetByIdWithRequest, this also loads EngineType and does not explicitly include
            // AddMarkRequest.
            return DbSet.Include(x => x.CarName)
                        .Include(x => x.MoverType)
                        .Include(x => x.CarName.MarkGroup)
                        .Include(x => x.CarName.MarkGroup.CarType)
                        .Include(x => x.EngineType)
                        .Single(x => x.Id == id);
        }

        /// <summary>
        /// Возвращает марку ТС с привязанными сущностями: Группа марки, Тип ТС, Заявка на марку
        /// </summary>
        /// <param name="id">Код марки</param>
        public Mark GetByIdWithRequest(long id)
        {
            // Loads AddMarkRequest eagerly so DeactivateAndCommit can read the request and clear
            // the link from both sides before saving.
            return DbSet.Include(x => x.CarName)
                        .Include(x => x.MoverType)
                        .Include(x => x.CarName.MarkGroup)
                        .Include(x => x.CarName.MarkGroup.CarType)
                        .Include(x => x.AddMarkRequest)
                        .Single(x => x.Id == id);
        }

        /// <summary>
        /// Runs one GetForConcat query per id and keeps the input order. An id with no row adds a
        /// null entry, a repeated id adds a repeated entry, and an empty list returns an empty list
        /// without querying.
        /// </summary>
        public List<MarkView> GetByIds(List<long> ids)
        {
            List<MarkView> markViewList = new List<MarkView>();
            foreach (long id in ids)
            {
                markViewList.Add(GetForConcat(id));
            }
            return markViewList;
        }

        /// <summary>
        /// Needs both an exact name and the inspectorate id to match; returns null when nothing
        /// matches, and the first row otherwise.
        /// </summary>
        public Mark GetByMarkName(string mName,long inspectorateId)
        {
            return DbSet.Include(x => x.CarName)
                      .Include(x => x.MoverType)
                      .Include(x => x.CarName.MarkGroup)
                      .Include(x => x.CarName.MarkGroup.CarType)
                      .FirstOrDefault(x => x.Name == mName && x.Inspectorate_Id == inspectorateId);
        }
        public List<Mark> Get(OriginFactory originFactory)
        {
            // A mark qualifies when any of its MarkOriginFactory link rows points to a factory
            // with the same Id; only the Id of the passed factory is used.
            return DbSetView.Include(x => x.CarName.MarkGroup)
                .Where(x => x.MarkOriginFactory.Any(y => y.OriginFactory.Id == originFactory.Id)).ToList();
        }

        /// <summary>
        /// Возвращает марку по Id
        /// </summary>
        /// <param name="MarkId">Код марки</param>
        public MarkView Get(long MarkId)
        {
            // {0} is a parameter placeholder filled from MarkId by ExecuteQuery. SingleOrDefault
            // gives null for no row and throws if the view returns several rows for the id.
            return _unitOfWork.ExecuteQuery<MarkView>("SELECT * FROM vwMark WHERE Id={0}", MarkId).SingleOrDefault();
        }

        public MarkView GetForConcat(long MarkId)
        {
            // Same row as Get(long) plus CountCars, the number of CarSet rows whose Mark_Id is
            // this mark, computed by a correlated subquery.
            return _unitOfWork.ExecuteQuery<MarkView>("SELECT vw.*, (Select count(id) From CarSet cs where cs.Mark_Id=vw.Id) as CountCars FROM vwMark vw WHERE vw.Id={0}", MarkId).SingleOrDefault();
        }

        /// <summary>
        /// Возвращает представления марок из указанной группы
        /// </summary>
        /// <param name="markGroup">Группа марок</param>
        /// <param name="onlyActive">Только активные</param>
        /// <param name="isMain">isMain false-Нужны все справочники, true-только заданного справочника</param>
        /// <param name="CentralizedMarkReference"> Флаг определяет, что центр ведет единый справочник марок на все региона false - нет, true - да. Если значение true, то фильтруем только по официальному центру в марках</param>
        /// <param name="isRegister">isRegister True-Справочник из реестра, False-Список марок при создании заявок на марку</param>
        public List<MarkView> Get(MarkGroup markGroup, CarName carName, Inspectorate inspectorate, bool onlyActive, bool isMain,
                                  bool CentralizedMarkReference, bool isRegister)
        {
            // The group is required, because its ChildMarkGroupString and Id are read right after.
            Trace.Assert(markGroup != null, "Группа марок не может быть null.");

            var query = string.Empty;
            var childString = markGroup.ChildMarkGroupString;

            // The register screen needs the extra columns (mass, speed, size, mover type,
            // activity, group); otherwise the column list ends at IsNot1KCH.
            var mass = isRegister
                ?
                ", Mass, MaxSpeed, Length, Width, Height, MoverType, IsActive, MarkGroup"
                : string.Empty;

            // The IN list is the group's child-group string when it is not blank, else just the
            // group's own id. For example, group 7 with an empty child string gives "MarkGroup_Id
            // IN (7)". The text is spliced into the SQL, so it must be a comma-separated list of
            // numbers.
            var id = string.IsNullOrWhiteSpace(markGroup.ChildMarkGroupString)
                         ? markGroup.Id.ToString()
                         : childString;

            // Placeholders: {0} is onlyActive, {1} the car name id and {2} the inspectorate id.
            // When onlyActive is false, "{0} = 0" is true and inactive marks also pass. The string
            // ends in " AND ", so each branch below must append exactly one condition.
            query = "SELECT Id, Inspectorate_Id, InspectorateCode, CarName, Mark, IsOsagoRequired, Note, IsNot1KCH "
                    + mass +
                    " FROM vwMark WHERE ({0} = 0 OR IsActive = 1)" +
                    "AND MarkGroup_Id IN (" + id + ") " + " AND ";
            if (carName != null)
            {
                // Adding the car name filter is optional; when carName is null, the {1} argument
                // is still passed but unused.
                query += "CarName_Id = {1} AND ";
            }

            //Если не основная марка
            if (!isMain)
            {
                //если не центральная марка - получение марок по Id инспекции
                if (!CentralizedMarkReference)
                {
                    // Not the main reference and not centralized: only marks of the given
                    // inspectorate id.
                    query += "(Inspectorate_Id = {2})";
                }
                //если центральная - получение марок по кодам инспекции
                else
                {
                    // Not the main reference but centralized: only marks of code-0 inspectorates,
                    // and the inspectorate argument is ignored.
                    query += "(InspectorateCode = 0)";
                }
            }
            //Если основная марка
            else
            {
                //если инспекция была определена - получение марок по Id инспекции
                if (inspectorate != null)
                {
                    // Main reference with a known inspectorate: filter by its id, the same as the
                    // non-centralized case.
                    query += "(Inspectorate_Id = {2})";
                }
                //если инспекция не была определена - получение марок по кодам инспекции(id центра)
                else
                {
                    // Main reference without an inspectorate: fall back to code-0 inspectorates.
                    query += "(InspectorateCode = 0)";
                }
            }
            // All three values are always passed in placeholder order. Example: onlyActive true,
            // no car name, inspectorate 5 and isMain true give "... AND (Inspectorate_Id = {2})"
            // with {0}=true and {2}=5.
            return _unitOfWork.ExecuteQuery<MarkView>(query, onlyActive, (carName != null ? carName.Id : (long?)null),
                                                      (inspectorate != null ? inspectorate.Id : (long?)null))
                              .ToList();
        }

        /// <summary>
        /// Возвращает список групп моделей отмеченных пользователем
        /// </summary>
        /// <param name="inspectorate_Id"> Id инспекции в которой происходит операция с марками</param>
        /// <param name="mainInspectorate_Id">Id основной инспекции где формируется запрос</param>
        public List<MarkCheckedItem> Get(MarkGroupTreeNode markGroup, List<MarkGroupTreeNode> markGroupList, ref List<long> checkedList, long? inspectorate_Id, bool isCentralDictionary = false, long? mainInspectorate_Id = null)
        {
            //Mark-ы принадлежащие выбранной группе (включая дочерние группы)
            var markList = new List<MarkListItem>();

            //находим дочерние группы
            switch (markGroup.Type)
            {
                //выбранная группа - группа марок
                case MarkGroupType.MarkGroup:
                    {
                        //список дочерних групп марок
                        var sb = new StringBuilder();
                        // Collects the ids of the nodes TreeWalker.Walk yields from the selected
                        // node. The walk follows children whose ParentId is the node's Id and
                        // whose type is MarkGroup, so model nodes are not walked.
                        foreach (var child in TreeWalker.Walk(markGroup, x => markGroupList.Where(y => y.ParentId == x.Id && y.Type == MarkGroupType.MarkGroup)))
                        {
                            // Every id is followed by a comma, for example "3,8,", and the last
                            // comma is removed below. If nothing is yielded, sb stays empty and
                            // markList stays empty.
                            sb.Append(child.Id + ",");
                        }
                        //если есть дочерние группы - получаем список его марок
                        if (sb.Length > 0)
                        {
                            //удаляем последнюю ','
                            sb.Remove(sb.Length - 1, 1);
                            // Получаем список учреждений и инспекций из все дочерних групп марок 
                            string childGroupIds = sb.ToString();
                            List<MarkListItem> query = new List<MarkListItem>();
                            // With an inspectorate, the SQL filter is the set of distinct
                            // inspectorate ids of all nodes in markGroupList, not inspectorate_Id
                            // alone.
                            if (inspectorate_Id.HasValue)
                            {
                                List<long?> listInspectorate = markGroupList.Select(x => x.Inspectorate_Id).Distinct().ToList();
                                string sqlIn = string.Empty;
                                // Builds "a, b, c" from the non-null ids. If there are none, the
                                // SQL gets "IN(NULL)", which matches no row.
                                foreach (var item in listInspectorate)
                                {
                                    if (item != null)
                                    {


                                        if (string.IsNullOrEmpty(sqlIn))
                                        {
                                            sqlIn += item;
                                        }
                                        else
                                        {
                                            sqlIn += ", " + item;
                                        }
                                    }
                                }
                                // The WHERE clause on Extent3.MarkGroup_Id keeps only marks whose
                                // car name row exists and belongs to one of the collected groups.
                                query = _unitOfWork.ExecuteQuery<MarkListItem>(@"
                        SELECT
                    	    [Extent1].[Id] AS [Id], 
                    	    [Extent1].[Name] AS [Name], 
                    	    [Extent3].[MarkGroup_Id] AS [MarkGroup_Id], 
                    	    [Extent3].[Name] AS [CarName]
                    	FROM [dbo].[MarkSet] AS [Extent1]
                        LEFT OUTER JOIN [dbo].[CarNameSet] AS [Extent3] ON [Extent1].[CarName_Id] = [Extent3].[Id]
                        WHERE [Extent3].[MarkGroup_Id] IN(" + childGroupIds + @")
                            AND [Extent1].[Inspectorate_Id] IN(" + (string.IsNullOrEmpty(sqlIn) ? "NULL" : sqlIn) + ")", inspectorate_Id, mainInspectorate_Id, isCentralDictionary).ToList();

                            }
                            else
                            {
                                // This branch runs only when inspectorate_Id is null, so "{0} IS
                                // NULL" is true and every mark in the collected groups is
                                // returned.
                                query = _unitOfWork.ExecuteQuery<MarkListItem>(
                                    @"
                        SELECT
                    	    [Extent1].[Id] AS [Id], 
                    	    [Extent1].[Name] AS [Name], 
                    	    [Extent3].[MarkGroup_Id] AS [MarkGroup_Id], 
                    	    [Extent3].[Name] AS [CarName]
                    	FROM [dbo].[MarkSet] AS [Extent1]
                        LEFT OUTER JOIN [dbo].[CarNameSet] AS [Extent3] ON [Extent1].[CarName_Id] = [Extent3].[Id]
                        WHERE [Extent3].[MarkGroup_Id] IN(" + childGroupIds + @")
                        AND ({0} IS NULL
                            OR ({2} = 1 AND {1} IS NOT NULL AND ([Extent1].[Inspectorate_Id] = {0} OR [Extent1].[Inspectorate_Id] = {1}))
                            OR [Extent1].[Inspectorate_Id] = {0})",
                                    inspectorate_Id, mainInspectorate_Id, isCentralDictionary).ToList();
                            }
                            // Соединяем список типа Mark c Id и Name и выводим весь список названий MarkGroup для выбранной группы
                            markList = query.OrderBy(x => x.Name).ThenBy(x => x.CarName).ThenBy(x => x.MarkGroup_Id).ToList();
                        }
                        // Any other type falls through to the exception below.
                        break;
                    }
                //выбранная группа - модель
                case MarkGroupType.Model:
                    {
                        // Выводит весь список названий MarkGroup для открытой группы 
                        markList = DbSet.Where(x => x.CarName.Name == markGroup.Name && x.CarName.MarkGroup.Id == markGroup.ParentId && (inspectorate_Id == null || (isCentralDictionary == true && mainInspectorate_Id != null && (x.Inspectorate_Id == inspectorate_Id || x.Inspectorate_Id == mainInspectorate_Id)) || x.Inspectorate_Id == inspectorate_Id))
                         .Select(x => new MarkListItem { Id = x.Id, Name = x.Name, MarkGroup_Id = x.CarName.MarkGroup.Id, CarName = x.CarName.Name })
                         .OrderBy(x => x.Name).ThenBy(x => x.CarName).ThenBy(x => x.MarkGroup_Id)
                         .ToList();
                        // For a model node, the marks taken are those whose car name equals the
                        // node's name within the parent group. A null inspectorate returns all of
                        // them. A central dictionary with a main inspectorate accepts either id.
                        // Otherwise the mark's inspectorate must equal inspectorate_Id.
                        break;
                    }
                default:
                    {
                        // Only MarkGroup and Model nodes are handled; any other type throws before
                        // a query is run.
                        throw new NotSupportedException("Неподдерживаемый тип MarkGroupType.");
                    }
            }

            //находим марки в дочерних группах
            List<MarkCheckedItem> markNodeList = markList.Select(x => new { x.Name, x.MarkGroup_Id, x.CarName }).Distinct().Select(x => new MarkCheckedItem { Id = x.MarkGroup_Id, Name = x.Name, CarName = x.CarName }).OrderBy(x => x.Name).ToList();
            //находим mark_id-ы для каждой марки принадлежащей дочерней группе
            foreach (var md in markNodeList.Select(x => new { x.CarName, x.Id }).Distinct())
            {
                // Each MarkCheckedItem holds the group id in Id, not a mark id, after the
                // name/group/car name duplicates are removed. For example, marks 10 and 11 both
                // named "X" under group 4 and car name "C" become one item with Id 4.
                List<MarkCheckedItem> markCodesNeedList = markNodeList.Where(x => x.Id == md.Id && x.CarName == md.CarName).ToList();
                List<MarkListItem> markCode = markList.Where(x => x.MarkGroup_Id == md.Id && x.CarName == md.CarName).ToList();
                foreach (var mark in markCodesNeedList)
                {
                    // IdList gets the ids of every mark that shares the item's name, group and car
                    // name, so the example item gets [10, 11].
                    mark.IdList = markCode.Where(y => y.Name == mark.Name).Select(z => z.Id).ToList();
                }
            }
            //выставим признак отмеченности
            foreach (var mark in markNodeList)
            {
                // Every item gets the same checkedList instance; the ref parameter itself is never
                // reassigned here.
                mark.CheckedList = checkedList;
            }
            // Returned ordered by mark name.
            return markNodeList;

        }
        /// <summary>
        /// Определяет, есть ли Марка с указанным именем.
        /// </summary>
        /// <param name="name">Имя марки.</param>
        public Mark HasMarkByName(string name)
        {
            // Despite its name, this returns the first mark with that name from any inspectorate,
            // or null, not a boolean.
            return DbSetView.FirstOrDefault(x => x.Name == name);
        }

        public Mark GetMarkByNameAndInspectorate(string name, long inspId)
        {
            // In centralized mode inspId is ignored and only marks of code-0 inspectorates are
            // searched.
            if (IsCentrilized())
            {
                return DbSetView.FirstOrDefault(x => x.Name == name && x.Inspectorate.Code == 0);
            }
            else
            {
                return DbSetView.FirstOrDefault(x => x.Name == name && x.Inspectorate_Id == inspId);
            }
        }

        public Mark GetMarkByNameAndInspectorateCode(string name, int inspectorateCode)
        {
            // Does not check the centralized flag and matches only active marks of inspectorates
            // with the given code.
            return DbSetView.FirstOrDefault(x => x.Name == name && x.Inspectorate.Code == inspectorateCode && x.IsActive);
        }

        /// <summary>
        /// Same choice between code 0 and the inspectorate id as GetMarkByNameAndInspectorate, but
        /// only active marks match.
        /// </summary>
        public Mark GetActiveMarkByNameAndInspectorate(string name, long inspId)
        {
            if (IsCentrilized())
            {
                return DbSetView.FirstOrDefault(x => x.Name == name && x.Inspectorate.Code == 0 && x.IsActive);
            }
            else
            {
                return DbSetView.FirstOrDefault(x => x.Name == name && x.Inspectorate_Id == inspId && x.IsActive);
            }
        }

        /// <summary>
        /// The mirror of the active lookup: only deactivated marks match, for example so a
        /// deactivated mark can be found again.
        /// </summary>
        public Mark GetDeactivatedMarkByNameAndInspectorate(string name, long inspId)
        {
            if(IsCentrilized())
            {
                return DbSetView.FirstOrDefault(x => x.Name == name && x.Inspectorate.Code == 0 && !x.IsActive);
            }
            else
            {
                return DbSetView.FirstOrDefault(x => x.Name == name && x.Inspectorate_Id == inspId && !x.IsActive);
            }
        }

        public string GetNameByMark(long mark_Id)
        {
            // Returns the name of the linked CarName, not the mark's own name; Single throws if
            // the id is missing.
            return DbSet.Include(x => x.CarName).Single(x => x.Id == mark_Id).CarName.Name;
        }

        public List<Mark> GetAll(int codeRegion, int codeInspectorate)
        {
            // Both the region code and the inspectorate code of the mark's inspectorate must
            // match.
            return DbSetView.Where(x => x.Inspectorate.RegionCode == codeRegion && x.Inspectorate.Code == codeInspectorate).ToList();
        }

        public List<string> GetDistinct()
        {
            // Mark names across all inspectorates and activity states, with duplicates removed and
            // sorted by name.
            return
                DbSet.Select(x => x.Name)
                     .Distinct()
                     .OrderBy(x => x)
                     .ToList();
        }

        /// <summary>
        /// Deactivates a mark instead of deleting it. Any failure, including an unknown id in
        /// GetByIdWithRequest, is rethrown as ApplicationException with the original as the inner
        /// exception.
        /// </summary>
        public void DeactivateAndCommit(long id)
        {
            try
            {
                Mark mark = GetByIdWithRequest(id);
                if (mark.AddMarkRequest != null)
                {
                    //Запись для истории
                    AddMarkRequestStatusDAO addMarkRequestStatusDAO = new AddMarkRequestStatusDAO(_unitOfWork);
                    // The history row gets status type 2, the current inspector and local time,
                    // and is linked to the request the mark came from.
                    addMarkRequestStatusDAO.Add(new AddMarkRequestStatus
                    {
                        AddDate = DateTime.Now,
                        Note = "Марка была удалена",
                        AddMarkRequestStatusType_Id = 2,
                        Inspector_Id = Platform.DAL.Common.Current.Inspector.Id,
                        AddMarkRequest_Id = mark.AddMarkRequest.Id
                    });
                    // The link is cleared from both sides, so the request no longer points to the
                    // mark and the mark no longer points to the request.
                    mark.AddMarkRequest.Mark = null; //убираем ссылку на марку
                    mark.AddMarkRequest = null; //убираем ссылку на заявку
                }
                //Устанавливаем флаг неактивности
                mark.IsActive = false; 
                // One SaveChanges persists the history row, the unlinking and the inactive flag
                // together.
                _unitOfWork.SaveChanges();
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Невозможно удалить запись. Вероятно, запись используется другими таблицами.", ex);
            }
        }

        /// <summary>
        /// Объединяет марки
        /// </summary>
        /// <param name="ids">Список идентификаторов марок, которые должны быть объединены</param>
        /// <param name="mainId">Идентификатор главной марки</param>
        public void ConcatMarks(List<long> ids, long mainId)
        {
            // A mark created from a request can be neither the main mark nor a merged one; the
            // check throws before anything changes.
            Mark main = GetById(mainId);

            if (main.AddMarkRequest != null)
            {
                throw new Exception(main.Name + " создана по заявке. Запрещено объединять марки созданные по заявкам.");
            }

            foreach (long id in ids)
            {
                // mainId may appear in ids; it is skipped so the main mark is not moved onto
                // itself or deactivated.
                if (id != mainId)
                {

                    Mark slave = GetById(id);
                    if (slave.AddMarkRequest != null)
                    {
                        throw new Exception(slave.Name + " создана по заявке. Запрещено объединять марки созданные по заявкам");
                    }

                    #region Обработка моделей
                    // Engine model links of the merged mark, loaded so they can be moved to the
                    // main mark.
                    List<MarkEngineModel> markEngineModels = _unitOfWork.DbSet<MarkEngineModel>().Where(x => x.Mark_Id == id).ToList();
                    #endregion

                    #region Обработка заводов-изготовителей
                    // Origin factory links of the merged mark, loaded for the same move.
                    List<MarkOriginFactory> markOriginFactory = _unitOfWork.DbSet<MarkOriginFactory>().Where(x => x.Mark_Id == id).ToList();
                    #endregion

                    foreach (var engineModel in markEngineModels)
                    {
                        engineModel.Mark_Id = mainId;
                    }

                    foreach (var originFactory in markOriginFactory)
                    {
                        originFactory.Mark_Id = mainId;
                    }

                    // Cars of the merged mark are moved to the main mark too, so none still point
                    // to the deactivated mark.
                    foreach (Car car in _unitOfWork.DbSet<Car>().Where(x => x.Mark_Id == id).ToList())
                    {
                        car.Mark_Id = mainId;
                    }
                    // The merged mark is deactivated, not deleted, and its rows now belong to
                    // mainId.
                    slave.IsActive = false;
                }
            }
            // Saved once all marks are merged, so a refused mark leaves nothing half merged.
            _unitOfWork.SaveChanges();
        }

        public static string GetPaging(string s, int start, int limit, string sort)
        {
            // Wraps query s in ROW_NUMBER ordered by sort and then Id, and returns rows start+1 to
            // start+limit. For example, start 20 and limit 10 give rows 21–30. sort is inserted as
            // SQL text and must name columns of s.
            return string.Format("select * from (select row_number() over(order by " + sort + ", Id) as _pagenumber, t.* from ({0}) t) q where _pagenumber between {1} and {2} order by " + sort, s, start + 1, start + limit, sort);
        }

        public List<Mark> GetMarksByIds(List<long?> ids)
        {
            try
            {
                // A null or empty list returns an empty list without querying; otherwise Contains
                // becomes an IN filter on the mark ids.
                if (ids != null && ids.Count > 0)
                {
                    return DbSetView.Where(x => ids.Contains(x.Id)).ToList();
                }
                else
                {
                    return new List<Mark>();
                }
            }
            catch (Exception ex)
            {
                // Any query error is wrapped with the method name as the message and the original
                // as the inner exception.
                throw new Exception("Ошибка в методе GetMarksByIds", ex);
            }
        }

        /// <summary>
        /// Row shape for the tree Get. It is filled both by the raw SQL column aliases Id, Name,
        /// MarkGroup_Id and CarName and by the LINQ projection in the model case.
        /// </summary>
        protected class MarkListItem
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public string CarName { get; set; }
            public long MarkGroup_Id { get; set; }

            public int? CodeInspectorate { get; set; }
        }
    }

}
