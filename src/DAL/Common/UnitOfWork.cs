using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.Common
{
    /// <summary>
    /// The unit of work of the main database. The connection comes from Current, or from the
    /// connection string "DaldeNia" in the configuration when Current names no server. A missing
    /// database is created from the model, then the scripts in the Scripts folder add the views,
    /// functions and procedures, and the settings the code reads (data*.sql).
    /// </summary>
    public class UnitOfWork : UnitOfWorkBase
    {
        private static readonly HashSet<string> CheckedDatabases = new HashSet<string>();

        public UnitOfWork(bool lazyLoadingEnabled)
            : base(ScopeConnection.NewContext(ConnectionString))
        {
            _context.Configuration.LazyLoadingEnabled = lazyLoadingEnabled;
            lock (CheckedDatabases)
            {
                if (CheckedDatabases.Add(ConnectionString) && !_context.Database.Exists())
                    CreateDatabase();
            }
        }

        public static string ConnectionString
        {
            get
            {
                if (string.IsNullOrEmpty(Current.ServerName))
                    return ConfigurationManager.ConnectionStrings["DaldeNia"].ConnectionString;
                return new SqlConnectionStringBuilder
                {
                    DataSource = Current.ServerName,
                    InitialCatalog = Current.DatabaseName,
                    UserID = Current.DbAdminLogin,
                    Password = Current.DbAdminPassword,
                    Enlist = false
                }.ConnectionString;
            }
        }

        private void CreateDatabase()
        {
            ((IObjectContextAdapter)_context).ObjectContext.CreateDatabase();
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts");
            var scripts = new[] { "vw*.sql", "fn*.sql", "sp*.sql", "data*.sql" }.SelectMany(x => Directory.GetFiles(folder, x).OrderBy(f => f));
            foreach (var script in scripts)
            {
                foreach (var batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (!string.IsNullOrWhiteSpace(batch))
                        _context.Database.ExecuteSqlCommand(batch);
                }
            }
        }
    }

    /// <summary>
    /// The EF6 model: every entity of the Core.Data namespaces, in table [Entity]Set (a derived
    /// entity in [Base]Set_[Entity]), with foreign keys in the [Navigation]_Id properties.
    /// </summary>
    public class DaldeNiaContext : DbContext
    {
        static DaldeNiaContext()
        {
            Database.SetInitializer<DaldeNiaContext>(null);
        }

        public DaldeNiaContext(string connectionString)
            : base(connectionString)
        {
        }

        public DaldeNiaContext(System.Data.Common.DbConnection connection)
            : base(connection, false)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            var entities = typeof(DaldeNiaContext).Assembly.GetTypes().Where(t => t.IsClass && t.Namespace != null
                && (t.Namespace.StartsWith("IS.DaldeNia.Core.Data") || t.Namespace.StartsWith("IS.DaldeNia.Platform.Core.Data"))
                && t.GetProperty("Id") != null
                && !t.IsDefined(typeof(System.ComponentModel.DataAnnotations.Schema.NotMappedAttribute), false));
            foreach (var type in entities)
                modelBuilder.RegisterEntityType(type);
            modelBuilder.Types().Configure(c => c.ToTable(TableName(c.ClrType)));
            modelBuilder.Conventions.Add(new NavigationIdForeignKeyConvention());
            // A mark keeps the request it was created by, apart from the requests that name it.
            modelBuilder.Entity<Mark>().HasOptional(x => x.AddMarkRequest).WithMany().HasForeignKey(x => x.AddMarkRequest_Id);
            modelBuilder.Entity<AddMarkRequest>().HasOptional(x => x.Mark).WithMany().HasForeignKey(x => x.Mark_Id);
            // Every person has a region (Region_Id is not nullable).
            modelBuilder.Entity<Person>().HasRequired(x => x.Region).WithMany().HasForeignKey(x => x.Region_Id);
            // A reply keeps the key of the request it answers, and so do its items, cars and licence.
            modelBuilder.Entity<FSSPRequest>().HasOptional(x => x.FSSPReply).WithOptionalPrincipal().Map(m => m.MapKey("FSSPRequest_Id"));
            modelBuilder.Entity<FSSPRequestItem>().HasOptional(x => x.FSSPReplyItem).WithOptionalPrincipal(x => x.FSSPRequestItem).Map(m => m.MapKey("FSSPRequestItem_Id"));
            modelBuilder.Entity<FSSPRequestItem>().HasMany(x => x.FSSPRequestItemCar).WithRequired().Map(m => m.MapKey("FSSPRequestItem_Id"));
            modelBuilder.Entity<FSSPRequestItem>().HasRequired(x => x.FSSPRequest).WithMany(x => x.FSSPRequestItem).HasForeignKey(x => x.FSSPRequest_Id);
            modelBuilder.Entity<FSSPReplyCar>().HasRequired(x => x.FSSPReplyItem).WithMany(x => x.FSSPReplyCar).HasForeignKey(x => x.FSSPReplyItem_Id);
            modelBuilder.Entity<FSSPRequestItemCar>().HasOptional(x => x.FSSPReplyCar).WithOptionalPrincipal(x => x.FSSPRequestItemCar).Map(m => m.MapKey("FSSPRequestItemCar_Id"));
            modelBuilder.Entity<FSSPReplyItem>().HasOptional(x => x.FSSPReplyUtm).WithOptionalPrincipal(x => x.FSSPReplyItem).Map(m => m.MapKey("FSSPReplyItem_Id")).WillCascadeOnDelete();
        }

        private static string TableName(Type type)
        {
            var root = type;
            while (root.BaseType != typeof(object))
                root = root.BaseType;
            return root == type ? type.Name + "Set" : root.Name + "Set_" + type.Name;
        }

        /// <summary>
        /// Takes [Navigation]_Id as the foreign key of the navigation property [Navigation].
        /// </summary>
        private class NavigationIdForeignKeyConvention : ForeignKeyDiscoveryConvention
        {
            protected override bool MatchDependentKeyProperty(AssociationType associationType, AssociationEndMember dependentAssociationEnd,
                EdmProperty dependentProperty, EntityType principalEntityType, EdmProperty principalKeyProperty)
            {
                var navigation = dependentAssociationEnd.GetEntityType().NavigationProperties
                    .FirstOrDefault(n => n.RelationshipType == associationType && n.FromEndMember == dependentAssociationEnd);
                return navigation != null
                    && string.Equals(dependentProperty.Name, navigation.Name + "_" + principalKeyProperty.Name, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
