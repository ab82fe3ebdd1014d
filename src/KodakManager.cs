/*
 * Exports customers to the Kodak interface one at a time through Api.ExportCustomer, and only
 * while the "CyroNor.Kodak.IsConnected" setting is true. The async entry point runs the same
 * synchronous loop on a thread-pool thread.
 */
using CyroNor.Kodak.Requests.Export;
using ERP.Database;
using ERP.Domain.Components;
using ERP.Domain;
using System.Threading.Tasks;
using ERP.Domain.Operations;
using System.Linq;
using System;

namespace CyroNor
{
    /// <summary>
    /// Gere les actions entre jalvovik et Kodak
    /// </summary>
    public class KodakManager
    {
        /// <summary>
        /// Evaluated from settings on each access rather than cached here.
        /// </summary>
        public static bool IsConnected => AppSettings.GetValue<bool>("CyroNor.Kodak.IsConnected");

        public static string FolderPath => AppSettings.GetValue("CyroNor.Kodak.FolderPath");

        public static async Task ExportCustomersAsync()
        {
            await Task.Run(() => ExportCustomers());
        }

        /// <summary>
        /// Exporte les clients Jalvovik dans le fichier d'interface Kodak
        /// </summary>
        public static void ExportCustomers()
        {
            if (!IsConnected) { return; }

            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // Only ids are loaded, and only for customers not flagged as deleted. The context
                // serves this query alone.
                var ids = dbContext.Customers.Where(x => !x.IsDeleted).Select(x => x.Id).ToList();
                foreach (var id in ids)
                {
                    ExportCustomer(id);
                }
            }
        }

        public static void ExportCustomer(int id)
        {
            // Checked again for each customer, so direct calls to this method are gated as well.
            if (!IsConnected) { return; }
            Api.ExportCustomer(id);
        }
    }
}
