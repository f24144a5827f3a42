/*
 * Reads the cars listed in FSSP replies for a request item, either by querying the database or
 * from entities the unit of work already tracks. Get finds the reply item for one request item and
 * returns its cars. GetWithOwner gathers cars across the whole request for the same person key,
 * then copies owner name, address and INN from each reply item's person. GetWithOwnerWithPaging
 * builds on GetWithOwner, can keep only cars of listed persons, and then filters, counts, sorts
 * and pages in memory. In Get and GetWithOwner, a non-empty DbSet.Local switches matching to
 * tracked entities.
 */
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using IS.DaldeNia.DAL.Common;

namespace IS.DaldeNia.DAL.NSI
{
  public class FSSPReplyCarDAO : AbstractDAO<FSSPReplyCar>
    {
        public FSSPReplyCarDAO(UnitOfWorkBase context) : base(context)
        {
        }

        /// <summary>
        /// Returns an empty list when no reply item refers to the request item. Only the first
        /// matching reply item is used in the database branch.
        /// </summary>
        public List<FSSPReplyCar> Get(long FSSPRequestItem_Id)
        {
            FSSPReplyItem fsspReplyItem =
                _unitOfWork.DbSet<FSSPReplyItem>()
                    .Include(x => x.FSSPReply)
                    .Where(x => x.FSSPRequestItem.Id == FSSPRequestItem_Id)
                    .FirstOrDefault();
            if (fsspReplyItem!=null)
            {
                // An empty Local set means nothing is tracked, so the database is queried by reply
                // item id. Otherwise the tracked cars, which may include unsaved ones, are
                // searched in memory.
                if (DbSet.Local.Count == 0)
                {
                    return DbSetView.Where(x => x.FSSPReplyItem.Id == fsspReplyItem.Id).ToList();
                }

                // The request item is loaded through a separate non-tracking unit of work to match
                // cars on request and person key rather than on the single reply item found above.
                // Tracked cars without a loaded request item are skipped, as in GetWithOwner.
                FSSPRequestItem requestItem;
                using (var unitOfWork = new UnitOfWork(false))
                {
                    requestItem = new FSSPRequestItemDAO(unitOfWork).GetByIdWithItems(FSSPRequestItem_Id);
                }
                return DbSet.Local.Where(x => x.FSSPReplyItem != null && x.FSSPReplyItem.FSSPRequestItem != null && x.FSSPReplyItem.FSSPRequestItem.FSSPRequest.Id == requestItem.FSSPRequest.Id && x.FSSPReplyItem.FSSPRequestItem.PersonKey == requestItem.PersonKey).ToList();
            }

            return new List<FSSPReplyCar>();
        }

        /// <summary>
        /// Returns null when no car has the id. The car comes with its reply item and that item's
        /// request item loaded. Any failure is rethrown as ApplicationException, with the view type
        /// and the original message joined into the text.
        /// </summary>
        public FSSPReplyCar GetByIdWithReplyItem(long id)
        {
            try
            {
                return
                DbSetView.Where(x => x.Id == id).Include(x => x.FSSPReplyItem.FSSPRequestItem).FirstOrDefault();
            }
            catch (System.Exception err)
            {
                throw new System.ApplicationException(string.Format("Ошибка при получение объекта {0}.{1}", DbSetView.GetType(), err.Message));
            }
        }

