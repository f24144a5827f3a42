using System.Data.Entity;
using System.Data.SqlClient;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.Common
{
    /// <summary>
    /// The unit of work of the FIAS database DaldeNiaFIAS, on the server and login of UnitOfWork.
    /// Its model holds FiasAddressObjectSet alone; the database itself and its tables come from
    /// CreateFIASBase.sql (FiasDAO.CreateFiasDataBase), not from the model.
    /// </summary>
    public class FiasUnitOfWork : UnitOfWorkBase
    {
        public FiasUnitOfWork()
            : base(new FiasContext(ConnectionString))
        {
        }

        public static string ConnectionString
        {
            get { return new SqlConnectionStringBuilder(UnitOfWork.ConnectionString) { InitialCatalog = "DaldeNiaFIAS" }.ConnectionString; }
        }
    }

    public class FiasContext : DbContext
    {
        static FiasContext()
        {
            Database.SetInitializer<FiasContext>(null);
        }

        public FiasContext(string connectionString)
            : base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<FiasAddressObject>().ToTable("FiasAddressObjectSet");
        }
    }
}
