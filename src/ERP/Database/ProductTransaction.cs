/*
 * Header of a stock transaction: its type, deposit, optional supplier and machine, and document
 * number and date. The navigations are not virtual, so EF fills them only when a query includes
 * them; otherwise they stay null.
 */
namespace ERP.Database
{
    public class ProductTransaction
    {
        public int Id { get; set; }
        public int TransactionTypeId { get; set; }
        public int? SupplierId { get; set; }
        public int DepositId { get; set; }
        public int? MachineId { get; set; }
        public string DocumentNumber { get; set; }
        public DateTime DocumentDate { get; set; }
        public DateTime? TransportDateTime { get; set; }
        public int? StateId { get; set; }
        public bool IsDeleted { get; set; }

        public TransactionType TransactionType { get; set; }
        public Supplier Supplier { get; set; }
        public Deposit Deposit { get; set; }
        public Machine Machine { get; set; }
    }
}
