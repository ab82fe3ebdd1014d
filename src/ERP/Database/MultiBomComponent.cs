/*
 * One BOM inside a multi-BOM. MultiEstimateHub multiplies a lot size by Ratio and rounds up to get
 * this BOM's pieces.
 */
namespace ERP.Database
{
    public class MultiBomComponent
    {
        public int Id { get; set; }
        public int MultiBomId { get; set; }
        public int BomId { get; set; }
        public decimal Ratio { get; set; }
        public bool IsDeleted { get; set; }

        public Bom Bom { get; set; }
    }
}
