using System.Configuration;

namespace ERP.Domain.DatabaseContextManager
{
    /// <summary>
    /// Holds the connection string of the ERP database that every context of the program opens.
    /// </summary>
    public static class ConnectionStringsManager
    {
        /// <summary>
        /// Name of the entry of the program's connectionStrings that holds the ERP database.
        /// </summary>
        public const string ErpConnectionStringName = "ErpDatabaseContainer";

        public static string SelectedConnectionString { get; private set; }

        /// <summary>
        /// Selects the ERP database from the program's connectionStrings; a missing entry throws.
        /// </summary>
        public static void Init()
        {
            SelectedConnectionString = ConfigurationManager.ConnectionStrings[ErpConnectionStringName].ConnectionString;
        }
    }
}
