/*
 * A transaction type, referenced by ProductTransaction.TransactionTypeId and named by Code.
 */
namespace ERP.Database
{
    public class TransactionType
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public bool IsDeleted { get; set; }
    }
}
