using System;
using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A debtor in a request of the bailiff service, with the machines a decision names.
    /// </summary>
    public class FSSPRequestItem
    {
        public long Id { get; set; }

        public long FSSPRequest_Id { get; set; }

        public virtual FSSPRequest FSSPRequest { get; set; }

        public long? Inspector_Id { get; set; }

        public virtual Inspector Inspector { get; set; }

        public string Unicode { get; set; }

        public string UserName { get; set; }

        public DateTime? RequestDate { get; set; }

        /// <summary>
        /// The key of the debtor in the bailiff service; the items of one debtor share it.
        /// </summary>
        public string PersonKey { get; set; }

        public string Name { get; set; }

        public string INN { get; set; }

        public DateTime? BirthDate { get; set; }

        public bool? IsFiz { get; set; }

        public bool IsFindedOnINN { get; set; }

        public bool IsFindedOnNameAndBirthDate { get; set; }

        public bool IsEditingByUser { get; set; }

        /// <summary>
        /// The number of the enforcement proceedings.
        /// </summary>
        public string NumIsp { get; set; }

        /// <summary>
        /// One of RequestByDecisionTypeConsts.
        /// </summary>
        public long? RequestByDecisionType_Id { get; set; }

        public virtual ICollection<FSSPRequestItemCar> FSSPRequestItemCar { get; set; }

        /// <summary>
        /// The reply on this debtor (it keeps the item's key).
        /// </summary>
        public virtual FSSPReplyItem FSSPReplyItem { get; set; }
    }
}
