using System.Configuration;
using System.Data.SQLite;
using Xunit;

// The settings and the console are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyroNor.Tests
{
    /// <summary>
    /// Changes the program's settings as the test host reads them, and makes databases from the
    /// shipped schema.
    /// </summary>
    public static class TestSettings
    {
        public static void SetAppSetting(string key, string value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// A null value removes the connection string.
        /// </summary>
        public static void SetConnectionString(string name, string value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.ConnectionStrings.ConnectionStrings.Remove(name);
            if (value != null)
            {
                config.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings(name, value));
            }
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("connectionStrings");
        }

        /// <summary>
        /// What the action writes to the console, from any thread.
        /// </summary>
        public static string CaptureConsole(Action action)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Makes a new database file from the schema, runs the seed SQL on it, and makes it the
        /// program's ERP database. Returns its connection string.
        /// </summary>
        public static string NewDatabase(string seedSql)
        {
            string path = Path.Combine(Path.GetTempPath(), "cyronor-" + Guid.NewGuid().ToString("N") + ".db");
            string connectionString = "Data Source=" + path;
            string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ERP", "Database", "Schema.sql"));

            using (var connection = new SQLiteConnection(connectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand(schema + seedSql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }

            SetConnectionString("ErpDatabaseContainer", connectionString);
            return connectionString;
        }
    }
}
