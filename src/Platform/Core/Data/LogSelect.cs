using System;

namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>
    /// A selection from a register: who selected what, with which parameters, and when.
    /// </summary>
    public class LogSelect
    {
        public long Id { get; set; }

        public DateTime Date { get; set; }

        public long? Inspector_Id { get; set; }

        public string Report { get; set; }

        public string Parameters { get; set; }
    }
}
