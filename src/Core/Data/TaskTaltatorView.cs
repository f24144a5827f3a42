/*
 * Row shape of the task view, marked NotMapped so Entity Framework creates no table for it. Status
 * holds the status as text rather than the TaskTaltatorStatus id that TaskTaltator uses.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// A row of vwTaskTaltator.
    /// </summary>
    [NotMapped]
    public class TaskTaltatorView
    {
        public long Id { get; set; }

        public string Number { get; set; }

        public DateTime Date { get; set; }

        public string Status { get; set; }

        public long? Inspector_Id { get; set; }

        public long? InspectorResponsible_Id { get; set; }
    }
}
