using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure.Internal;
using Npgsql.EntityFrameworkCore.PostgreSQL.Migrations;
using NORNEZA.Infrastructure.Core;
using System;
using System.Linq;

namespace NORNEZA.Migrations
{
    /// <summary>
    /// The one database context. Every entity class of the program is a table; table and column
    /// names are the class and property names in lower case, as the SQL of the jobs names them.
    /// </summary>
    public class MigrationContext : DbContext
    {
        private readonly string connectionString;

        static MigrationContext()
        {
            // A date never set (DateTime.MinValue) is stored as such, not as -infinity, whose
            // year or month the database cannot take.
            AppContext.SetSwitch("Npgsql.DisableDateTimeInfinityConversions", true);
        }

        public MigrationContext(string connectionString)
        {
            this.connectionString = connectionString;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseNpgsql(connectionString)
                .ReplaceService<IMigrationsSqlGenerator, NoForeignKeySqlGenerator>();
        }

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            // The code writes local DateTime.Now everywhere.
            configurationBuilder.Properties<DateTime>().HaveColumnType("timestamp without time zone");
            configurationBuilder.Properties<DateTime?>().HaveColumnType("timestamp without time zone");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            var entityTypes = typeof(MigrationContext).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(EntityBase).IsAssignableFrom(t));
            foreach (var type in entityTypes)
                modelBuilder.Entity(type);
            foreach (IMutableEntityType entity in modelBuilder.Model.GetEntityTypes())
            {
                entity.SetTableName(entity.ClrType.Name.ToLower());
                foreach (var property in entity.GetProperties())
                    property.SetColumnName(property.Name.ToLower());
            }
        }

        public DbSet<T> GetDbSet<T>() where T : class
        {
            return Set<T>();
        }

        public void AddEntity<T>(T entity) where T : class
        {
            Add(entity);
        }

        /// <summary>
        /// The schema holds no foreign-key constraints: jobs write keys that point at no row.
        /// </summary>
        private class NoForeignKeySqlGenerator : NpgsqlMigrationsSqlGenerator
        {
            public NoForeignKeySqlGenerator(MigrationsSqlGeneratorDependencies dependencies, INpgsqlSingletonOptions options)
                : base(dependencies, options)
            {
            }

            protected override void Generate(CreateTableOperation operation, IModel model, MigrationCommandListBuilder builder, bool terminate = true)
            {
                operation.ForeignKeys.Clear();
                base.Generate(operation, model, builder, terminate);
            }

            protected override void Generate(AddForeignKeyOperation operation, IModel model, MigrationCommandListBuilder builder, bool terminate = true)
            {
            }
        }
    }
}
