using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>
    /// Unit of work: one database context shared by the DAOs that take it.
    /// </summary>
    public abstract class UnitOfWorkBase : IDisposable
    {
        public DbContext _context;

        protected UnitOfWorkBase(DbContext context)
        {
            _context = context;
        }

        public DbSet<T> DbSet<T>() where T : class
        {
            return _context.Set<T>();
        }

        /// <summary>
        /// Runs a query whose {n} placeholders become SQL parameters.
        /// </summary>
        public List<T> ExecuteQuery<T>(string sql, params object[] parameters)
        {
            return _context.Database.SqlQuery<T>(sql, parameters).ToList();
        }

        /// <summary>
        /// Runs a query already built by BuildQueryString.
        /// </summary>
        public List<T> ExecuteQueryWithoutBuildQuery<T>(string sql)
        {
            return _context.Database.SqlQuery<T>(sql).ToList();
        }

        /// <summary>
        /// Puts the values into the {n} placeholders as SQL literals.
        /// </summary>
        public string BuildQueryString(string sql, params object[] parameters)
        {
            if (parameters == null || parameters.Length == 0)
                return sql;
            return string.Format(sql, parameters.Select(ToSqlLiteral).ToArray());
        }

        private static object ToSqlLiteral(object value)
        {
            if (value == null)
                return "NULL";
            if (value is bool)
                return (bool)value ? "1" : "0";
            if (value is DateTime)
                return "'" + ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
            if (value is string)
                return "N'" + ((string)value).Replace("'", "''") + "'";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public int ExecuteCommand(string sql)
        {
            return _context.Database.ExecuteSqlCommand(sql);
        }

        public int SaveChanges()
        {
            return _context.SaveChanges();
        }

        /// <summary>
        /// Saves without validating the entities.
        /// </summary>
        public int SaveChangesWithoutCheck()
        {
            var validate = _context.Configuration.ValidateOnSaveEnabled;
            _context.Configuration.ValidateOnSaveEnabled = false;
            try
            {
                return _context.SaveChanges();
            }
            finally
            {
                _context.Configuration.ValidateOnSaveEnabled = validate;
            }
        }

        /// <summary>
        /// Switches automatic change detection on or off.
        /// </summary>
        public void TrackerEnabled(bool enabled)
        {
            _context.Configuration.AutoDetectChangesEnabled = enabled;
        }

        public void Dispose()
        {
            _context.Dispose();
        }
    }
}
