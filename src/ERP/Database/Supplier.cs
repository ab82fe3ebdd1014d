/*
 * A supplier, referenced by the optional ProductTransaction.SupplierId.
 */
namespace ERP.Database
{
    public class Supplier
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public bool IsDeleted { get; set; }
    }
}
