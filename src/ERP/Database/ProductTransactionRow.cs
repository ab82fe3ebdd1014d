/*
 * One row of a product transaction, linked to its header by ProductTransactionId and numbered by
 * RowNumber. It holds the product's data for the row and quantities in the main, alternative and
 * invoice measure units. ProductTransactionRowPallets starts as an empty list, so code can add
 * pallets to a new row without a null check. For a row read from the database, that list stays
 * empty unless the query includes it. Pallets also point back to rows as inbound or outbound.
 */
namespace ERP.Database
{
    public class ProductTransactionRow
    {
        public int Id { get; set; }
        public int ProductTransactionId { get; set; }
        public int? ProductionOrderRowId { get; set; }
        public int RowNumber { get; set; }
        public int ProductId { get; set; }
        public int ProductCategoryId { get; set; }
        public decimal? Grammage { get; set; }
        public bool IsClosed { get; set; }
        public string Description1 { get; set; }
        public string Description2 { get; set; }
        public string Description3 { get; set; }
        public decimal Dimension1 { get; set; }
        public decimal Dimension2 { get; set; }
        public decimal Dimension3 { get; set; }
        public int MainMeasureUnitId { get; set; }
        public int AlternativeMeasureUnitId { get; set; }
        public int? InvoiceMeasureUnitId { get; set; }
        public decimal MainQuantity { get; set; }
        public decimal AlternativeQuantity { get; set; }
        public decimal InvoiceQuantity { get; set; }
        public int? VatId { get; set; }
        public int? ConaiId { get; set; }
        public decimal? ConaiWeight { get; set; }
        public int UdcNumber { get; set; }
        public bool IsDeleted { get; set; }

        public List<ProductTransactionRowPallet> ProductTransactionRowPallets { get; set; } = new List<ProductTransactionRowPallet>();
    }
}
