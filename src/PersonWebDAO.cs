/*
 * Turns a flat list of address nodes into a nested HTML fragment for a web page, and finds persons
 * whose address fields match a chain of such nodes. GetOrderByLevelAddressGroupTree starts at one
 * node and calls itself for each child it finds by ParentId. It emits rows whose ng-click handlers
 * pass the node's id, parent id, type and encoded name back to the page. GetPersonByAddress
 * queries the database only for the first node of a chain and narrows that result in memory for
 * each later node. GetFilteredAndOrderData then filters and orders such rows.
 */
namespace IS.DaldeNia.DAL.NSI
{
    using System.Linq;

    using IS.DaldeNia.Core.Data.Domain;
    using System;
    using System.Collections.Generic;
    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.Core.Data.Consts;
    using IS.DaldeNia.Core.Data.Dto;
    using IS.DaldeNia.Platform.Core.Data;
    using IS.DaldeNia.Platform.Core.Data.Infrastructure;
    using IS.DaldeNia.Platform.DAL.Common;
    using System.Data.Entity;
    using System.Net;

    /// <summary>
    /// Adds web-page markup and address-based lookups on top of PersonDAO, using its inherited
    /// DbSet.
    /// </summary>
    public class PersonWebDAO : PersonDAO
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="PersonWebDAO">PersonWebDAO</see> 
        /// класса DAO работы с лицами
        /// </summary>
        /// <param name="context">Контекст базы</param>
        public PersonWebDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        /// <summary>
        /// Метод получает строку xml по дереву адреса
        /// </summary>
        /// <param name="parent">AddressTreeNode</param>
        /// <param name="level">int</param>
        /// <param name="addressList">List<AddressTreeNode></param>
        /// <returns>string</returns>
        public string GetOrderByLevelAddressGroupTree(AddressTreeNode parent, int level, List<AddressTreeNode> addressList, AddressTreeNode mainParrent)
        {
            var xml = string.Empty;

            // Each recursive call adds one to level, so the markup stops at levels 0 to 5. A node
            // at level 6 returns an empty string, which ends recursion even if ParentId links form
            // a cycle.
            if (level > 5)
            {
                return xml;
            }

            var pages = new List<AddressTreeNode>();
            // Children are found by scanning the whole addressList on every call. A node whose
            // ParentId points to no rendered node never appears.
            pages = addressList.Where(x => x.ParentId == parent.Id).ToList();

            // Only the top call wraps itself in an li. Deeper calls get theirs from the parent's
            // loop below.
            if (level == 0) // корень
            {
                xml += @"<li class=""level0"">";
            }

            
            // A new GUID per row gives the row div a unique id that displayToolbarInTree can
            // target. As a result, the output differs on every call.
            string id = Guid.NewGuid().ToString();

            // Placeholders {0} (folder class) and {6} (open marker) are filled only for
            // administrative, municipalDistrict, region, regionDistrict and city nodes, so village
            // rows render as leaves. The visible name is HTML-encoded inside ng-non-bindable, so
            // AngularJS does not evaluate braces in it. Placeholder {5} uses
            // EncodeNameForAttribute because it sits inside a single-quoted script argument.
            xml += string.Format(@"<div {8} class=""derevo-row selectItem"" {7}>" +
                                  @"{6}<a ng-click= ""getPersonByAddress('{2}', '{3}', '{4}', '{5}')"" {0}><span ng-non-bindable>{1}</span></a>",
                            (parent.Type == KladrType.administrative || parent.Type == KladrType.municipalDistrict) ||
                            (parent.Type == KladrType.region) || (parent.Type == KladrType.regionDistrict) ||
                            (parent.Type == KladrType.city) ? @"class=""derevo-folder""" : string.Empty,
                            WebUtility.HtmlEncode(parent.Name),
                            parent.Id,
                            parent.ParentId,
                            parent.Type,
                            EncodeNameForAttribute(parent.Name),
                            (parent.Type == KladrType.administrative || parent.Type == KladrType.municipalDistrict) ||
                            (parent.Type == KladrType.region) || (parent.Type == KladrType.regionDistrict) ||
                            (parent.Type == KladrType.city) ? @"<a class=""derevo-marker open""></a>" : string.Empty,
                            string.Format("ng-click=\"displayToolbarInTree('{0}')\"", id),
                            string.Format("id=\"{0}\"", id));


            xml += @"<div class=""btn-group"">";
            // The select and deselect buttons receive the same four values as the row link, so the
            // page can resolve the same node.
            xml +=  string.Format(@"<div ng-click=""selectAllPerson('{0}', '{1}', '{2}', '{3}')"" title=""Выбрать все лица"" class=""btn btn-default btn-notext"">" +
                                  @"<span class=""in-icon selectAllInUniversalSearch"">" +
                                  @"<svg viewBox = ""0 0 20 20"" >" +
                                  @"<use xlink:href=""#a-select"" />" +
                                  @"</svg>" +
                                  @"</span></div>" +
                            "", parent.Id, parent.ParentId, parent.Type, EncodeNameForAttribute(parent.Name));

            xml += string.Format(@"<div ng-click=""unSelectAllPerson('{0}', '{1}', '{2}', '{3}')"" title=""Снять отметки со всех лиц"" class=""btn btn-default btn-notext""><span class=""in-icon"">" +
                                    @"<svg viewBox = ""0 0 20 20"">" +
                                    @"<use xlink:href=""#a-deselect"" />" +
                                    @"</svg>" +
                                 @"</span></div>", parent.Id, parent.ParentId, parent.Type, EncodeNameForAttribute(parent.Name));
            xml += @"</div>";

            xml += @"</div>";

            // The ul is written only when children exist, so leaf rows carry no empty list.
            if (pages.Count > 0)
            {
                xml += string.Format(@"<ul style=""display: block;"">");
            }

            foreach (AddressTreeNode page in pages)
            {
                // A child li gets the next level number; for example, children of the root get
                // class "level1".
                xml += string.Format(@"<li class=""level{0}"">", (level + 1).ToString());

                xml += GetOrderByLevelAddressGroupTree(page, level + 1, addressList, parent);
                xml += string.Format(@"</li>");
            }

            // Closes the ul opened above under the same condition, keeping the tags balanced.
            if (pages.Count > 0)
            {
                xml += string.Format(@"</ul>");
            }

            if (level == 0) // закрываем корень
            {
                xml += string.Format(@"</li>");
            }

            return xml;
        }