        /// <summary>
        /// A null request item gives an empty list. Cars match when their reply item's request item
        /// belongs to the same FSSPRequest and has the same PersonKey, so cars from several request
        /// items for one person are combined.
        /// </summary>
        public List<FSSPReplyCar> GetWithOwner(FSSPRequestItem fsspRequestItem)
        {
          if (fsspRequestItem != null)
          {
            List<FSSPReplyCar> listCars = new List<FSSPReplyCar>();
            if (DbSet.Local.Count == 0)
            {
               // The database branch eager-loads the reply item and the request-item car for each
               // match.
               listCars =
                    DbSet.Include(x => x.FSSPReplyItem).Include(x => x.FSSPRequestItemCar).Where(x => x.FSSPReplyItem.FSSPRequestItem.FSSPRequest.Id == fsspRequestItem.FSSPRequest.Id && x.FSSPReplyItem.FSSPRequestItem.PersonKey == fsspRequestItem.PersonKey).ToList();
            }
            else
            {   
                    // Tracked cars may lack a reply item or a loaded request item, so those are
                    // skipped before comparing request and person key.
                    listCars = DbSet.Local.Where(x => x.FSSPReplyItem != null && x.FSSPReplyItem.FSSPRequestItem != null && x.FSSPReplyItem.FSSPRequestItem.FSSPRequest.Id == fsspRequestItem.FSSPRequest.Id && x.FSSPReplyItem.FSSPRequestItem.PersonKey == fsspRequestItem.PersonKey).ToList();
            }

            // Owner details are read through a separate unit of work and copied onto the cars;
            // Address, OwnerName and INN are only filled where the reply item has a person. It loads
            // lazily, so the address reads the person's region.
            using (var unitOfWork = new UnitOfWork(true))
            {
            var requestItemList = new FSSPRequestItemDAO(unitOfWork).Get(fsspRequestItem.FSSPRequest.Id, false).Where(x => x.PersonKey == fsspRequestItem.PersonKey).ToList();
              PersonDAO pDAO = new PersonDAO(unitOfWork);
              foreach (FSSPReplyCar fsspReplyCar in listCars)
              {
                  // Cars without a reply item, or whose reply item has no Person_Id, are returned
                  // with their owner fields left as they were.
                  if (fsspReplyCar.FSSPReplyItem!=null)
                  if (fsspReplyCar.FSSPReplyItem.Person_Id != null)
                  {
                    Person person = pDAO.GetById(fsspReplyCar.FSSPReplyItem.Person_Id.Value);
                    fsspReplyCar.Address = person.FullAddress;
                    fsspReplyCar.OwnerName = person.Fullname;
                    fsspReplyCar.INN = person.Inn;
                  }
              }
            }
            return listCars;
          }

          return new List<FSSPReplyCar>();
        }

        /// <summary>
        /// The count out-parameter receives the number of cars after the person and search filters.
        /// The returned list is one page of that. For example, with 25 filtered cars, start 20 and
        /// limit 10, five cars come back and count is 25.
        /// </summary>
        public List<FSSPReplyCar> GetWithOwnerWithPaging(FSSPRequestItem fsspRequestItem, int start, int limit, string sort, System.Collections.Generic.IDictionary<string, Platform.Core.Data.Infrastructure.ParamQuery.SearchItem> searchDictionary, System.Collections.Generic.IDictionary<string, string> searchTypeDictionary, out int count, List<long> personIds, bool edited)
        {

            List<FSSPReplyCar> listCars = GetWithOwner(fsspRequestItem);
            List<PersonView> listPersons = new List<PersonView>();
            List<FSSPReplyCar> listFiltredCars = new List<FSSPReplyCar>();
            // Person filtering applies when personIds is given or edited is true. With edited true
            // and personIds null, the id list becomes empty, so no car passes and the result is
            // empty.
            if ((personIds != null) || (edited))
            {
                if (personIds == null)
                    personIds = new List<long>();

                using (var unitOfWork = new UnitOfWork(false))
                {
                    PersonViewDAO pvDAO = new PersonViewDAO(unitOfWork);
                    foreach (long id in personIds)
                    {
                        listPersons.Add(pvDAO.GetById(id));
                    }
                }

                foreach (FSSPReplyCar fsspReplyCar in listCars)
                {
                    // In this branch, cars whose reply item has no person id are dropped.
                    if (fsspReplyCar.FSSPReplyItem.Person_Id.HasValue)
                    {
                        if (personIds.Contains(fsspReplyCar.FSSPReplyItem.Person_Id.Value))
                        {
                            listFiltredCars.Add(fsspReplyCar);
                        }
                    }
                }
            }
            else
            {
                listFiltredCars = listCars;
            }

            // Count is taken after the person and search filters, before paging.
            listFiltredCars = listFiltredCars.WhereDynamic(searchDictionary, searchTypeDictionary).ToList();
            count = listFiltredCars.Count;
            // Sorting happens before Skip and Take, so each page is cut from the ordered list. For
            // example, start 20 and limit 10 yield the 21st to 30th cars.
            listFiltredCars = listFiltredCars.OrderDynamic(sort, "EngineNumber:true").Skip(start).Take(limit).ToList();

            return listFiltredCars;
        }
    }
}
