using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Core.Data.Domain;
using IS.DaldeNia.Core.Data.Domain.NSI.CarReferences;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.DAL.NSI
{
    public class MarkGroupWebDAO : MarkGroupDAO
    {
        public MarkGroupWebDAO(UnitOfWorkBase context)
          : base(context)
        { }

        /// <summary>
        /// Получение отфильтрованного и упорядоченного списка груп моделей по переданным параметрам
        /// </summary>
        /// <param name="inputList">исходный список групп моделей</param>
        /// <param name="searchBy">параметры фильтрации</param>
        /// <param name="searchByType">метаинформация по фильтрам (например, если тип not_like - то по данному столбцу фильтрация должна быть точной, а не по вхождению)</param>
        /// <param name="sort">параметр сортировки (в формате: columnName DESC),используется параметр jqGrid</param>
        /// <param name="defaultSort">параметры сортировки по умолчанию</param>
        /// <returns>Возвращает список групп моделей</returns>
        public List<MarkGroupedWeb> GetFilteredAndOrderData(List<MarkGroupedWeb> inputList, 
            IDictionary<string, SearchItem> searchBy, 
            IDictionary<string, string> searchByType, string sort, string defaultSort)
        {
            // Filtering is applied before ordering, and both run over the passed list rather than
            // the database.
            return inputList.WhereDynamic(searchBy, searchByType).OrderDynamic(sort, defaultSort).ToList();
        }

        /// <summary>
        /// Поиск группы для марки
        /// </summary>
        /// <param name="markId">идентификатор марки</param>
        /// <returns>Список груп моделей к которой принадлежит указанная марка</returns>
        public List<MarkGroupedWeb> GetMarkGroupByMarkId(List<long> markId)
        {
            // An empty list would produce "IN()", which is not valid SQL, so return before
            // querying.
            if (markId.Count == 0)
            {
                return new List<MarkGroupedWeb>();
            }
            // The ids are longs, so the joined IN list contains only digits and commas, e.g.
            // "IN(3,17)".
            return this._unitOfWork.ExecuteQuery<MarkGroupedWeb>(@"
                SELECT DISTINCT [MarkSet].[Name] AS [Name],
                [CarNameSet].[Name] AS [CarName],
                [CarNameSet].[MarkGroup_Id] AS [MarkGroupId]
                FROM [dbo].[MarkSet]
                JOIN [CarNameSet] ON [CarNameSet].[Id] = [MarkSet].[CarName_Id]
                AND [MarkSet].[Id] IN("  + string.Join(",", markId) + ")").ToList();
        }

        /// <summary>
        /// Рекурсивный обход груп моделей с использованием рекурсии и формирование дерева с отображением на странице универсального поиска
        /// </summary>
        /// <param name="parent">условный родительский элемент</param>
        /// <param name="level">уровень элемента</param>
        /// <param name="list">список доступных элементов</param>
        /// <param name="mainParrent">родительский элемент для текущего узла</param>
        /// <param name="maxLevel">максимальный уровень вложенности в дереве</param>
        /// <returns>Выводит итоговый HTML код дерева групп моделей с возможностью выделения</returns>
        public string GetOrderByLevelMarkGroupTreeForUniversalSearch(IS.DaldeNia.Core.Data.Domain.NSI.CarReferences.MarkGroupTreeNode parent, int level, 
            List<IS.DaldeNia.Core.Data.Domain.NSI.CarReferences.MarkGroupTreeNode> list, 
            IS.DaldeNia.Core.Data.Domain.NSI.CarReferences.MarkGroupTreeNode mainParrent, int maxLevel)
        {
            // Renders one node and, recursively, its children. Level 0 wraps itself in its own li;
            // deeper nodes get their li from the caller's loop. Nodes deeper than maxLevel render
            // nothing.
            var res = string.Empty;

            if (level > maxLevel)
            {
                return res;
            }
            
            var insertItem = new List<IS.DaldeNia.Core.Data.Domain.NSI.CarReferences.MarkGroupTreeNode>();
            // Children are collected only when the parent is of type MarkGroup. Model and Type
            // nodes therefore always render as leaves.
            insertItem = list.Where(x => x.ParentId == parent.Id && parent.Type == IS.DaldeNia.Core.Data.Consts.MarkGroupType.MarkGroup).ToList();

            if (level == 0)
            {
                res += "<li class=\"level0\">";
            }

            // A new Guid per node gives each row a unique element id for displayToolbarInTree to
            // target.
            var idContainer = Guid.NewGuid().ToString();

            // For a Type node, the two arguments are its own id and the enclosing node's id (empty
            // at the root). Other nodes pass an empty string followed by their own id. The name is
            // HTML-encoded because it is free text.
            res += string.Format("<div {6} class=\"derevo-row selectItem\" {5}>{4}<a ng-click=\"GetMarkOnGroup('{2}', '{3}')\" {0}>{1}</a>",
                parent.Type == IS.DaldeNia.Core.Data.Consts.MarkGroupType.Model ? "class=\"derevo-folder\"" : string.Empty, System.Net.WebUtility.HtmlEncode(parent.Name),
                parent.Type == IS.DaldeNia.Core.Data.Consts.MarkGroupType.Type ? parent.Id.ToString() : string.Empty,
                parent.Type == IS.DaldeNia.Core.Data.Consts.MarkGroupType.Type ? (mainParrent != null ? mainParrent.Id.ToString() : string.Empty)
                : parent.Id.ToString(), parent.Type == IS.DaldeNia.Core.Data.Consts.MarkGroupType.Model ? "<a class=\"derevo-marker open\"></a>" : string.Empty,
                string.Format("ng-click=\"displayToolbarInTree('{0}')\"", idContainer), string.Format("id=\"{0}\"", idContainer));

            res += "<div class=\"btn-group\">";


            // The select and deselect buttons take the same id pair as GetMarkOnGroup.
            res += string.Format("<div ng-click=\"selectAllMark('{0}', '{1}')\" title=\"Выбрать все марки\" class=\"btn btn-default btn-notext\"><span class=\"in-icon selectAllInUniversalSearch\"><svg viewBox = \"0 0 20 20\" ><use xlink:href=\"#a-select\" /></svg></span></div>", 
                parent.Type == IS.DaldeNia.Core.Data.Consts.MarkGroupType.Type ? parent.Id.ToString() : string.Empty,
                parent.Type == IS.DaldeNia.Core.Data.Consts.MarkGroupType.Type ? (mainParrent != null ? mainParrent.Id.ToString() : string.Empty)
                : parent.Id.ToString());



            res += string.Format("<div ng-click=\"unSelectAllMark('{0}', '{1}')\" title=\"Снять отметки со всех марок\" class=\"btn btn-default btn-notext\"><span class=\"in-icon\"><svg viewBox = \"0 0 20 20\"><use xlink:href=\"#a-deselect\" /></svg></span></div>",
                 parent.Type == IS.DaldeNia.Core.Data.Consts.MarkGroupType.Type ? parent.Id.ToString() : string.Empty,
                parent.Type == IS.DaldeNia.Core.Data.Consts.MarkGroupType.Type ? (mainParrent != null ? mainParrent.Id.ToString() : string.Empty)
                : parent.Id.ToString());

            res += "</div>";
            res += "</div>";

            // The ul is opened and closed only when there are children, so leaves render no empty
            // list.
            if (insertItem.Count > 0)
            {
                res += "<ul style=\"display: block;\">";
            }
            
            foreach (var item in insertItem)
            {
                res += string.Format("<li class=\"level{0}\">", (level + 1).ToString());

                // Sets the child's Level to the current depth, e.g. 0 for children of the root,
                // even though the child is rendered at level + 1. This changes the shared nodes in
                // the list.
                item.Level = level;

                // The current node becomes mainParrent for its children, so a Type child's buttons
                // carry its direct parent's id.
                res += GetOrderByLevelMarkGroupTreeForUniversalSearch(item, level + 1, list, parent, maxLevel);

                res += string.Format($"</li>");
            }

            if (insertItem.Count > 0)
            {
                res += "</ul>";
            }

            if (level == 0)
            {
                res += string.Format($"</li>");
            }

            return res;
        }

        /// <summary>
        /// Получение максимального уровня вложенности груп моделей в дереве
        /// </summary>
        /// <returns>Возвращает максимальный уровень вложенности</returns>
        public int GetMaxNestingLevel()
        {
            // Value throws when the table is empty or every GroupLevel is null.
            return DbSet.Max(x => x.GroupLevel).Value;
        }
    }
}
