/*
 * A roll as the PMOne service sends it in JSON. RestSharp deserializes a list of these from the
 * body of each GetRolls reply. Roll and transaction data arrive as codes and ids.
 */
namespace CyroNor.PMOne.Objects
{
    /// <summary>
    /// A roll wound for the ERP, as the PMOne service lists it.
    /// </summary>
    public class RollsWind
    {
        public string Barcode { get; set; }
        public string Sscc { get; set; }
        public string ExternalReference { get; set; }
        public string DocumentNumber { get; set; }
        public DateTime DocumentDate { get; set; }
        public string DepositCode { get; set; }
        public string SupplierCode { get; set; }
        public string MachineCode { get; set; }
        public string TransactionTypeCode { get; set; }
        public int ProductionOrderRowId { get; set; }
        public int ProductId { get; set; }
        /// <summary>
        /// Quantity is a double here, while Pallet.Quantity is a decimal.
        /// </summary>
        public double Quantity { get; set; }
        public DateTime? ProductionDateTime { get; set; }
    }
}
