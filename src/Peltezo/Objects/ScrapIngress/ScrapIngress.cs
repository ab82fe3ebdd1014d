/*
 * Payload and reply for a scrap ingress: an optional header plus product lines with quantity and
 * unit price. The reply returns only a guid.
 */
using System.Collections.Generic;

namespace CyroNor.Peltezo.Objects.ScrapIngress
{
    public class Body
    {
        public string? guid { get; set; }
        public string jalvovikId { get; set; }
        public string? warehouseCode { get; set; }
        public string? businessUnit { get; set; }
        public string? notes { get; set; }
        public List<ScrapIngressLine> lines { get; set; }

        public Body()
        {
            // The list starts empty so callers can add lines without creating it first.
            lines = new List<ScrapIngressLine>();
        }
    }

    public class ScrapIngressLine
    {
        public string productGuid { get; set; }
        public decimal quantity { get; set; }
        public decimal priceUnit { get; set; }
    }
    
    public class Response
    {
        public string? guid { get; set; }
    }
}
