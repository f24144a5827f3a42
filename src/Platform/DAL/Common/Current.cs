using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// The session: where the database is, and who works in it.
    /// </summary>
    public static class Current
    {
        public static string ServerName { get; set; }

        public static string DatabaseName { get; set; }

        public static string DbAdminLogin { get; set; }

        public static string DbAdminPassword { get; set; }

        public static long? Inspectorate_Id { get; set; }

        public static long? Inspector_Id { get; set; }

        public static Inspectorate Inspectorate { get; set; }

        public static Inspector Inspector { get; set; }

        /// <summary>
        /// The session works in the main inspectorate.
        /// </summary>
        public static bool IsMain { get; set; }

        public static bool IsUniversal { get; set; }
    }
}
