using CyroNor.PMOne;
using ERP.Database;
using ERP.Domain.DatabaseContextManager;
using Microsoft.AspNetCore.Builder;
using System.Reflection;
using Xunit;

namespace CyroNor.Tests
{
    public class PMOneTests : IAsyncLifetime
    {
        /// <summary>
        /// Supplies every code the rolls refer to: deposit D01 with location 7, supplier S01,
        /// machine M01, type IN and products 10 and 11. M01X exists only as a deposit code, so
        /// looking it up as a machine finds nothing.
        /// </summary>
        private const string Seed = @"
            INSERT INTO Deposits (Id, Code) VALUES (1, 'D01'), (2, 'M01X');
            INSERT INTO DepositLocations (Id, DepositId, Code, Description, LocationTypeId) VALUES (7, 1, 'L1', 'L1', 92);
            INSERT INTO Suppliers (Id, Code) VALUES (3, 'S01');
            INSERT INTO Machines (Id, Code) VALUES (4, 'M01');
            INSERT INTO TransactionTypes (Id, Code) VALUES (5, 'IN');
            INSERT INTO Products (Id, Code, ProductCategoryId, Description1, Dimension1, MainMeasureUnitId, AlternativeMeasureUnitId)
                VALUES (10, 'P10', 1, 'ROLL 10', 1200, 2, 3), (11, 'P11', 1, 'ROLL 11', 1400, 2, 3);";

        /// <summary>
        /// Kept so DisposeAsync can stop the service after each test; it stays null if a test fails
        /// before the service starts.
        /// </summary>
        private WebApplication _service;

        public Task InitializeAsync() => Task.CompletedTask;

        public async Task DisposeAsync()
        {
            if (_service != null)
            {
                await _service.DisposeAsync();
            }
        }

