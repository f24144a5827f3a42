/*
 * Manages car-name reference entries, which belong to mark groups and inspectorates. Names are
 * filtered by a mark group subtree, an active flag and an inspectorate scope. The scope is either
 * the current inspectorate or the centralized reference, whose inspectorate has Code 0. Deletion
 * is a soft deactivation that is refused while active marks use the name. Regrouping commits
 * through a separate unit of work.
 */
namespace IS.DaldeNia.DAL.NSI
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Diagnostics;
    using System.Linq;

    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.DAL.Common;
    using IS.DaldeNia.Platform.Common;
    using IS.DaldeNia.Platform.Core.Data;
    using IS.DaldeNia.Platform.DAL.Common;

    public class CarNameDAO : AbstractDAO<CarName>
    {
        public CarNameDAO(UnitOfWorkBase context) : base(context)
        {
        }

        protected override IQueryable<CarName> DbSetView
        {
            get
            {
                // Loads MarkGroup and its CarType in one query.
                return DbSet.Include(x => x.MarkGroup.CarType);
            }
        }

        public void Load()
        {
            // Fills the base class's _list cache from DbSetView, with groups and car types loaded.
            _list = DbSetView.ToList();
        }

        /// <summary>
        /// Soft delete: sets IsActive to false and saves. Any failure, including the active-mark
        /// check, is rethrown with the generic deletion prefix placed before the inner message.
        /// </summary>
        public void DeactivateAndCommit(long id)
        {
            try
            {
                if (_unitOfWork.DbSet<Mark>().Any(x => x.CarName_Id == id && x.IsActive))
                    throw new ApplicationException("Невозможно удалить наименование. Существуют марки, которые его используют.");

                CarName carName = GetById(id);
                carName.IsActive = false;

                _unitOfWork.SaveChanges();
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ошибка при удалении записи. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Collects the Id of every group yielded by Walk over ChildMarkGroup, so names in any of
        /// those groups match. The result is an unexecuted query. When centralizedMarkReference is
        /// true, inspectorate_Id is ignored and only Code 0 names pass. onlyActive false lets
        /// inactive names through.
        /// </summary>
        public IQueryable<CarName> GetCarNamesInMarkGroup(MarkGroup markGroup, long inspectorate_Id, bool onlyActive, bool centralizedMarkReference)
        {
            Trace.Assert(markGroup != null, "Группа марок не может быть null.");

            List<long> selectedMarkGroupIdList = new List<long>();
            foreach (MarkGroup item in markGroup.Walk(x => x.ChildMarkGroup))
                selectedMarkGroupIdList.Add(item.Id);

            return DbSet
                    .Where(x =>
                        (!onlyActive || x.IsActive) &&
                        ((!centralizedMarkReference && x.Inspectorate.Id == inspectorate_Id) || (centralizedMarkReference && x.Inspectorate.Code == 0)) &&
                        selectedMarkGroupIdList.Contains(x.MarkGroup.Id));
        }

        /// <param name="curretnInsp">Может быть null только для главного филиала.</param>
        /// <param name="isMain">Признак главного отделения.</param>
        public List<CarName> Get(MarkGroup markGroup, Inspectorate curretnInsp, bool onlyActive, bool isMain, bool centralizedMarkReference)
        {
            // Outside the main branch, curretnInsp must be non-null. For the main branch with a
            // null inspectorate, the call becomes inspectorate 0 with centralization forced on, so
            // only Code 0 names return. A null markGroup yields an empty list.
            List<CarName> list;
            if (markGroup != null)
            {
                if (!isMain)
                {
                    if (!centralizedMarkReference)
                    {
                        list = GetCarNamesInMarkGroup(markGroup, curretnInsp.Id, onlyActive,
                            centralizedMarkReference).Where(x => x.Inspectorate.Id == curretnInsp.Id || x.Inspectorate.Code == 0).ToList();
                    }
                    else
                    {
                        list = GetCarNamesInMarkGroup(markGroup, curretnInsp.Id, onlyActive,
                            centralizedMarkReference).Where(x => x.Inspectorate.Code == 0).ToList();
                    }

                }
                else
                {
                    if (curretnInsp != null)
                    {
                        list = GetCarNamesInMarkGroup(markGroup, curretnInsp.Id, onlyActive, centralizedMarkReference)
                            .Where(x => x.Inspectorate.Id == curretnInsp.Id).ToList();
                    }
                    else
                    {
                        list = GetCarNamesInMarkGroup(markGroup, 0, onlyActive, true)
                            .Where(x => x.Inspectorate.Code == 0).ToList();
                    }

                }
            }
            else
            {
                list = new List<CarName>();
            }
            return list;
        }

        public void ChangeMarkGroup(long carName_Id, long markGroup_Id)
        {
            // Uses a new unit of work, not _unitOfWork, so the change is committed at once. Single
            // throws if no car name has that id.
            using (var context = new UnitOfWork(false))
            {
                var carName = context.DbSet<CarName>().Single(x => x.Id == carName_Id);
                carName.MarkGroup_Id = markGroup_Id;
                context.SaveChanges();
            }
        }
    }
}
