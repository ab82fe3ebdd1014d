using ERP.Database;
using System.Data.Entity;

namespace ERP.Domain.Estimates
{
    /// <summary>
    /// Estimates lots of a multi-BOM: each lot of finished pieces needs a lot of each component's
    /// BOM.
    /// </summary>
    public class MultiEstimateHub
    {
        private readonly MultiBom _multiBom;
        private List<(MultiBomComponent Component, Bom Bom)> _components;

        /// <summary>
        /// The multi-BOM must come with its components loaded.
        /// </summary>
        public MultiEstimateHub(MultiBom multiBom)
        {
            _multiBom = multiBom;
        }

        /// <summary>
        /// Loads the BOM of each component that is not deleted; First throws when a BOM is missing.
        /// </summary>
        public async Task Initialize()
        {
            List<MultiBomComponent> components = _multiBom.MultiBomComponents.Where(x => !x.IsDeleted).ToList();
            List<int> bomIds = components.Select(x => x.BomId).ToList();

            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                List<Bom> boms = await dbContext.Boms.AsNoTracking().Where(x => bomIds.Contains(x.Id)).ToListAsync();
                _components = components.Select(x => (x, boms.First(bom => bom.Id == x.BomId))).ToList();
            }
        }

        /// <summary>
        /// Estimates a lot of that many finished pieces: writes the lot of each component's BOM, the
        /// pieces times its ratio, rounded up. 5000 pieces with ratio 0.25 need 1250, with ratio
        /// 0.3333 need 1667.
        /// </summary>
        public Task AddLotAsync(int quantity)
        {
            foreach (var (component, bom) in _components)
            {
                decimal pieces = Math.Ceiling(quantity * component.Ratio);
                Console.WriteLine(string.Format("MULTIBOM {0} - BOM {1} - RATIO {2} - PIECES {3}", _multiBom.Code, bom.Code, component.Ratio, pieces));
            }

            return Task.CompletedTask;
        }
    }
}
