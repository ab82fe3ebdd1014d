/*
 * Console entry point that initialises connection strings and loads the multi-BOM with id 82
 * together with its components. It builds an estimate hub from that multi-BOM, then runs its
 * initialisation and a lot addition with the argument 5000, blocking until each finishes.
 */
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Estimates;
using System.Data.Entity;
using System.Linq;

namespace CyroNor
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            DatabaseContextManager.InitConnectionsStrings();

            DatabaseContextManager.InitConnectionsStrings();

            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // First throws if no multi-BOM has id 82. Include loads its components in the same
                // query.
                var multiBom = dbContext.MultiBoms.Where(x => x.Id == 82).Include(x => x.MultiBomComponents).First();
                var estimateHub = new MultiEstimateHub(multiBom);

                // RunSync blocks here, so Initialize completes before AddLotAsync starts.
                AsyncHelpers.RunSync(() => estimateHub.Initialize());

                AsyncHelpers.RunSync(() => estimateHub.AddLotAsync(5000));
            }
        }

        private static void TestPMOne()
        {
            DatabaseContextManager.InitConnectionsStrings();

            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                AsyncHelpers.RunSync(() => PMOne.PMOneManager.ImportRolls(0));
            }
        }
    }
}
