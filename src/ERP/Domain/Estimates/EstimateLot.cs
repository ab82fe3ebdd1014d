using ERP.Database;

namespace ERP.Domain.Estimates.Classes
{
    /// <summary>
    /// A lot of finished pieces of a multi-BOM and the lots of its components' BOMs.
    /// </summary>
    public class EstimateLot
    {
        public int Quantity { get; set; }

        public List<EstimateComponentLot> ComponentLots { get; } = new List<EstimateComponentLot>();
    }

    public class EstimateComponentLot
    {
        public Bom Bom { get; set; }
        public decimal Ratio { get; set; }
        public decimal Pieces { get; set; }
    }
}
