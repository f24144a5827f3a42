/*
 * Keeps an in-memory copy of all MarkGroup rows, sorted by GroupPosition, in a static list that
 * loads on first use and is swapped whole by RefreshStaticList. Hierarchy questions (trailer test,
 * first-level ancestor, leaf test) are answered by walking ParentMarkGroup_Id links in that copy.
 * GetMarkGroupTree builds a flat node list with one node per cached group plus one per active
 * CarName under each leaf group, filtered by inspectorate either in memory or, for universal
 * search, through GetMarkGroupTreeInspectorate and a database function.
 * GetOrderByLevelMarkGroupTree then recursively renders that flat list as nested li/ul markup with
 * click bindings.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Core.Data.Domain.NSI.CarReferences;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.DAL.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Net;

namespace IS.DaldeNia.DAL.NSI
{
    public class MarkGroupDAO : AbstractDAO<MarkGroup>
    {
        /// <summary>
        /// Shared by every instance in the process, and null until the first read of staticList or
        /// a call to RefreshStaticList.
        /// </summary>
        static List<MarkGroup> _staticList;

        /// <summary>
        /// Получить список статических данных
        /// </summary>
        public static List<MarkGroup> staticList
        {
            get
            {
                // The first reader triggers the database load, and later readers get the same list
                // object until RefreshStaticList replaces it.
                if (_staticList == null)
                {
                    // обновить список
                    RefreshStaticList();
                }

                return _staticList;
            }
        }

        /// <summary>
        /// Обновить список
        /// </summary>
        public static void RefreshStaticList()
        {
            using (var unitOfWork = new UnitOfWork(false))
            {
                // The cache holds entities loaded by a unit of work that is disposed right away.
                // Only the two included navigations are loaded, and the list stays sorted by
                // GroupPosition for every consumer. It replaces the cache only once complete.
                var list = unitOfWork.DbSet<MarkGroup>()
                    .Include(x => x.ParentMarkGroup)
                    .Include(x => x.ChildMarkGroup)
                    .OrderBy(x => x.GroupPosition)
                    .ToList();


                //загрузка дочерних групп в поле ChildMarkGroupString
                foreach (var parent in list)
                {
                    // Groups without direct children are skipped, so their ChildMarkGroupString
                    // keeps its loaded value, which IsLastMarkGroup relies on being blank.
                    if (parent.ChildMarkGroup.Count > 0)
                    {
                        // Each node that TreeWalker.Walk yields from this group is appended as a
                        // quoted id, with a comma only once the string is non-null; ids 5 then 7
                        // give "'5','7'" when it starts null.
                        foreach (var node in TreeWalker.Walk(parent, x => x.ChildMarkGroup))
                        {
                            //формирование строки id дочерних элементов через запятую
                            parent.ChildMarkGroupString += (parent.ChildMarkGroupString != null ? "," : string.Empty) + string.Format("'{0}'", node.Id);
                        }
                    }
                }
                // Assigning only after every string is built means readers of staticList never see
                // a half-filled list.
                _staticList = list;
            }
        }

        /// <summary>
        /// Returns true when the ancestor chain reaches MarkGroupConsts.Main and the group just
        /// below Main on that chain is MarkGroupConsts.Trailer. Trace: for group X whose parent is
        /// Trailer and Trailer's parent is Main, the loop ends with markGroup = Trailer, so the
        /// result is true. A group whose own parent is Main gives true only if it is Trailer
        /// itself.
        /// </summary>
        public bool IsTrailer(long markGroupId)
        {
            // Throws if the id is not cached, since GetFromStaticList uses Single.
            var markGroup = GetFromStaticList(markGroupId);

            // Если нет корневого элемента, то это не прицеп
            if (!markGroup.ParentMarkGroup_Id.HasValue)
            {
                return false;
            }

            var rootMarkGroup = GetFromStaticList(markGroup.ParentMarkGroup_Id.Value);
            int loopProtector = 0;
            // markGroup always trails one step behind rootMarkGroup, so on exit it is Main's
            // direct child on the path.
            while (rootMarkGroup.Id != MarkGroupConsts.Main)
            {
                loopProtector++;
                // More than ten climbs without reaching Main give false, which also ends the walk
                // if parent links form a cycle.
                if (loopProtector > 10)
                {
                    return false;
                }
                markGroup = rootMarkGroup;
                if (!markGroup.ParentMarkGroup_Id.HasValue)
                {
                    return false;
                }
                rootMarkGroup = GetFromStaticList(markGroup.ParentMarkGroup_Id.Value);
            }

            return markGroup.Id == MarkGroupConsts.Trailer;
        }

        /// <param name="context">Контекст транзакции</param>
        public MarkGroupDAO(UnitOfWorkBase context) : base(context)
        {
        }

        /// <summary>
        /// Single throws when the id is absent from the cache or appears in it more than once.
        /// </summary>
        public static MarkGroup GetFromStaticList(long id)
        {
            return staticList.Single(x => x.Id == id);
        }

        /// <summary>
        /// True when ChildMarkGroupString is null or blank, which after RefreshStaticList holds for
        /// groups with no ChildMarkGroup entries. An unknown id makes SingleOrDefault return null,
        /// and the property access then throws.
        /// </summary>
        public static bool IsLastMarkGroup(long id)
        {
            return string.IsNullOrWhiteSpace(staticList.SingleOrDefault(x => x.Id == id).ChildMarkGroupString);
        }

        /// <summary>
        /// Получить неотредактированный список (отсортированный в указанном порядке)
        /// </summary>
        public override List<MarkGroup> GetAll()
        {
            // Reads through DbSetView on every call rather than using the static cache, so it
            // reflects current data.
            return DbSetView.OrderBy(x => x.GroupPosition).ToList();
        }

        /// <summary>
        /// Получить список из:
        /// ==================
        /// Тягач
        /// Дорожно-строительная машина
        /// Сельскохозяйственная техника
        /// Прицеп
        /// Прочие группы
        /// </summary>
        public static List<MarkGroup> GetMarkGroupShortList()
        {
            // Picks the five fixed ids from the cache and orders them by Name, not GroupPosition.
            // The returned list holds the cached objects themselves.
            var list = staticList.Where(x => x.Id == MarkGroupConsts.Tractor ||
                x.Id == MarkGroupConsts.RoadBuilding ||
                x.Id == MarkGroupConsts.Agricultural ||
                x.Id == MarkGroupConsts.Trailer || 
                x.Id == MarkGroupConsts.Other)
               .OrderBy(x => x.Name);

            return list.ToList();
        }

        /// <summary>
        /// Получить 1-ый уровень групп
        /// </summary>
        public static long? GetLevel1MarkGroup(long? id)
        {
            // A null or unknown id matches no group, so Single throws.
            var markGroup = staticList.Single(x => x.Id == id);

            //корень не должен быть больше 10
            var loopProtector = 10;

            // Climbs at most ten parent links. A group three levels below Tractor returns
            // Tractor's id when i = 3; ten climbs without a match return null.
            for (int i = 0; i < loopProtector; i++)
            {
                if (markGroup.Id == MarkGroupConsts.Tractor ||
                markGroup.Id == MarkGroupConsts.RoadBuilding ||
                markGroup.Id == MarkGroupConsts.Agricultural ||
                markGroup.Id == MarkGroupConsts.Trailer ||
                markGroup.Id == MarkGroupConsts.Other)
                {
                    return markGroup.Id;
                }

                // A group with no parent, reached before any of the five ids, has a null parent id
                // that matches nothing, so Single throws.
                markGroup = staticList.Single(x => x.Id == markGroup.ParentMarkGroup_Id);
            }

            return null;
        }

        /// <summary>
        /// The hierarchy lives only in ParentId: group nodes come first in cache order, then
        /// CarName nodes parented to their leaf group. Group and CarName ids share the Id field, so
        /// nodes are told apart by Type.
        /// </summary>
        public List<MarkGroupTreeNode> GetMarkGroupTree(long? inspectorate_Id, bool isCentralDictionary = false, long? mainInspectorate_Id = null, bool UniversalSearch = false)
        {
            var res = new List<MarkGroupTreeNode>();

            // Loads every CarName together with its MarkGroup on each call; all filtering below
            // happens in memory.
            var listCarName = _unitOfWork.DbSet<CarName>().Include(x => x.MarkGroup).ToList();

            foreach (var markGroup in staticList)
            {
                res.Add(new MarkGroupTreeNode
                {
                    Id = markGroup.Id,
                    ParentId = markGroup.ParentMarkGroup_Id,
                    Type = MarkGroupType.MarkGroup,
                    Name = markGroup.Name,
                    ChildMarkGroupString = markGroup.ChildMarkGroupString
                });
            }

            //замена метода получения данных из представления
            if (inspectorate_Id.HasValue && UniversalSearch)
            {
                // The database-function path appends car-name nodes into res in place, so its
                // return value is not needed here.
                GetMarkGroupTreeInspectorate(listCarName, inspectorate_Id, res);
            }
            else
            {
                foreach (var markGroup in staticList.Where(x => x.IsLeaf))
                {
                    // With no inspectorate, every active name is kept. Otherwise a name must
                    // belong to inspectorate_Id, or, for the central dictionary with
                    // mainInspectorate_Id set, to either of the two inspectorates.
                    var listCarNameT = listCarName.Where(cn => cn.MarkGroup.Id == markGroup.Id
                        && (!inspectorate_Id.HasValue
                            || (isCentralDictionary && mainInspectorate_Id.HasValue && (cn.Inspectorate_Id == inspectorate_Id || cn.Inspectorate_Id == mainInspectorate_Id))
                            || cn.Inspectorate_Id == inspectorate_Id)
                        && cn.IsActive).ToList();
                    var listCarNameTData = new List<CarName>();
                    foreach (var c in listCarNameT)
                    {
                        // Keeps the first CarName for each MarkGroup_Id and Name pair, so a name
                        // shared by two inspectorates appears once.
                        if (listCarNameTData.FirstOrDefault(x => x.MarkGroup_Id == c.MarkGroup_Id && x.Name == c.Name) == null)
                        {
                            listCarNameTData.Add(c);
                        }

                    }

                    //вставляется 'Название' у определенной группы для формирования отображения в строке
                    if (listCarNameTData.Count > 0 && listCarNameTData.First().Name == "ТЕСТ")
                    {
                        var resT = res.Single(x => x.Id == markGroup.Id);
                        resT.IsHasCarName = true;
                    }

                    foreach (var carName in listCarNameTData.Select(x => new { x.Id, x.MarkGroup, x.Name }).OrderBy(x => x.Name).Distinct())
                    {
                        res.Add(new MarkGroupTreeNode
                        {
                            Id = carName.Id,
                            ParentId = carName.MarkGroup.Id,
                            Type = MarkGroupType.CarName,
                            Name = carName.Name
                        });
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Mutates and returns the list passed in. Rows come from fnGetCar, called with
        /// inspectorate_Id and the current time and restricted to that inspectorate.
        /// </summary>
        public List<MarkGroupTreeNode> GetMarkGroupTreeInspectorate(List<CarName> listCarName, long? inspectorate_Id, List<MarkGroupTreeNode> list)
        {
            var listCarNameView = new List<CarNameView>();
            foreach (var carName in _unitOfWork.ExecuteQuery<CarNameView>("SELECT distinct(CarName) as Name, MarkGroup_Id, CarName_Id as Id, Mark_Id, IsActive, Inspectorate_Id FROM fnGetCar({0}, {1}, DEFAULT, DEFAULT) WHERE Inspectorate_Id = {0}", inspectorate_Id, DateTime.Now).ToList())
            {
                // Rows with no loaded CarName of the same id are dropped. For matches, every field
                // except Mark_Id is copied from the entity, and Mark_Id comes from the query row.
                if (listCarName.Where(x => x.Id == carName.Id).FirstOrDefault() != null)
                {
                    var c = new CarNameView();
                    var cN = listCarName.Where(x => x.Id == carName.Id).FirstOrDefault();
                    c.Id = cN.Id;
                    c.Inspectorate = cN.Inspectorate;
                    c.Inspectorate_Id = cN.Inspectorate_Id;
                    c.IsActive = cN.IsActive;
                    c.MarkGroup = cN.MarkGroup;
                    c.MarkGroup_Id = cN.MarkGroup_Id;
                    c.Name = cN.Name;
                    c.Mark_Id = carName.Mark_Id;
                    listCarNameView.Add(c);
                }
            }

            foreach (var markGroup in staticList.Where(x => x.IsLeaf))
            {
                var listCarNameT = listCarNameView.Where(cn => (cn.MarkGroup.Id == markGroup.Id && cn.IsActive)).ToList();
                var listCarNameTData = new List<CarNameView>();
                foreach (var c in listCarNameT)
                {
                    // Id is part of the duplicate test here, so two records with the same name in
                    // one group both stay, unlike in GetMarkGroupTree.
                    if (listCarNameTData.FirstOrDefault(x => x.MarkGroup_Id == c.MarkGroup_Id && x.Name == c.Name && x.Id == c.Id) == null)
                    {
                        listCarNameTData.Add(c);
                    }
                }

                //вставляется 'Название' у определенной группы для формирования отображения в строке
                if (listCarNameTData.Count > 0 && listCarNameTData.First().Name == "ТЕСТ")
                {
                    // Single throws unless exactly one node in list has this group's id.
                    var resT = list.Single(x => x.Id == markGroup.Id);
                    resT.IsHasCarName = true;
                }

                // These nodes also carry Inspectorate_Id and MarkId, which the other path leaves
                // unset.
                foreach (var carName in listCarNameTData.Select(x => new { x.Id, x.MarkGroup, x.Name, x.Inspectorate_Id, x.Mark_Id }).OrderBy(x => x.Name).Distinct())
                {
                    list.Add(new MarkGroupTreeNode
                    {
                        Id = carName.Id,
                        ParentId = carName.MarkGroup.Id,
                        Type = MarkGroupType.CarName,
                        Name = carName.Name,
                        Inspectorate_Id = carName.Inspectorate_Id,
                        MarkId = carName.Mark_Id
                    });
                 }
            }
            return list;
        }
        /// <summary>
        /// HTML-разметка дерева групп марок
        /// </summary>
        /// <param name="parent">Родительский узел</param>
        /// <param name="level">Уровень подгружаемых элементов</param>
        /// <param name="list">Список узлов дерева</param>
        /// <param name="mainParrent">Данный элемент нужен для того, чтобы заменить id у кнопки Добавить, если данная кнопка лежит в дочернем элементе, что соответсвенно 
        /// вызывает ошибку на клиентском приложении, при условии что parent.ParentId == null</param>
        public string GetOrderByLevelMarkGroupTree(MarkGroupTreeNode parent, int level, List<MarkGroupTreeNode> list, MarkGroupTreeNode mainParrent, bool isAdd, bool isAddEditButton, int maxLevel)
        {
            // Renders parent as a row, then wraps each child from list in an li inside a ul and
            // recurses with level + 1 and parent as mainParrent. Only level 0 writes its own outer
            // li; deeper calls rely on the li written by their caller.
            var html = string.Empty;

            //необходимо формировать дерево только на два уровня начиная с уровня 0. После этого окончательно закрывать тэг li элемента
            if (level > maxLevel)
            {
                // The cut-off is checked inside the call, so a child past maxLevel still gets an
                // empty li from its caller. With maxLevel 1, levels 0 and 1 render and
                // grandchildren become empty li elements.
                return html;
            }

            var lst = new List<MarkGroupTreeNode>();
            // Only MarkGroup nodes get children, so a CarName whose id equals a group id does not
            // adopt that group's children.
            lst = list.Where(x => x.ParentId == parent.Id && parent.Type == MarkGroupType.MarkGroup).ToList();

            //необходимость отображения 'Название' марки
            var hasCarName = false;

            //обязательная проверка первого уровня для правильного формирования дерева
            if (level == 0)
            {
                html += "<li class=\"level0\">";
            }

            //проверка необходимости отображения Название
            if (lst.FirstOrDefault() != null && string.IsNullOrWhiteSpace(lst.FirstOrDefault().ChildMarkGroupString) && lst.FirstOrDefault().Type == MarkGroupType.CarName)
            {
                hasCarName = true;
            }

            //доступность только суперпользователю или редактору модуля Марки ТС
            if (isAdd && isAddEditButton)
            {
                // For a CarName row, the Add link targets mainParrent, the enclosing group; for a
                // group row, it targets the row's own id.
                html += string.Format(@"<div class=""derevo-row""><a ng-click=""AddCarName('{0}','create')"" class=""derevo-add"">Добавить</a></div>",
               parent.Type == MarkGroupType.CarName ? mainParrent != null ? mainParrent.Id.ToString() : string.Empty : parent.Id.ToString());
            }

            bool isEdit = parent.Type == MarkGroupType.CarName && isAddEditButton;

            // A fresh GUID ties the row's id attribute to its displayToolbarInTree argument, and
            // it changes on every render.
            var t_id = System.Guid.NewGuid().ToString();

            html += string.Format("<div {7} class=\"derevo-row {6}\" {5}>{4}<a ng-click=\"GetMarkOnGroup('{2}', '{3}')\" {0}><span ng-non-bindable>{1}</span></a>",
                parent.Type == MarkGroupType.MarkGroup ? "class=\"derevo-folder\"" : string.Empty,
                WebUtility.HtmlEncode(parent.Name),
                parent.Type == MarkGroupType.CarName ? parent.Id + string.Empty : string.Empty,
                parent.Type == MarkGroupType.CarName ? mainParrent != null ? mainParrent.Id.ToString() : string.Empty : parent.Id.ToString(),
                parent.Type == MarkGroupType.MarkGroup ? "<a class=\"derevo-marker open\"></a>" : string.Empty,
                string.Format("ng-click=\"displayToolbarInTree('{0}')\"", t_id),
                "selectItem",
               string.Format("id=\"{0}\"", t_id));
            // Edit, view, change-group and delete buttons appear only on CarName rows, and only
            // when isAddEditButton is set.
            if (isEdit)
            {
                html += "<div class=\"btn-group\">";
                html += string.Format("<div ng-click=\"EditCarName('{0}','edit')\" title=\"Редактировать\" class=\"btn btn-default btn-notext\"><span class=\"in-icon\"><svg viewBox = \"0 0 20 20\" ><use xlink:href=\"#a-edit\" /></svg></span></div>", parent.Id);
                html += string.Format("<div ng-click=\"EditCarName('{0}','show')\" title=\"Просмотр\" class=\"btn btn-default btn-notext\"><span class=\"in-icon\"><svg viewBox = \"0 0 20 20\"><use xlink:href=\"#a-view\" /></svg></span></div>", parent.Id);
                html += string.Format("<div ng-click=\"ChangeGroup('{0}',false)\" title=\"Сменить группу\" class=\"btn btn-default btn-notext\"><span class=\"in-icon\"><svg viewBox=\"0 0 20 20\"><use xlink:href=\"#a-change\" /></svg></span></div>", parent.Id);
                html += string.Format("<div ng-click=\"DeleteCarName('{0}')\" title=\"Удалить\" class=\"btn btn-default btn-notext\"><span class=\"in-icon delete\"><svg viewBox=\"0 0 20 20\"><use xlink:href=\"#a-trash\" /></svg></span></div>", parent.Id);
                html += "</div>";
            }

            html += @"</div>";

            if (lst.Count > 0)
            {
                html += "<ul style=\"display: block;\">";
            }

            foreach (var parentChild in lst)
            {
                html += string.Format("<li class=\"level{0}\">", (level + 1).ToString());
                // Writes the parent's level into the shared child node object.
                parentChild.Level = level;
                // hasCarName reaches only the first child and is then cleared, so only the first
                // car-name row gets the Add link.
                html += GetOrderByLevelMarkGroupTree(parentChild, level + 1, list, parent, hasCarName, isAddEditButton, maxLevel);
                hasCarName = false;
                html += string.Format("</li>");
            }

            if (lst.Count > 0)
            {
                html += "</ul>";
            }

            //элемент не имеет дочерних объектов, но для формирования меню доступа его необходимо отобразить
            if (lst.Count == 0 && parent.Type == MarkGroupType.MarkGroup && isAddEditButton)
            {
                html += "<ul style=\"display: block;\">";
                html += string.Format(@"<div class=""derevo-row""><a ng-click=""AddCarName('{0}','create')"" class=""derevo-add"">Добавить</a></div>",
                parent.Type == MarkGroupType.CarName ? mainParrent != null ? mainParrent.Id.ToString() : string.Empty : parent.Id.ToString());
                html += "</ul>";
            }

            if (level == 0)
            {
                html += string.Format("</li>");
            }

            return html;
        }
    }
}
