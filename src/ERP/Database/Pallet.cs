/*
 * A pallet holding a quantity of one product in one deposit location. It can point to the
 * transaction row that brought it in and to the one that took it out. Both ids are nullable, so a
 * pallet may have neither. The two ForeignKey attributes bind each nullable id to its own
 * ProductTransactionRow navigation, since both navigations have the same type.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ERP.Database
{
    public class Pallet
    {
        public int Id { get; set; }
        public string ExternalReference { get; set; }
        public string Sscc { get; set; }
        public string Barcode { get; set; }
        public int ProductId { get; set; }
        public int DepositLocationId { get; set; }
        public bool HasBeenDownloaded { get; set; }
        public bool HasBeenPrinted { get; set; }
        public decimal Quantity { get; set; }
        public int? InboundProductTransactionRowId { get; set; }
        public int? OutboundProductTransactionRowId { get; set; }
        public int? OriginalProductionOrderRowId { get; set; }
        public int? ProductionOrderRowId { get; set; }
        public DateTime? ProductionDateTime { get; set; }
        public decimal LinearMeters { get; set; }
        public int? FatherPalletId { get; set; }
        public int? CertificationId { get; set; }
        public bool IsDeleted { get; set; }

        [ForeignKey(nameof(InboundProductTransactionRowId))]
        public ProductTransactionRow InboundProductTransactionRow { get; set; }

        [ForeignKey(nameof(OutboundProductTransactionRowId))]
        public ProductTransactionRow OutboundProductTransactionRow { get; set; }
    }
}
