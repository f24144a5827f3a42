/*
 * Reads and deletes physical and juridical persons through the unit of work inherited from
 * PersonDAOPlatform, and builds the address tree used to pick payers. GetAddressTree loads the
 * distinct address combinations into the addressList field. It turns them into a flat list of
 * AddressTreeNode objects linked by ParentId, numbered from the Id counter. AddCityList and
 * AddVillageList append to that list and read addressList, so they only make sense during that
 * call. Get takes nodes picked from such a tree and returns the persons who match every node as
 * checked items. The other methods are single queries, plus a delete that is refused while
 * operations or payment documents exist.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using System.Data.Entity;
using Person = IS.DaldeNia.Platform.Core.Data.Person;
using Consts = IS.DaldeNia.Core.Data.Consts;

namespace IS.DaldeNia.DAL.NSI
{
    /// <summary>
    /// DAO для работы с Person в контексте NSI.
    /// </summary>
    public class PersonDAO : PersonDAOPlatform, IPersonDAO
    {
        /// <summary>
        /// Counter for AddressTreeNode ids. It is never reset, so each GetAddressTree call on the
        /// same instance continues numbering where the last call stopped, and ids are unique only
        /// within this instance. On a fresh instance the root node gets 0.
        /// </summary>
        private long Id;
        /// <summary>
        /// Distinct address combinations filled by GetAddressTree. Each Person here is a projection
        /// built in memory, not a loaded record, and its Note holds the region name. AddCityList
        /// reads this field, so it must be filled before that method runs.
        /// </summary>
        private List<Person> addressList;

        /// <summary>
        /// Конструктор класса PersonDAO.
        /// </summary>
        public PersonDAO(UnitOfWorkBase context)
            : base(context)
        { }

        /// <summary>
        /// Возвращает дату рождения.
        /// </summary>
        public DateTime GetBirthDate(long id)
        {
            // Single throws unless exactly one physical person has this id, so a juridical
            // person's id also throws. Value throws when the stored birth date is empty.
            return _unitOfWork.DbSet<PhysicalPerson>()
                .Where(x => x.Id == id)
                .Select(x=>x.BirthDate)
                .Single().Value;
        }

        /// <summary>
        /// Возвращает Person для начисления платежных документов.
        /// </summary>
        /// <returns></returns>
        public List<Person> GetForPayment()
        {
            // ToList<Person> widens the physical persons to the base type so the juridical ones
            // can be appended to the same list. Include loads each person's payment documents in
            // the same query, so callers can read them without further queries.
            List<Person> result = _unitOfWork.DbSet<PhysicalPerson>()
                    .Include(x => x.PaymentDocument).ToList<Person>();

            // This is a second query. The result holds all physical persons before all juridical
            // ones, with no other ordering.
            result.AddRange(_unitOfWork.DbSet<JuridicalPerson>()
                    .Include(x => x.PaymentDocument).ToList<Person>());

            return result;
        }

        /// <summary>
        /// Refuses to delete a person who still has operations or payment documents by throwing
        /// ApplicationException. Otherwise it leaves the deletion and commit to the base class.
        /// </summary>
        public override void DeleteAndCommit(Person person)
        {
            // Both checks run before the base delete. A person with operations gets the operations
            // message even if payment documents also exist.
            bool hasOperation =
                _unitOfWork.DbSet<Operation>().Any(x => x.Person_Id == person.Id);

            if (hasOperation)
                throw new ApplicationException("По лицу имеются операции. Удаление запрещено.");

            bool hasPaymentDocument =
                _unitOfWork.DbSet<PaymentDocument>().Any(x => x.Person_Id == person.Id);

            if (hasPaymentDocument)
                throw new ApplicationException("По лицу имеются платежные документы. Удаление запрещено.");

            // Reached only when the person has neither operations nor payment documents.
            base.DeleteAndCommit(person);
        }

        /// <summary>
        /// Возвращает список отмеченных плательщиков.
        /// Отмечены плательщики, которые лежат в параметре nodes.
        /// </summary>
        /// <param name="nodes">Список выбранных адресов.</param>
        /// <param name="checkedList">Список идентификаторов отмеченных плательщиков.</param>
        /// <param name="inspectorate_Id">Инспекция, может быть null.</param>
        /// <param name="onlyActivePerson">Если true, выбирать только активных плательщиков, false - иначе.</param>
        /// <returns>Список отмеченных плательщиков.</returns>
        public List<longCheckedItem> Get(List<AddressTreeNode> nodes, ref List<long> checkedList, long? inspectorate_Id, bool onlyActivePerson)
        {
            // With an empty nodes list the loop never runs, and an empty list is returned.
            var source = new List<Person>();
            bool first = true;

            // Example: for nodes [Регион "A", Город "B"], the first node loads the persons of
            // region A for the inspectorate, and the second keeps those whose City is "B".
            foreach (var address in nodes)
            {
                // Only the first node queries the database, and it applies the inspectorate and
                // activity filters there. Later nodes only narrow the loaded list in memory, so
                // the inspectorate condition is not repeated for them.
                if (first)
                {
                    switch (address.Type)
                    {
                        // Every branch includes Region because later Регион nodes read
                        // x.Region.Name in memory, which needs the region loaded. A null
                        // inspectorate_Id drops the inspectorate condition, and onlyActivePerson
                        // false drops the activity condition.
                        case Consts.KladrType.Все:
                            source = DbSet.Where(p => (p.IsActive || !onlyActivePerson)
                                && (p.Inspectorate_Id == inspectorate_Id || inspectorate_Id == null))
                                .Include(x => x.Region).ToList();

                            break;
                        case Consts.KladrType.Регион:
                            // Matches on the region name through the navigation property rather
                            // than on Region_Id.
                            source = DbSet.Where(p => p.Region.Name == address.Name
                                && (p.IsActive || !onlyActivePerson)
                                && (p.Inspectorate_Id == inspectorate_Id || inspectorate_Id == null))
                                .Include(x => x.Region).ToList();
                            break;
                        case Consts.KladrType.РайонРегиона:
                            source = DbSet.Where(p => p.RegionDistrict == address.Name
                                && (p.IsActive || !onlyActivePerson)
                                && (p.Inspectorate_Id == inspectorate_Id || inspectorate_Id == null))
                                .Include(x => x.Region).ToList();
                            break;
                        case Consts.KladrType.Город:
                            source = DbSet.Where(p => p.City == address.Name
                                && (p.IsActive || !onlyActivePerson)
                                && (p.Inspectorate_Id == inspectorate_Id || inspectorate_Id == null))
                                .Include(x => x.Region).ToList();
                            break;
                        case Consts.KladrType.Поселок:
                            source = DbSet.Where(p => p.Village == address.Name
                                && (p.IsActive || !onlyActivePerson)
                                && (p.Inspectorate_Id == inspectorate_Id || inspectorate_Id == null))
                                .Include(x => x.Region).ToList();
                            break;
                        case Consts.KladrType.Район:
                            source = DbSet.Where(p => p.District == address.Name
                                && (p.IsActive || !onlyActivePerson)
                                && (p.Inspectorate_Id == inspectorate_Id || inspectorate_Id == null))
                                .Include(x => x.Region).ToList();
                            break;
                        // Any other KladrType value throws, in either branch, whatever the node's
                        // position in the list.
                        default:
                            throw new NotSupportedException("Неподдерживаемый тип KladrType.");
                    }
                    first = false;
                }
                else
                {
                    // Nodes after the first are intersected: a person must match every node, so
                    // two different city nodes give an empty result.
                    switch (address.Type)
                    {
                        case Consts.KladrType.Все:
                            // An Все node after the first only reapplies the activity filter.
                            source = source.Where(x => x.IsActive || !onlyActivePerson).ToList();
                            break;
                        case Consts.KladrType.Регион:
                            source = source.Where(x => x.Region.Name == address.Name
                                && (x.IsActive || !onlyActivePerson)).ToList();
                            break;
                        case Consts.KladrType.РайонРегиона:
                            source = source.Where(x => x.RegionDistrict == address.Name
                                && (x.IsActive || !onlyActivePerson)).ToList();
                            break;
                        case Consts.KladrType.Город:
                            source = source.Where(x => x.City == address.Name
                                && (x.IsActive || !onlyActivePerson)).ToList();
                            break;
                        case Consts.KladrType.Поселок:
                            source = source.Where(x => x.Village == address.Name
                                && (x.IsActive || !onlyActivePerson)).ToList();
                            break;
                        case Consts.KladrType.Район:
                            source = source.Where(x => x.District == address.Name
                                && (x.IsActive || !onlyActivePerson)).ToList();
                            break;
                        default:
                            throw new NotSupportedException("Неподдерживаемый тип KladrType.");
                    }
                }
            }

            var persons = new List<longCheckedItem>();

            foreach (var p in source)
            {
                // Every item gets the same checkedList reference, so all items share one list. The
                // ref parameter is only read here and never reassigned.
                persons.Add(new longCheckedItem
                {
                    Id = p.Id,
                    Name = p.Fullname,
                    CheckedList = checkedList
                });
            }

            // Items are ordered by full name, using the default string comparer.
            return persons.OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Возвращает дерево  адресов.
        /// </summary>
        /// <param name="inspectorate_Id">Инспекция лица</param>
        /// <param name="district">Объект, у которого выбирать адрес</param>
        /// <returns>Дерево адресов.</returns>
        public List<AddressTreeNode> GetAddressTree(long? inspectorate_Id, string district, bool onlyActivePerson)
        {
            // The list is flat. The hierarchy lives only in ParentId, because the final sort by
            // Type and Name mixes parents and children.
            List<AddressTreeNode> list = new List<AddressTreeNode>();

            #region Корень

            // The root "Все" node is the parent of every region node.
            var root = new AddressTreeNode
            {
                Id = Id++,
                Type = Consts.KladrType.Все,
                Name = "Все",
                ParentId = null
            };

            list.Add(root);

            #endregion

            #region Регионы

            // This query is composed but not run until ToList below. With a blank district, every
            // district is kept.
            var persons = DbSet.Where(a => a.IsActive || !onlyActivePerson);

            if (!string.IsNullOrWhiteSpace(district))
                persons = persons.Where(a => a.District == district);

            // When Current.IsMain is true or inspectorate_Id is null, the inspectorate filter is
            // dropped. Distinct on the anonymous row runs in the database and gives one row per
            // combination of region, district, region district, city and village. AsEnumerable
            // then switches to memory to build the Person objects.
            addressList =
                (from a in persons
                 join r in _unitOfWork.DbSet<Region>() on a.Region_Id equals r.Id
                 where Current.IsMain || inspectorate_Id == null || a.Inspectorate_Id == inspectorate_Id
                 select new
                 {
                     a.Region_Id,
                     a.District,
                     r.Name,
                     a.RegionDistrict,
                     a.City,
                     a.Village
                 })
                 .Distinct()
                 .AsEnumerable()
                 .Select(a => new Person
                 {
                     Region_Id = a.Region_Id,
                     Note = a.Name,
                     District = a.District,
                     RegionDistrict = a.RegionDistrict,
                     City = a.City,
                     Village = a.Village
                 })
                 .ToList();

            // Region nodes come from the distinct region names and are materialized by ToList
            // before the loop, so all regions take ids first. On a fresh instance with three
            // regions, the root is 0, the regions are 1 to 3, and the first region's first
            // district is 4. Regions with the same name merge into one node.
            foreach (var r in addressList.OrderBy(a => a.Note).Select(a => a.Note).Distinct().Select(x => new AddressTreeNode
            {
                Id = Id++,
                Type = Consts.KladrType.Регион,
                Name = x,
                ParentId = root.Id
            }).ToList())
            {
                list.Add(r);

                #region Районы

                // Districts that differ only in case become one node through
                // CurrentCultureIgnoreCase. Rows with no district are skipped here and handled in
                // the later blocks.
                foreach (var rayon in addressList.Where(a => a.Note == r.Name && a.District != null)
                    .OrderBy(a => a.District).Select(a => a.District)
                    .Distinct(StringComparer.CurrentCultureIgnoreCase).ToList()
                    .Select(x => new AddressTreeNode
                {
                    Id = Id++,
                    Type = Consts.KladrType.Район,
                    Name = x,
                    ParentId = r.Id
                }).ToList())
                {
                    list.Add(rayon);

                    #region РайоныРегиона

                    // These are region districts inside this district. Region districts with no
                    // district come in the later block under the region.
                    foreach (var rayonReg in addressList.Where(a =>
                        a.District == rayon.Name
                        && a.RegionDistrict != null
                        && a.Note == r.Name).OrderBy(a => a.RegionDistrict).Select(a => a.RegionDistrict)
                        .Distinct()
                        .ToList()
                        .Select(x => new AddressTreeNode
                    {
                        Id = Id++,
                        Type = Consts.KladrType.РайонРегиона,
                        Name = x,
                        ParentId = rayon.Id
                    }).ToList())
                    {
                        list.Add(rayonReg);

                        // Villages of this region district in this district, under the region
                        // district node.
                        var village = addressList
                            .Where(a => a.District == rayon.Name
                                && rayonReg.Name == a.RegionDistrict
                                && a.City == null
                                && a.Village != null
                                && a.Note == r.Name)
                            .OrderBy(a => a.Village)
                            .Select(a => a.Village)
                            .Distinct()
                            .ToList()
                            .Select(x => new AddressTreeNode
                            {
                                Id = Id++,
                                Type = Consts.KladrType.Поселок,
                                Name = x,
                                ParentId = rayonReg.Id
                            });

                        // village is a lazy query whose Select increments Id, so its ids are
                        // assigned here by ToList. Enumerating it a second time would produce
                        // fresh ids that no longer match.
                        AddVillageList(list, village.ToList(), rayonReg, r);

                        // Cities under a region district inside a district take the region
                        // district node as parent.
                        var cityList = from a in addressList
                                       where a.District == rayon.Name
                                       && rayonReg.Name == a.RegionDistrict
                                       && a.City != null
                                       && a.Note == r.Name
                                       select a.City;
                        
                        var city = cityList.OrderBy(a => a).Distinct()
                            .Select(x => new AddressTreeNode
                            {
                                Id = Id++,
                                Type = Consts.KladrType.Город,
                                Name = x,
                                ParentId = rayonReg.Id
                            });

                        // Passing rayonReg restricts each city's villages to this region district.
                        AddCityList(list, city.ToList(), rayonReg, r);
                    }

                    #endregion

                    // These are the cities of the district that have no region district, and their
                    // nodes hang under the district node.
                    var districtCities = addressList
                        .Where(a => a.Note == r.Name
                               && a.RegionDistrict == null
                               && a.District == rayon.Name
                               && a.City != null)
                        .OrderBy(a => a.City)
                        .Select(a => a.City)
                        .Distinct()
                        .Select(x => new AddressTreeNode
                            {
                                Id = Id++,
                                Type = Consts.KladrType.Город,
                                Name = x,
                                ParentId = rayon.Id
                            });

                    // A null regionDistrict makes AddCityList match a city's villages by city name
                    // and region only, whatever their district or region district.
                    AddCityList(list, districtCities.ToList(), null, r);

                    // Villages in a district that have no region district, hung directly under
                    // the district.
                    var districtVillages = addressList
                        .Where(a => a.Note == r.Name
                               && a.RegionDistrict == null
                               && a.District == rayon.Name
                               && a.City == null
                               && a.Village != null)
                        .OrderBy(a => a.Village)
                        .Select(a => a.Village)
                        .Distinct()
                        .Select(x => new AddressTreeNode
                            {
                                Id = Id++,
                                Type = Consts.KladrType.Поселок,
                                Name = x,
                                ParentId = rayon.Id
                            });

                    AddVillageList(list, districtVillages.ToList(), null, r);
                }

                #endregion

                #region РайоныРегиона без районов

                // Region districts with no district hang directly under the region node.
                foreach (var rayonReg in addressList
                    .Where(a => a.Note == r.Name && a.RegionDistrict != null && a.District == null)
                        .OrderBy(a => a.RegionDistrict)
                        .Select(a => a.RegionDistrict)
                        .Distinct().ToList()
                        .Select(x => new AddressTreeNode
                    {
                        Id = Id++,
                        Type = Consts.KladrType.РайонРегиона,
                        Name = x,
                        ParentId = r.Id
                    }).ToList())
                {
                    list.Add(rayonReg);

                    // Villages are matched by region district name and region only, whatever the
                    // district of the address row.
                    var villages = addressList
                        .Where(a => a.RegionDistrict == rayonReg.Name
                            && a.City == null
                            && a.Village != null 
                            && a.Note == r.Name)
                        .OrderBy(a => a.Village)
                        .Select(a => a.Village)
                        .Distinct()
                        .Select(x => new AddressTreeNode
                        {
                            Id = Id++,
                            Type = Consts.KladrType.Поселок,
                            Name = x,
                            ParentId = rayonReg.Id
                        });

                    AddVillageList(list, villages.ToList(), rayonReg, r);

                    // Cities are matched the same way, and AddCityList below restricts their
                    // villages to this region district.
                    var cities = addressList.Where(a => a.RegionDistrict == rayonReg.Name
                      && a.City != null
                      && a.Note == r.Name)
                        .OrderBy(a => a.City)
                        .Select(a => a.City)
                        .Distinct()
                        .Select(x => new AddressTreeNode
                        {
                            Id = Id++,
                            Type = Consts.KladrType.Город,
                            Name = x,
                            ParentId = rayonReg.Id
                        });

                    AddCityList(list, cities.ToList(), rayonReg, r);
                }

                #endregion

                #region Города

                // Cities with neither a district nor a region district hang directly under the
                // region node.
                var regionCities = addressList
                    .Where(a => a.Note == r.Name
                            && a.RegionDistrict == null
                            && a.District == null
                            && a.City != null)
                        .OrderBy(a => a.City)
                        .Select(a => a.City)
                        .Distinct()
                        .Select(x => new AddressTreeNode
                        {
                            Id = Id++,
                            Type = Consts.KladrType.Город,
                            Name = x,
                            ParentId = r.Id
                        });

                AddCityList(list, regionCities.ToList(), null, r);

                #endregion
            }

            #endregion

            // Nodes are sorted by the numeric order of KladrType, then by name. Id and ParentId
            // are the only link between a node and its parent.
            return list.OrderBy(x => x.Type).ThenBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Добавляет в список города с их поселками.
        /// </summary>
        /// <param name="list">Список, куда необходимо добавить города.</param>
        /// <param name="cityList">Список городов</param>
        /// <param name="regionDistrict">Район региона</param>
        /// <param name="region">Регион</param>
        private void AddCityList(List<AddressTreeNode> list, List<AddressTreeNode> cityList, AddressTreeNode regionDistrict, AddressTreeNode region)
        {
            // Each city node is appended right before its own villages. Every call reads
            // addressList, which GetAddressTree fills.
            foreach (var c in cityList)
            {
                list.Add(c);

                // These are the villages of this city in this region. With a null regionDistrict
                // the region district is not checked; otherwise it must match.
                var villageList = from a in addressList
                                  where a.City == c.Name
                                    && a.Village != null
                           && a.Note == region.Name &&
                                        (regionDistrict == null || a.RegionDistrict == regionDistrict.Name)
                                  select a.Village;

                // The query is lazy, so ids are assigned when ToList runs in the call below. The
                // city's own id is already fixed by then, so ParentId = c.Id points at the right
                // node.
                var village = villageList.OrderBy(a => a)
                    .Distinct().Select(x => new AddressTreeNode
                    {
                        Id = Id++,
                        Type = Consts.KladrType.Поселок,
                        Name = x,
                        ParentId = c.Id
                    });

                AddVillageList(list, village.ToList(), regionDistrict, region);
            }
        }

        /// <summary>
        /// Добавляет в список поселки.
        /// </summary>
        /// <param name="list">Список, куда необходимо добавить поселки.</param>
        /// <param name="villageList">Список поселков</param>
        /// <param name="regionDistrict">Район региона</param>
        /// <param name="region">Регион</param>
        private void AddVillageList(List<AddressTreeNode> list, List<AddressTreeNode> villageList, AddressTreeNode regionDistrict, AddressTreeNode region)
        {
            // Appends the nodes in the given order, keeping the ids and parents set by the caller.
            foreach (var a in villageList)
            {
                list.Add(a);
            }
        }

        /// <summary>
        /// Найти PhysicalIds для Mpgu.
        /// </summary>
        public List<long> FindPhysicalIdsForMpgu(long identityDocumentType_Id, string documentNumber)
        {
            try
            {
                // Spaces are removed from the stored number inside the query, but documentNumber
                // is compared as passed. A number passed as "12 34" therefore never matches, so it
                // must be given without spaces. The result may be empty or hold several ids.
                return _unitOfWork.DbSet<PhysicalPerson>()
                    .Where(x => x.IdentityDocumentType_Id == identityDocumentType_Id &&
                                x.IdentityDocumentNumber.Replace(" ", "") == documentNumber)
                    .Select(x => x.Id)
                    .ToList();

            }
            catch (Exception ex)
            {
                // Any failure, including a database error, is rethrown with the current method's
                // name as the message and the original exception as the inner one.
                throw new ApplicationException(ExceptionHelper.GetCurrentMethodName(), ex);
            }
        }

        /// <summary>
        /// Найти JuridicalIds для Mpgu.
        /// </summary>
        public List<long> FindJuridicalIdsForMpgu(string inn, string kpp, string ogrn)
        {
            try
            {
                // A non-blank OGRN takes precedence, and INN and KPP are then ignored.
                if (!string.IsNullOrWhiteSpace(ogrn))
                {
                    return _unitOfWork.DbSet<JuridicalPerson>()
                        .Where(x => x.Ogrn == ogrn)
                        .Select(x => x.Id)
                        .ToList();
                }

                // Otherwise both INN and KPP must match, and the result may hold several ids.
                return _unitOfWork.DbSet<JuridicalPerson>()
                    .Where(x => x.Inn == inn && x.Kpp == kpp)
                    .Select(x => x.Id)
                    .ToList();

            }
            catch (Exception ex)
            {
                // Failures are wrapped the same way as in FindPhysicalIdsForMpgu.
                throw new ApplicationException(ExceptionHelper.GetCurrentMethodName(), ex);
            }
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the base class, so the method is
        /// reachable through IPersonDAO without being part of this class's public surface.
        /// </summary>
        long? IPersonDAO.GetMaxNumber() { return base.GetMaxNumber(); }
    }
}
