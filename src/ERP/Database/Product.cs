/*
 * A product of the ERP catalog: its category, three descriptions and dimensions, grammage, a main
 * and an alternative measure unit, and optional VAT and CONAI data. ProductTransactionRow repeats
 * these fields, but its dimensions are not nullable.
 */
namespace ERP.Database
{
    public class Product
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public int ProductCategoryId { get; set; }
        public decimal? Grammage { get; set; }
        public string Description1 { get; set; }
        public string Description2 { get; set; }
        public string Description3 { get; set; }
        public decimal? Dimension1 { get; set; }
        public decimal? Dimension2 { get; set; }
        public decimal? Dimension3 { get; set; }
        public int MainMeasureUnitId { get; set; }
        public int AlternativeMeasureUnitId { get; set; }
        public int? VatId { get; set; }
        public int? ConaiId { get; set; }
        public decimal? ConaiWeight { get; set; }
        public bool IsDeleted { get; set; }
    }
}