        /// <summary>
        /// Builds one roll as a JSON object. Sscc and ExternalReference come from the barcode, so
        /// R2 gives SSCCR2. The fixed DocumentNumber "1234" is what the tests expect to see booked
        /// as "1234D01" for deposit D01.
        /// </summary>
        private static string _roll(string barcode, int productionOrderRowId, int productId, double quantity, string depositCode = "D01", string machineCode = "M01", string supplierCode = "S01")
        {
            return $@"{{ ""Barcode"": ""{barcode}"", ""Sscc"": ""SSCC{barcode}"", ""ExternalReference"": ""EXT{barcode}"",
                ""DocumentNumber"": ""1234"", ""DocumentDate"": ""2026-12-01T00:00:00"", ""DepositCode"": ""{depositCode}"",
                ""SupplierCode"": ""{supplierCode}"", ""MachineCode"": ""{machineCode}"", ""TransactionTypeCode"": ""IN"",
                ""ProductionOrderRowId"": {productionOrderRowId}, ""ProductId"": {productId}, ""Quantity"": {quantity},
                ""ProductionDateTime"": ""2026-12-01T06:30:00"" }}";
        }

        /// <summary>
        /// Starts the PMOne stand-in with these rolls, points the program at it and makes a new
        /// database.
        /// </summary>
        private async Task _start(params string[] rolls)
        {
            string rollsFile = Path.GetTempFileName();
            File.WriteAllText(rollsFile, "[" + string.Join(",", rolls) + "]");
            // The service address is read back from Urls rather than built from the port number
            // passed in.
            _service = await Stubs.PMOneService.StartAsync(rollsFile, 0);
            TestSettings.SetAppSetting("CyroNor.PMOne.Domain", _service.Urls.First());
            TestSettings.NewDatabase(Seed);
            // Runs after NewDatabase so the program picks up the connection string that was just
            // written.
            ERP.Database.DatabaseContextManager.InitConnectionsStrings();
        }

        [Fact]
        public async Task TestPMOne_BooksOneDocumentWithARowPerProductionOrderRowAndConfirmsTheRolls()
        {
            await _start(_roll("R1", 501, 10, 100.5), _roll("R2", 501, 10, 99.5), _roll("R3", 502, 11, 80));

            // TestPMOne is non-public and static, so it is found by reflection and invoked without
            // an instance or arguments.
            MethodInfo testPMOne = typeof(ErpDatabaseContainer).Assembly.GetType("CyroNor.Program").GetMethod("TestPMOne", BindingFlags.NonPublic | BindingFlags.Static);
            testPMOne.Invoke(null, null);

            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                ProductTransaction productTransaction = dbContext.ProductTransactions.Single();
                Assert.Equal("1234D01", productTransaction.DocumentNumber);
                Assert.Equal((1, 3, 4, 5, 1), (productTransaction.DepositId, productTransaction.SupplierId, productTransaction.MachineId, productTransaction.TransactionTypeId, productTransaction.StateId));

                var rows = dbContext.ProductTransactionRows.Include("ProductTransactionRowPallets.Pallet").OrderBy(x => x.RowNumber).ToList();
                Assert.Equal(new[] { 1, 2 }, rows.Select(x => x.RowNumber));
                Assert.Equal(new int?[] { 501, 502 }, rows.Select(x => x.ProductionOrderRowId));
                // R1 and R2 share production order row 501, so they merge into row 1 with 100.5 +
                // 99.5 = 200 and two UDCs. R3 alone gives row 2 with 80 and one UDC.
                Assert.Equal(new[] { 200m, 80m }, rows.Select(x => x.MainQuantity));
                Assert.Equal(new[] { 2, 1 }, rows.Select(x => x.UdcNumber));
                Assert.Equal("ROLL 10", rows[0].Description1);

                Assert.Equal(3, dbContext.Pallets.Count());
                Assert.Equal(3, dbContext.ProductTransactionRowPallets.Count());
                Pallet pallet = rows[0].ProductTransactionRowPallets.Select(x => x.Pallet).Single(x => x.Barcode == "R2");
                // Each roll becomes its own pallet, linked to the row it was booked on and keeping
                // its SSCC, quantity, deposit location 7 and original production order row.
                Assert.Equal(("SSCCR2", 99.5m, 7, rows[0].Id, 501), (pallet.Sscc, pallet.Quantity, pallet.DepositLocationId, pallet.InboundProductTransactionRowId.Value, pallet.OriginalProductionOrderRowId.Value));
            }

            // An empty list means every roll was confirmed back to the service.
            Assert.Empty(await PMOne.Requests.Api.GetRolls());
        }

        [Fact]
        public async Task ImportRolls_Mode1_FetchesAndConfirmsThroughTheApisRoutes()
        {
            await _start(_roll("R1", 501, 10, 100));

            bool result = false;
            // The capture takes an Action, so ImportRolls is awaited synchronously inside it, and
            // the log is then searched for the routes that were called.
            string log = TestSettings.CaptureConsole(() => result = PMOneManager.ImportRolls(1).GetAwaiter().GetResult());

            Assert.True(result);
            // Mode 1 must fetch and confirm only through the APIS_ routes; the plain GetRolls and
            // ReadRoll routes must not appear.
            Assert.Contains("PMOne GET /APIS_GetRolls", log);
            Assert.Contains("PMOne POST /APIS_ReadRoll?barcode=R1", log);
            Assert.DoesNotContain("PMOne GET /GetRolls", log);
            Assert.DoesNotContain("PMOne POST /ReadRoll", log);
            Assert.Empty(await PMOne.Requests.Api.APIS_GetRolls());
        }

        [Fact]
        public async Task ReadRoll_BarcodeTheServiceDoesNotHold_Throws()
        {
            await _start(_roll("R1", 501, 10, 100));

            // The service never held R9, so ReadRoll fails with a plain Exception whose message
            // starts with the not-found status.
            var error = await Assert.ThrowsAsync<Exception>(() => PMOne.Requests.Api.ReadRoll("R9"));
            Assert.StartsWith("Api Error NotFound", error.Message);
        }

        [Theory]
        [InlineData("D99", "M01", "ERROR PARSING! MISSING DEPOSIT D99")]
        [InlineData("D01", "M01X", "ERROR PARSING! MISSING MACHINE M01X")]
        public async Task ImportRolls_UnknownCode_BooksAndConfirmsNothing(string depositCode, string machineCode, string message)
        {
            // Both rolls carry the same unknown code, so the whole import must fail rather than
            // book part of it.
            await _start(_roll("R1", 501, 10, 100, depositCode, machineCode), _roll("R2", 501, 10, 100, depositCode, machineCode));

            bool result = true;
            string log = TestSettings.CaptureConsole(() => result = PMOneManager.ImportRolls(0).GetAwaiter().GetResult());

            Assert.False(result);
            Assert.Contains(message, log);
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                Assert.Empty(dbContext.ProductTransactions);
                Assert.Empty(dbContext.Pallets);
            }
            // Both rolls are still held, so neither was confirmed.
            Assert.Equal(2, (await PMOne.Requests.Api.GetRolls()).Count);
        }

        [Fact]
        public async Task ImportRolls_NoNewRolls_ReturnsWithNothingBooked()
        {
            await _start();

            // An empty roll list still counts as success.
            Assert.True(await PMOneManager.ImportRolls(0));
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                Assert.Empty(dbContext.ProductTransactions);
            }
        }

        [Theory]
        [InlineData("", "M01", null, 4)]
        [InlineData("S01", "", 3, null)]
        public async Task ImportRolls_EmptySupplierOrMachineCode_BooksANewDocumentWithoutIt(string supplierCode, string machineCode, int? supplierId, int? machineId)
        {
            // An empty supplier or machine code does not fail the import. That id is left null on
            // the document while the other is still resolved: 3 for S01, 4 for M01.
            await _start(_roll("R1", 501, 10, 100, "D01", machineCode, supplierCode));

            bool result = false;
            TestSettings.CaptureConsole(() => result = PMOneManager.ImportRolls(0).GetAwaiter().GetResult());

            Assert.True(result);
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                ProductTransaction productTransaction = dbContext.ProductTransactions.Single();
                Assert.Equal((supplierId, machineId), (productTransaction.SupplierId, productTransaction.MachineId));
                Assert.Single(dbContext.Pallets);
            }
            Assert.Empty(await PMOne.Requests.Api.GetRolls());
        }
    }
}
