/*
 * A location inside a deposit, tied to it by DepositId; a pallet points to one through
 * Pallet.DepositLocationId.
 */
namespace ERP.Database
{
    public class DepositLocation
    {
        public int Id { get; set; }
        public int DepositId { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public int LocationTypeId { get; set; }
        public bool IsDeleted { get; set; }
    }
}
