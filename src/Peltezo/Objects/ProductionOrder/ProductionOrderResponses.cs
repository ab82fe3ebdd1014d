/*
 * Payload and reply for a production order: a header plus three line lists for what is used, what
 * is expensed and what is produced. The reply returns only a guid.
 */
using System.Collections.Generic;

namespace CyroNor.Peltezo.Objects.ProductionOrder
{
    public class Body
    {
        public string? guid { get; set; }
        public string? jalvovikId { get; set; }
        public string? warehouseCode { get; set; }
        public string? notes { get; set; }
        public string? jalvovikProductionOrder { get; set; }
        /// <summary>
        /// None of the three lists is created by default; each stays null until assigned.
        /// </summary>
        public List<UsedLine> usedLines { get; set; }
        public List<ExpenseLine> expenseLines { get; set; }
        public List<ProducedLine> producedLines { get; set; }
    }

    public class UsedLine
    {
        public string? productGuid { get; set; }
        public string? unitOfMeasureGuid { get; set; }
        public decimal quantity { get; set; }
        /// <summary>
        /// Only used lines carry a reference unit cost.
        /// </summary>
        public decimal referenceUnitCost { get; set; }
    }

    public class ExpenseLine
    {
        /// <summary>
        /// Expense lines name the item by sku rather than by product guid.
        /// </summary>
        public string? sku { get; set; }
        public string? unitOfMeasureGuid { get; set; }
        public decimal quantity { get; set; }
    }

    public class ProducedLine
    {
        public string? productGuid { get; set; }
        public string? unitOfMeasureGuid { get; set; }
        public decimal quantity { get; set; }
        /// <summary>
        /// Produced lines may carry a lot name.
        /// </summary>
        public string? lotName { get; set; }
    }

    public class Response
    {
        public string? guid { get; set; }
    }
}
