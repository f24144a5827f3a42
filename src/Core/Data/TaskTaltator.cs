using System;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A TALTATOR task of an inspector, with the inspector responsible for it.
    /// </summary>
    public class TaskTaltator
    {
        public long Id { get; set; }

        public string Number { get; set; }

        public DateTime Date { get; set; }

        public long? TaskTaltatorStatus_Id { get; set; }

        public virtual TaskTaltatorStatus TaskTaltatorStatus { get; set; }

        public long? Inspector_Id { get; set; }

        public virtual Inspector Inspector { get; set; }

        public long? InspectorResponsible_Id { get; set; }
    }
}
