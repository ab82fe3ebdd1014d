/*
 * Payload and reply for a generic egress: an optional header plus product lines, each with a unit
 * price and a quantity. The reply returns only a guid.
 */
using System.Collections.Generic;

namespace CyroNor.Peltezo.Objects.GenericEgress
{
    /// <summary>
    /// Generic egress payload; jalvovikId is declared non-nullable.
    /// </summary>
    public class Body
    {
        public string? guid { get; set; }
        public string jalvovikId { get; set; }
        public string? warehouseCode { get; set; }
        public string? businessUnit { get; set; }
        public string? notes { get; set; }
        public List<GenericEgressLine> lines { get; set; }

        public Body()
        {
            // The list is created empty so lines can be appended at once.
            lines = new List<GenericEgressLine>();
        }
    }

    public class GenericEgressLine
    {
        public string productGuid { get; set; }
        /// <summary>
        /// Unlike consume egress lines, these lines also carry a unit price.
        /// </summary>
        public decimal priceUnit { get; set; }
        public decimal quantity { get; set; }
    }
    
    public class Response
    {
        public string? guid { get; set; }
    }
}
