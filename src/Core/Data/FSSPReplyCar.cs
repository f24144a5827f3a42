using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A machine of a debtor in a reply of the bailiff service, as the register held it.
    /// </summary>
    public class FSSPReplyCar
    {
        public long Id { get; set; }

        public long FSSPReplyItem_Id { get; set; }

        public virtual FSSPReplyItem FSSPReplyItem { get; set; }

        /// <summary>
        /// The machine of the decision that this one answers.
        /// </summary>
        public virtual FSSPRequestItemCar FSSPRequestItemCar { get; set; }

        public long? Car_Id { get; set; }

        public long? Inspector_Id { get; set; }

        public string Name { get; set; }

        public string Mark { get; set; }

        public string Category { get; set; }

        public int? OutputYear { get; set; }

        public string VIN { get; set; }

        public string ZalodNumber { get; set; }

        public string EngineNumber { get; set; }

        public string EngineKind { get; set; }

        public string TransmisionNumber { get; set; }

        public string MainAxleNumber { get; set; }

        public string OtherMfgNumber { get; set; }

        public string Color { get; set; }

        public string GRZ { get; set; }

        public string Svr { get; set; }

        public string Psm { get; set; }

        public string Checkup { get; set; }

        public DateTime? RegistrationDate { get; set; }

        public string Constraint { get; set; }

        public DateTime? ConstraintDate { get; set; }

        public DateTime? StealingDate { get; set; }

        public string Leasing { get; set; }

        public string LeasingAddress { get; set; }

        public string Notes { get; set; }

        public int RequireDoc { get; set; }

        public string RequiredDocNumber { get; set; }

        public string RequiredDocIssued { get; set; }

        public int HasStealed { get; set; }

        public int HasWritedOf { get; set; }

        public int HasRestricted { get; set; }

        public string DesignSpeed { get; set; }

        public string DesignWeight { get; set; }

        public string EngineVolume { get; set; }

        public string EnginePowerHp { get; set; }

        public string EnginePowerKwh { get; set; }

        public string Manufacturer { get; set; }

        /// <summary>
        /// The kind code of the machine: 22 tractor, 23 road-building, 24 other, 25 agricultural.
        /// </summary>
        public int? MachineKind { get; set; }

        public int? MachineSubkind { get; set; }

        /// <summary>
        /// 1 a trailer, 2 any other machine.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// The owner's address, name and INN, filled on reading from the person register.
        /// </summary>
        [NotMapped]
        public string Address { get; set; }

        [NotMapped]
        public string OwnerName { get; set; }

        [NotMapped]
        public string INN { get; set; }
    }
}
