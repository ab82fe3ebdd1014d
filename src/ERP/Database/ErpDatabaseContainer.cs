/*
 * Entity Framework 6 context over a SQLite database, with one set per mapped class. The attribute
 * on the container makes EF build it with ErpDatabaseConfiguration, which registers the SQLite
 * provider and switches off database initialization. Callers build a short-lived container from a
 * connection string, such as ConnectionStringsManager.SelectedConnectionString, and dispose it
 * when done.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace ERP.Database
{
    /// <summary>
    /// The ERP database, mapped code-first onto an existing schema (ERP/Database/Schema.sql).
    /// </summary>
    [DbConfigurationType(typeof(ErpDatabaseConfiguration))]
    public class ErpDatabaseContainer : DbContext
    {
        /// <summary>
        /// The true argument gives the context ownership of the new SQLiteConnection, so disposing
        /// the context also disposes the connection.
        /// </summary>
        public ErpDatabaseContainer(string connectionString)
            : base(new SQLiteConnection(connectionString), true)
        {
        }

        public DbSet<MultiBom> MultiBoms { get; set; }
        public DbSet<MultiBomComponent> MultiBomComponents { get; set; }
        public DbSet<Bom> Boms { get; set; }
        public DbSet<Deposit> Deposits { get; set; }
        public DbSet<DepositLocation> DepositLocations { get; set; }
        public DbSet<Supplier> Suppliers { get; set; }
        public DbSet<Machine> Machines { get; set; }
        public DbSet<TransactionType> TransactionTypes { get; set; }
        public DbSet<Product> Products { get; set; }
        public DbSet<ProductTransaction> ProductTransactions { get; set; }
        public DbSet<ProductTransactionRow> ProductTransactionRows { get; set; }
        public DbSet<ProductTransactionRowPallet> ProductTransactionRowPallets { get; set; }
        public DbSet<Pallet> Pallets { get; set; }
    }

    /// <summary>
    /// Registers the SQLite provider; the schema is not created by Entity Framework.
    /// </summary>
    public class ErpDatabaseConfiguration : DbConfiguration
    {
        public ErpDatabaseConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            // With a null initializer EF runs no initializer at all, not even the model
            // compatibility check, so a mismatch between these classes and the tables surfaces
            // only as a SQLite error when a query runs.
            SetDatabaseInitializer<ErpDatabaseContainer>(null);
        }
    }
}
