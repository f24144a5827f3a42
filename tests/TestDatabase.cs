using System;
using System.Data.Entity;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IS.DaldeNia.DAL.NSI.Tests
{
    /// <summary>
    /// Points the session at the test database on the SQL Server stand-in (DALDENIA_SQL_SERVER,
    /// 127.0.0.1,14330 by default) and drops that database once, so the first unit of work
    /// creates it anew.
    /// </summary>
    public static class TestDatabase
    {
        static TestDatabase()
        {
            Current.ServerName = Environment.GetEnvironmentVariable("DALDENIA_SQL_SERVER") ?? "127.0.0.1,14330";
            Current.DatabaseName = "DaldeNiaTest";
            Current.DbAdminLogin = "sa";
            Current.DbAdminPassword = "sa";
            Database.Delete(UnitOfWork.ConnectionString);
        }

        public static UnitOfWork Open()
        {
            return new UnitOfWork(false);
        }

        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
