/*
 * Runs the program's non-public Main by reflection against a freshly seeded database and checks
 * what it prints. For multi-BOM 82 it writes one line per component that is not deleted, with its
 * ratio and rounded-up pieces, and it fails when 82 is absent.
 */
using System.Reflection;
using Xunit;

namespace CyroNor.Tests
{
    public class ProgramTests
    {
        private static string _runMain()
        {
            MethodInfo main = typeof(ERP.Database.ErpDatabaseContainer).Assembly.GetType("CyroNor.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            return TestSettings.CaptureConsole(() =>
            {
                try
                {
                    main.Invoke(null, new object[] { new string[0] });
                }
                catch (TargetInvocationException e)
                {
                    // Rethrows the inner exception so Assert.Throws sees the program's own
                    // exception type instead of the reflection wrapper.
                    throw e.InnerException;
                }
            });
        }

        [Fact]
        public void Main_EstimatesEachComponentLotOfMultiBom82RoundedUp()
        {
            TestSettings.NewDatabase(@"
                INSERT INTO Boms (Id, Code) VALUES (1, 'BOX'), (2, 'LID'), (3, 'INSERT'), (4, 'OLD');
                INSERT INTO MultiBoms (Id, Code) VALUES (81, 'KIT-81'), (82, 'KIT-82');
                INSERT INTO MultiBomComponents (MultiBomId, BomId, Ratio, IsDeleted) VALUES
                    (82, 1, 1, 0), (82, 2, 0.5, 0), (82, 3, 0.3333, 0), (82, 4, 2, 1), (81, 4, 3, 0);");

            string[] lines = _runMain().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

            // Pieces are 5000 × ratio rounded up: 0.5 gives 2500, and 0.3333 gives 1666.5, which
            // becomes 1667. The deleted OLD component and multi-BOM 81 are left out.
            Assert.Equal(new[]
            {
                "MULTIBOM KIT-82 - BOM BOX - RATIO 1 - PIECES 5000",
                "MULTIBOM KIT-82 - BOM LID - RATIO 0.5 - PIECES 2500",
                "MULTIBOM KIT-82 - BOM INSERT - RATIO 0.3333 - PIECES 1667",
            }, lines);
        }

        [Fact]
        public void Main_WithoutMultiBom82_Throws()
        {
            TestSettings.NewDatabase("INSERT INTO MultiBoms (Id, Code) VALUES (81, 'KIT-81');");

            // Only 81 is seeded, so looking up 82 ends in InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => _runMain());
        }
    }
}