        /// <summary>
        /// Replaces double quotes, backslashes and single quotes with bracketed tokens before HTML
        /// encoding, so the name cannot end the quoted ng-click arguments early. For example,
        /// O'Neil becomes O[SingleQuotationMark]Neil. The tokens are not reverted here, and a null
        /// name throws NullReferenceException.
        /// </summary>
        private static string EncodeNameForAttribute(string name)
        {
            return WebUtility.HtmlEncode(name.Replace("\"", "[QuotationMark]").Replace(@"\", "[Slash]").Replace("'", "[SingleQuotationMark]"));
        }
        
        /// <summary>
        /// Получить лиц по адресному признаку
        /// </summary>
        /// <param name="nodes">List<AddressTreeNode></param>
        /// <param name="inspectorate_Id">Территориальное управление; если null, отбор по управлению не выполняется</param>
        /// <param name="onlyActivePerson">Убирать не активных лиц</param>
        /// <returns>List<PersonSelectedWeb></returns>
        public List<PersonSelectedWeb> GetPersonByAddress(List<AddressTreeNode> nodes, long? inspectorate_Id, bool onlyActivePerson = true)
        {
            List<Person> persons = new List<Person>();
            // Marks the first node of the chain, which is the only one that queries the database.
            bool isParrent = true;

            List<PersonSelectedWeb> webpersons = new List<PersonSelectedWeb>();

            // Nodes are applied in list order. An empty list runs no query and returns an empty
            // list.
            foreach (var address in nodes)
            {
                if (isParrent)
                {
                    switch (address.Type)
                    {
                        case KladrType.administrative:
                            // An administrative node adds no address condition, so only the active
                            // and inspectorate filters apply. A null inspectorate_Id disables the
                            // inspectorate filter. Region is included so the later in-memory
                            // checks on Region.Name have it loaded.
                            persons = DbSet.Where(p => (p.IsActive || !onlyActivePerson) && (p.Inspectorate_Id == inspectorate_Id || inspectorate_Id == null)).Include(x => x.Region).ToList();
                            break;
                        case KladrType.municipalDistrict:
                            persons = DbSet.Where(p => p.District == address.Name && (p.IsActive || !onlyActivePerson) && (p.Inspectorate_Id == inspectorate_Id || inspectorate_Id == null)).Include(x => x.Region).ToList();
                            break;
                        case KladrType.region:
                            persons = DbSet.Where(p => p.Region.Name == address.Name && (p.IsActive || !onlyActivePerson) && (p.Inspectorate_Id == inspectorate_Id || inspectorate_Id == null)).Include(x => x.Region).ToList();
                            break;
                        case KladrType.regionDistrict:
                            persons = DbSet.Where(p => p.RegionDistrict == address.Name && (p.IsActive || !onlyActivePerson) && (p.Inspectorate_Id == inspectorate_Id || inspectorate_Id == null)).Include(x => x.Region).ToList();
                            break;
                        case KladrType.city:
                            persons = DbSet.Where(p => p.City == address.Name && (p.IsActive || !onlyActivePerson) && (p.Inspectorate_Id == inspectorate_Id || inspectorate_Id == null)).Include(x => x.Region).ToList();
                            break;
                        case KladrType.village:
                            persons = DbSet.Where(p => p.Village == address.Name && (p.IsActive || !onlyActivePerson) && (p.Inspectorate_Id == inspectorate_Id || inspectorate_Id == null)).Include(x => x.Region).ToList();
                            break;
                        default:
                            // Any other KladrType value aborts the whole lookup with
                            // NotSupportedException.
                            throw new NotSupportedException("Неподдерживаемый тип KladrType.");
                    }

                    // From here on, every node filters the list already loaded instead of querying
                    // again.
                    isParrent = false;
                }
                else
                {
                    // The inspectorate condition is not repeated because the first query already
                    // applied it. For example, nodes [region "X", city "Y"] load persons whose
                    // Region.Name is X, then keep those whose City is Y.
                    switch (address.Type)
                    {
                        case KladrType.administrative:
                            // An administrative node after the first only reapplies the active
                            // filter, so the list does not shrink further.
                            persons = persons.Where(
                            x =>
                            x.IsActive || !onlyActivePerson).ToList();
                            break;
                        case KladrType.municipalDistrict:
                            persons = persons.Where(
                                x =>
                                x.District == address.Name && (x.IsActive || !onlyActivePerson)).ToList();
                            break;
                        case KladrType.region:
                            persons = persons.Where(
                                x =>
                                x.Region.Name == address.Name && (x.IsActive || !onlyActivePerson)).ToList();
                            break;
                        case KladrType.regionDistrict:
                            persons = persons.Where(
                                x =>
                                x.RegionDistrict == address.Name && (x.IsActive || !onlyActivePerson)).ToList();
                            break;
                        case KladrType.city:
                            persons = persons.Where(
                                x =>
                                x.City == address.Name && (x.IsActive || !onlyActivePerson)).ToList();
                            break;
                        case KladrType.village:
                            persons = persons.Where(
                                x =>
                                x.Village == address.Name && (x.IsActive || !onlyActivePerson)).ToList();
                            break;
                        default:
                            // A later node of an unsupported type also throws, discarding the
                            // persons loaded so far.
                            throw new NotSupportedException("Неподдерживаемый тип KladrType.");
                    }
                }
            }

            foreach (Person person in persons)
            {
                // Each row starts unselected; selection state is set later by the page.
                webpersons.Add(new PersonSelectedWeb { PersonId = person.Id, FullName = person.Fullname, IsSelectedForSearch = false });
            }

            // Rows are sorted by FullName with the default string comparer.
            return webpersons.OrderBy(x => x.FullName).ToList();
        }

        /// <summary>Получить отфильтрованный и сортированный список</summary>
        /// <param name="inputList">Входной список</param>
        /// <param name="searchBy">IDictionary<string, SearchItem></param>
        /// <param name="searchByType">IDictionary<string, string></param>
        /// <param name="sort">Строка сортировки полей</param>
        /// <param name="defaultSort">Сортировка по умолчанию</param>
        /// <returns>List<PersonSelectedWeb></returns>
        public List<PersonSelectedWeb> GetFilteredAndOrderData(List<PersonSelectedWeb> inputList, IDictionary<string, IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery.SearchItem> searchBy, IDictionary<string, string> searchByType, string sort, string defaultSort)
        {
            // Works on the list passed in, for example the output of GetPersonByAddress, not on
            // the database set. Filtering runs before ordering, and the result is a new list.
            return inputList.WhereDynamic(searchBy, searchByType).OrderDynamic(sort, defaultSort).ToList();
        }
    }
}
