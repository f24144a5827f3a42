/*
 * Builds the rows the mark reference tests need. Every helper adds one entity through Save, which
 * commits at once, so the returned entity already has its database id for the next helper to refer
 * to. Group ids and inspectorate codes are random values from 1000 upward, while callers can ask
 * for code 0 or a fixed group id. SetCentralized and EnsureStatusTypes change rows that all tests
 * share, not rows of a test's own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    /// <summary>
    /// Rows of the mark reference for the tests: the fixed top of the group tree (root 1 and the
    /// top-level groups), and groups, inspectorates, model names, marks and cars of a test's own.
    /// </summary>
    public static class MarkData
    {
        /// <summary>
        /// Next(1000, int.MaxValue) gives values from 1000 to int.MaxValue - 1, clear of the fixed
        /// group ids 1 to 6 and of inspectorate code 0.
        /// </summary>
        static readonly Random Random = new Random();

        /// <summary>
        /// By default a leaf at level 2 under MarkGroupConsts.Other; a given id lets a caller make
        /// a group whose id equals another row's id.
        /// </summary>
        public static MarkGroup Group(UnitOfWork uow, long parentId = MarkGroupConsts.Other, bool isLeaf = true, int level = 2, long? id = null)
        {
            var set = uow.DbSet<MarkGroup>();
            // The fixed top is added only while group 1 is missing, so later calls on the same
            // database do not add it again.
            if (set.Find(1L) == null)
            {
                set.Add(new MarkGroup { Id = 1, Name = "Все", GroupLevel = 0 });
                for (long top = 2; top <= 6; top++)
                    set.Add(new MarkGroup { Id = top, Name = "Группа " + top, ParentMarkGroup_Id = 1, GroupLevel = 1 });
            }
            var group = set.Add(new MarkGroup { Id = id ?? Random.Next(1000, int.MaxValue), Name = TestDatabase.Unique("Группа"), ParentMarkGroup_Id = parentId, IsLeaf = isLeaf, GroupLevel = level });
            uow.SaveChanges();
            return group;
        }

        public static Inspectorate Inspectorate(UnitOfWork uow, int code = -1)
        {
            // The default -1 asks for a random code; any code of 0 or more, such as 0 for the
            // central inspectorate, is used as given.
            return Save(uow, new Inspectorate { Name = TestDatabase.Unique("Инспекция"), Code = code < 0 ? Random.Next(1000, int.MaxValue) : code, RegionCode = Random.Next(1000, int.MaxValue) });
        }

        public static CarName CarName(UnitOfWork uow, MarkGroup group, Inspectorate insp, string name = null, bool isActive = true)
        {
            return Save(uow, new CarName { Name = name ?? TestDatabase.Unique("Модель"), MarkGroup_Id = group.Id, Inspectorate_Id = insp.Id, IsActive = isActive });
        }

        public static Mark Mark(UnitOfWork uow, CarName carName, Inspectorate insp, string name = null, bool isActive = true)
        {
            return Save(uow, new Mark { Name = name ?? TestDatabase.Unique("Марка"), CarName_Id = carName.Id, Inspectorate_Id = insp.Id, IsActive = isActive });
        }

        public static Car Car(UnitOfWork uow, Mark mark, Inspectorate insp)
        {
            return Save(uow, new Car { Mark_Id = mark.Id, Inspectorate_Id = insp.Id, RegistrationDate = DateTime.Today.AddDays(-1) });
        }

        public static long[] Ids<T>(IEnumerable<T> rows, Func<T, long> id)
        {
            // Sorting lets results be compared with expected arrays without depending on query
            // order.
            return rows.Select(id).OrderBy(x => x).ToArray();
        }

        public static Dictionary<string, SearchItem> SearchBy(string key, string value)
        {
            return new Dictionary<string, SearchItem> { { key, new SearchItem { Value = value } } };
        }

        public static Dictionary<string, string> SearchType(string key, string type)
        {
            return new Dictionary<string, string> { { key, type } };
        }

        /// <summary>
        /// Committing per entity gives the entity its generated id before the next helper uses it.
        /// </summary>
        public static T Save<T>(UnitOfWork uow, T entity) where T : class
        {
            uow.DbSet<T>().Add(entity);
            uow.SaveChanges();
            return entity;
        }

        public static void SetCentralized(UnitOfWork uow, bool centralized)
        {
            // A new database holds option 12.
            var option = uow.DbSet<RegionOption>().Find(12L);
            // "1" switches the mark reference to centralized and "0" back to per office.
            option.ValueData = centralized ? "1" : "0";
            uow.SaveChanges();
        }

        // MarkDAO writes status type 2 (the mark was deleted) by its id.
        public static void EnsureStatusTypes(UnitOfWork uow)
        {
            // Adds status types until one with id 2 exists, at most two; on an empty table the
            // second insert is expected to get id 2, and if id 2 already exists nothing is added.
            for (var i = 0; i < 2 && uow.DbSet<AddMarkRequestStatusType>().Find(2L) == null; i++)
                Save(uow, new AddMarkRequestStatusType { Name = "Статус" });
        }
    }
}
