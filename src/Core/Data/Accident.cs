/*
 * An accident record: its date, an optional number, and optional links to an inspectorate, a
 * harm-to-health type and an accident type, each kept both as a nullable id and as a navigation
 * property.
 */
using System;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Core.Data
{
    /// <summary>
    /// An accident in the register.
    /// </summary>
    public class Accident
    {
        public long Id { get; set; }

        public long? Number { get; set; }

        public DateTime Date { get; set; }

        public long? Inspectorate_Id { get; set; }

        public virtual Inspectorate Inspectorate { get; set; }

        public long? AccidentHarmHealthType_Id { get; set; }

        public virtual AccidentHarmHealthType AccidentHarmHealthType { get; set; }

        public long? AccidentType_Id { get; set; }

        public virtual AccidentType AccidentType { get; set; }
    }
}
