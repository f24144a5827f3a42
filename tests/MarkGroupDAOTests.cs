/*
 * Tests for the mark group hierarchy and the selectors built on it. MarkGroupDAO keeps groups in a
 * static list, so each test saves its groups and then calls RefreshStaticList before any static
 * lookup or web DAO call. The tree test builds the node list with GetMarkGroupTree and passes
 * those nodes to the HTML renderers, to the MarkDAO and MarkWebDAO selectors and to the
 * universal-search id collector. The last test reads CarNameDAO's loaded list through a subclass
 * and checks listing, deactivation and moving of model names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Consts;
using IS.DaldeNia.Core.Data.Domain.NSI.CarReferences;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using Xunit;
using static IS.DaldeNia.DAL.NSI.Tests.MarkData;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    public class MarkGroupDAOTests
    {
        [Fact]
        public void GroupHierarchyIsReadFromTheStaticList()
        {
            using (var uow = TestDatabase.Open())
            {
                // A non-leaf group under Trailer with a level-3 leaf under it, plus a tractor
                // leaf, gives two top-level branches to tell apart.
                var middle = Group(uow, MarkGroupConsts.Trailer, false);
                var leaf = Group(uow, middle.Id, true, 3);
                var tractorLeaf = Group(uow, MarkGroupConsts.Tractor);
                // The static list holds only what was loaded, so groups saved above are visible
                // only after this refresh.
                MarkGroupDAO.RefreshStaticList();
                var dao = new MarkGroupWebDAO(uow);

                // The string holds the group's own id and its descendant's id, each quoted and
                // separated by a comma.
                Assert.Equal(string.Format("'{0}','{1}'", middle.Id, leaf.Id), MarkGroupDAO.GetFromStaticList(middle.Id).ChildMarkGroupString);
                Assert.True(MarkGroupDAO.IsLastMarkGroup(leaf.Id));
                Assert.False(MarkGroupDAO.IsLastMarkGroup(middle.Id));
                // GetLevel1MarkGroup climbs from the leaf through the middle group to Trailer.
                Assert.Equal(MarkGroupConsts.Trailer, MarkGroupDAO.GetLevel1MarkGroup(leaf.Id));
                Assert.Equal(MarkGroupConsts.Tractor, MarkGroupDAO.GetLevel1MarkGroup(tractorLeaf.Id));
                // Only the five top-level groups 2 to 6 come back, without the root or any test
                // group.
                Assert.Equal(new[] { 2L, 3, 4, 5, 6 }, MarkGroupDAO.GetMarkGroupShortList().Select(x => x.Id).OrderBy(x => x));
                Assert.True(dao.IsTrailer(leaf.Id));
                Assert.False(dao.IsTrailer(tractorLeaf.Id));
                // At least 3 because the leaf is at level 3; rows of other tests may go deeper.
                Assert.True(dao.GetMaxNestingLevel() >= 3);
            }
        }

        [Fact]
        public void TreeOfGroupsAndModelNamesSelectsMarks()
        {
            using (var uow = TestDatabase.Open())
            {
                var insp = Inspectorate(uow);
                var parent = Group(uow, MarkGroupConsts.Agricultural, false);
                var leaf = Group(uow, parent.Id, true, 3);
                // Markup in the leaf's name lets the renderers below show that group names are
                // encoded.
                leaf.Name = "<b>" + leaf.Name + "</b>";
                // Two active model names share the name "ТЕСТ" and a third is inactive, yet the
                // tree has a single model-name node under the leaf.
                var carName = CarName(uow, leaf, insp, "ТЕСТ");
                CarName(uow, leaf, insp, "ТЕСТ");
                CarName(uow, leaf, insp, null, false);
                var mark = Mark(uow, carName, insp);
                // The twin shares the mark's name, so the selectors below return one item carrying
                // both ids.
                var twin = Mark(uow, carName, insp, mark.Name);
                Car(uow, mark, insp);
                // As in a new database, a model name has the id of a group: here a tractor group with a mark of its own.
                var tractors = uow.DbSet<MarkGroup>().Find(carName.Id) ?? Group(uow, MarkGroupConsts.Tractor, id: carName.Id);
                var tractorName = CarName(uow, tractors, insp);
                Mark(uow, tractorName, insp);
                // Refreshed after the last group so the tree includes the tractor group.
                MarkGroupDAO.RefreshStaticList();
                var dao = new MarkGroupWebDAO(uow);

                var tree = dao.GetMarkGroupTree(insp.Id);
                var nameNode = tree.Single(x => x.ParentId == leaf.Id);
                Assert.Equal(MarkGroupType.CarName, nameNode.Type);
                // The leaf's group node is flagged as holding model names.
                Assert.True(tree.Single(x => x.Id == leaf.Id && x.Type == MarkGroupType.MarkGroup).IsHasCarName);
                // In the universal-search form the node under the leaf carries the mark's id.
                Assert.Equal(mark.Id, dao.GetMarkGroupTree(insp.Id, UniversalSearch: true).Single(x => x.ParentId == leaf.Id).MarkId);

                var parentNode = tree.Single(x => x.Id == parent.Id && x.Type == MarkGroupType.MarkGroup);
                // The parent's HTML has an edit call for the model name and an add call for the
                // leaf, and nothing of the tractor branch.
                var html = dao.GetOrderByLevelMarkGroupTree(parentNode, 0, tree, null, false, true, 3);
                Assert.Contains(string.Format("EditCarName('{0}','edit')", carName.Id), html);
                Assert.Contains(string.Format("AddCarName('{0}','create')", leaf.Id), html);
                Assert.DoesNotContain(tractorName.Name, html);
                html = dao.GetOrderByLevelMarkGroupTreeForUniversalSearch(parentNode, 0, tree, null, 3);
                Assert.Contains(string.Format("selectAllMark('{0}', '{1}')", carName.Id, leaf.Id), html);
                Assert.DoesNotContain(tractorName.Name, html);
                // A group name with markup is shown as text.
                Assert.Contains(System.Net.WebUtility.HtmlEncode(leaf.Name), html);
                Assert.DoesNotContain(leaf.Name, html);

                // Only the twin is checked, yet the merged item comes back checked, so one checked
                // id among its ids is enough.
                var checkedIds = new List<long> { twin.Id };
                var item = new MarkDAO(uow).Get(parentNode, tree, ref checkedIds, null).Single();
                Assert.Equal(new[] { mark.Id, twin.Id }, item.IdList.OrderBy(x => x));
                Assert.True(item.IsChecked);
                // Starting from the model-name node with the inspectorate given, both marks are
                // found.
                Assert.Equal(2, new MarkDAO(uow).Get(nameNode, tree, ref checkedIds, insp.Id).Single().IdList.Count);
                // Group nodes carry no inspectorate, so with an inspectorate given they select no mark.
                var groups = tree.Where(x => x.Type == MarkGroupType.MarkGroup).ToList();
                Assert.Empty(new MarkDAO(uow).Get(parentNode, groups, ref checkedIds, insp.Id));

                var webDao = new MarkWebDAO(uow);
                // Without an inspectorate, the parent yields one grouped item, for the leaf group.
                var grouped = webDao.GetGroupedMark(parentNode, tree, null, false, null);
                Assert.Equal(leaf.Id, grouped.Single().MarkGroupId);
                Assert.Equal(mark.Name, webDao.GetGroupedMark(nameNode, tree, insp.Id, false, null).Single().Name);
                Assert.Empty(webDao.GetGroupedMark(parentNode, groups, insp.Id, false, null));
                var ids = new List<long>();
                // The collector adds the ids of both same-named marks to ids.
                webDao.GetMarkIdForUniversalSearch(grouped, ref ids);
                Assert.Equal(new[] { mark.Id, twin.Id }, ids.OrderBy(x => x));
                // Both ids lead to one row, named after the shared mark name.
                Assert.Equal(mark.Name, dao.GetMarkGroupByMarkId(ids).Single().Name);

                // "к-7" matches "К-700" ignoring case, so the item with "Т-150" is dropped and the
                // rest are ordered by Name: А, Б.
                var list = new[] { "Б", "В", "А" }.Select(x => new MarkGroupedWeb { Name = x, CarName = x == "В" ? "Т-150" : "К-700" }).ToList();
                var search = new Dictionary<string, SearchItem> { { "CarName", new SearchItem { Value = "к-7" } } };
                Assert.Equal(new[] { "А", "Б" }, dao.GetFilteredAndOrderData(list, search, null, null, "Name").Select(x => x.Name));
            }
        }

        /// <summary>
        /// Exposes CarNameDAO's protected _list so the test can see what Load read.
        /// </summary>
        class LoadedCarNameDAO : CarNameDAO
        {
            public LoadedCarNameDAO(UnitOfWork uow) : base(uow) { }
            public List<CarName> Loaded { get { return _list; } }
        }

        [Fact]
        public void ModelNamesAreListedMovedAndDeactivated()
        {
            using (var uow = TestDatabase.Open())
            {
                var insp = Inspectorate(uow);
                var parent = Group(uow, MarkGroupConsts.RoadBuilding, false);
                var leaf = Group(uow, parent.Id);
                var used = CarName(uow, leaf, insp);
                var free = CarName(uow, leaf, insp);
                CarName(uow, leaf, insp, null, false);
                var central = CarName(uow, leaf, Inspectorate(uow, 0));
                Mark(uow, used, insp);
                MarkGroupDAO.RefreshStaticList();
                var dao = new LoadedCarNameDAO(uow);
                var group = MarkGroupDAO.GetFromStaticList(parent.Id);

                dao.Load();
                // Loaded model names come with their group attached.
                Assert.NotNull(dao.Loaded.Single(x => x.Id == used.Id).MarkGroup);
                // Given the parent group, the model names of its leaf are found: the two active
                // ones of the inspectorate, without the inactive or the code-0 one; the last flag
                // set adds the code-0 one.
                Assert.Equal(new[] { used.Id, free.Id }, dao.GetCarNamesInMarkGroup(group, insp.Id, true, false).Select(x => x.Id).OrderBy(x => x));
                Assert.Contains(dao.GetCarNamesInMarkGroup(group, insp.Id, true, true), x => x.Id == central.Id);
                // With these flags all three model names of the inspectorate count, the inactive
                // one included.
                Assert.Equal(3, dao.Get(group, insp, false, false, false).Count);
                Assert.Contains(dao.Get(group, insp, true, false, true), x => x.Id == central.Id);
                // No group gives no model names.
                Assert.Empty(dao.Get(null, insp, true, false, false));

                // A model name used by a mark is not deactivated: the error wraps another
                // ApplicationException, and the row stays active.
                var error = Assert.Throws<ApplicationException>(() => dao.DeactivateAndCommit(used.Id));
                Assert.IsType<ApplicationException>(error.InnerException);
                Assert.True(uow.DbSet<CarName>().Find(used.Id).IsActive);
                // The unused name is deactivated and then moved to the parent; a second unit of
                // work checks both changes were committed.
                dao.DeactivateAndCommit(free.Id);
                dao.ChangeMarkGroup(free.Id, parent.Id);
                using (var check = TestDatabase.Open())
                {
                    var moved = check.DbSet<CarName>().Find(free.Id);
                    Assert.False(moved.IsActive);
                    Assert.Equal(parent.Id, moved.MarkGroup_Id);
                }
            }
        }
    }
}
