using System;
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SqlClient;
using System.Transactions;

namespace IS.DaldeNia.DAL.Common
{
    /// <summary>
    /// Joins a unit of work to the TransactionScope around it. Mono's SqlClient cannot complete a
    /// scope it has enlisted a connection in, so the connection string says Enlist=false; instead a
    /// unit of work made inside a scope gets a connection of its own with a local transaction, which
    /// commits or rolls back with the scope and is closed then, after the unit of work is gone.
    /// </summary>
    internal class ScopeConnection : IEnlistmentNotification
    {
        private readonly SqlConnection _connection;
        private readonly SqlTransaction _transaction;

        static ScopeConnection()
        {
            new EnlistmentGuard();
        }

        private ScopeConnection(SqlConnection connection, System.Data.IsolationLevel isolationLevel)
        {
            _connection = connection;
            _transaction = connection.BeginTransaction(isolationLevel);
        }

        /// <summary>
        /// A context on the connection string, or, inside a scope, on a connection of its own whose
        /// transaction the scope commits.
        /// </summary>

        public static DaldeNiaContext NewContext(string connectionString)
        {
            var scope = Transaction.Current;
            if (scope == null)
                return new DaldeNiaContext(connectionString);
            var connection = new SqlConnection(connectionString);
            connection.Open();
            var joined = new ScopeConnection(connection,
                (System.Data.IsolationLevel)Enum.Parse(typeof(System.Data.IsolationLevel), scope.IsolationLevel.ToString()));
            scope.EnlistVolatile(joined, EnlistmentOptions.None);
            var context = new DaldeNiaContext(connection);
            context.Database.UseTransaction(joined._transaction);
            return context;
        }

        /// <summary>
        /// Commits when the scope completes; a failed commit aborts the scope.
        /// </summary>
        public void Prepare(PreparingEnlistment preparingEnlistment)
        {
            try
            {
                _transaction.Commit();
                _connection.Dispose();
                preparingEnlistment.Prepared();
            }
            catch (Exception ex)
            {
                preparingEnlistment.ForceRollback(ex);
            }
        }

        public void Commit(Enlistment enlistment)
        {
            enlistment.Done();
        }

        public void Rollback(Enlistment enlistment)
        {
            _connection.Dispose();
            enlistment.Done();
        }

        public void InDoubt(Enlistment enlistment)
        {
            _connection.Dispose();
            enlistment.Done();
        }

        /// <summary>
        /// EF6 enlists a connection it has not opened itself in the ambient transaction; a connection
        /// whose connection string says Enlist=false stays out. TransactionHandler registers itself.
        /// </summary>
        private class EnlistmentGuard : TransactionHandler
        {
            public override string BuildDatabaseInitializationScript()
            {
                return string.Empty;
            }

            public override void EnlistingTransaction(DbConnection connection, EnlistTransactionInterceptionContext interceptionContext)
            {
                if (!new SqlConnectionStringBuilder(connection.ConnectionString).Enlist)
                    interceptionContext.SuppressExecution();
            }
        }
    }
}
