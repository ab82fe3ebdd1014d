namespace ERP.Database
{
    /// <summary>
    /// Entry point to the connection strings; hands on to ERP.Domain.DatabaseContextManager.
    /// </summary>
    public static class DatabaseContextManager
    {
        public static void InitConnectionsStrings()
        {
            ERP.Domain.DatabaseContextManager.ConnectionStringsManager.Init();
        }

        public static class ConnectionStringsManager
        {
            public static string SelectedConnectionString => ERP.Domain.DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString;
        }
    }
}
