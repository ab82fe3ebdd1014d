/*
 * Payload and reply for a consume egress: a header with a non-nullable id, optional warehouse,
 * business unit and notes, and product lines with quantities. The reply carries only a guid.
 */
using System.Collections.Generic;

namespace CyroNor.Peltezo.Objects.ConsumeEgress
{
    public class Body
    {
        public string? guid { get; set; }
        public string jalvovikId { get; set; }
        public string? warehouseCode { get; set; }
        public string? businessUnit { get; set; }
        public string? notes { get; set; }
        public List<ConsumeEgressLine> lines { get; set; }

        public Body()
        {
            // Starting with an empty list lets callers add lines straight away.
            lines = new List<ConsumeEgressLine>();
        }
    }

    public class ConsumeEgressLine
    {
        public string productGuid { get; set; }
        public decimal quantity { get; set; }
    }

    public class Response
    {
        public string? guid { get; set; }
    }
}
