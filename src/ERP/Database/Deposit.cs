/*
 * A deposit, referenced by Id from ProductTransaction.DepositId and DepositLocation.DepositId.
 */
namespace ERP.Database
{
    public class Deposit
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public bool IsDeleted { get; set; }
    }
}
