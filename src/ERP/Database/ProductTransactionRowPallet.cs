/*
 * Joins a transaction row to a pallet, recording a quantity for that pallet on that row.
 */
namespace ERP.Database
{
    public class ProductTransactionRowPallet
    {
        public int Id { get; set; }
        public int ProductTransactionRowId { get; set; }
        public int PalletId { get; set; }
        public decimal Quantity { get; set; }
        public bool IsDeleted { get; set; }

        public Pallet Pallet { get; set; }
    }
}
