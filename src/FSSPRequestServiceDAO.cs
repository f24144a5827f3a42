/*
 * Reads and looks up FSSP request records on top of the generic DAO. The overridden view eagerly
 * loads the inspector with their inspectorate, the SPI resolutions and the cancelling inspector.
 * Both GetAll overloads query through that view, so their results carry those links. The status
 * check and the key lookups query the raw DbSet instead, and the lookups add only the inspector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Domain;
using IS.DaldeNia.Core.Data.UTM;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.DAL.Common;
using System.Linq.Expressions;

namespace IS.DaldeNia.DAL.NSI
{
   

    /// <summary>
    /// Data Access Object для сущности (Запрос в ФССП)
    /// </summary>
    public class FSSPRequestServiceDAO : AbstractDAO<FSSPRequestService>
    {
        public FSSPRequestServiceDAO(UnitOfWorkBase context) : base(context) { }

        /// <summary>
        /// Представление для выборки запросов с инспектором, постановлениями СПИ и инспектором, отменившим запрос
        /// </summary>
        protected override IQueryable<FSSPRequestService> DbSetView
        {
            // Every query built on DbSetView gets these three includes, so the GetAll results
            // expose inspector, inspectorate, resolutions and cancel inspector without further
            // loading.
            get { return DbSet.Include(x => x.Inspector.Inspectorate).Include(x => x.FSSPResolutionSPI).Include(x => x.CancelInspector); }
        }

        /// <summary>
        /// Limits requests to one inspectorate through the inspector's Inspectorate_Id and to an
        /// OperationDate window inclusive at both ends. It also loads the decision, violation, paid
        /// actions and each action's payment.
        /// </summary>
        public virtual List<FSSPRequestService> GetAll(long inspectorate_Id, DateTime? startDate, DateTime? endDate)
        {
            return
                DbSetView.Where(x => x.Inspector.Inspectorate_Id == inspectorate_Id && x.OperationDate >= startDate && x.OperationDate <= endDate)
                .Include(x => x.AdministrationViolationDecision.AdministrativeViolation.PaidAction.Select(e => e.Payment)).ToList();
        }
        
        public virtual List<FSSPRequestService> GetAll(DateTime? startDate, DateTime? endDate)
        {
            return DbSetView.Where(x => x.OperationDate >= startDate && x.OperationDate <= endDate).ToList();
        }
        
        /// <summary>
        /// Checks only the first request found for the decision. The result is true when that
        /// request's status is SendToFssp, GotSPI or CancelProcessing, and false when there is no
        /// request or it has any other status.
        /// </summary>
        public bool IsIssueSendedFSSP(long administrativeViolationDecision_Id)
        {
            var fsspRequest = DbSet.FirstOrDefault(x => x.AdministrativeViolationDecision_Id == administrativeViolationDecision_Id);

            if (fsspRequest != null
                && (fsspRequest.StatusType == Core.Data.Consts.NSI.FSSPRequestServiceConsts.SendToFssp
                    || fsspRequest.StatusType == Core.Data.Consts.NSI.FSSPRequestServiceConsts.GotSPI
                    || fsspRequest.StatusType == Core.Data.Consts.NSI.FSSPRequestServiceConsts.CancelProcessing))
                return true;

            return false;
        }
        /// <summary>
        /// Returns null when no request has this key, because FirstOrDefault is used. Any database
        /// error is rethrown as a plain Exception whose message appends
        /// ExceptionHelper.GetFullMessage of the cause.
        /// </summary>
        public FSSPRequestService GetByExternalKey(string externalKey)
        {
            try
            {
                return DbSet.Include(x => x.Inspector).FirstOrDefault(x => x.ExternalKey == externalKey);
            }
            catch(Exception e)
            {
                throw new Exception("Ошибка при запросе ФССП ИД по идентификатор externalKey." + ExceptionHelper.GetFullMessage(e));
            }
        }

        /// <summary>
        /// Unlike GetByExternalKey this uses First, so a missing MessageId also throws. That
        /// exception lands in the catch and is rethrown with the wrapped message.
        /// </summary>
        public FSSPRequestService GetByMessageId(string messageId)
        {
            try
            {
                return DbSet.Include(x => x.Inspector).First(x => x.MessageId == messageId);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при запросе ФССП ИД по идентификатор MessageId." + ExceptionHelper.GetFullMessage(e));
            }
        }
    }
}
