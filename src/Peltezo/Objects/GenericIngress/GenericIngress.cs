using System.Collections.Generic;

namespace CyroNor.Peltezo.Objects.GenericIngress
{
    /// <summary>
    /// Generic ingress payload; jalvovikId is declared non-nullable while the other header fields
    /// may be null.
    /// </summary>
    public class Body
    {
        public string? guid { get; set; }
        public string jalvovikId { get; set; }
        public string? warehouseCode { get; set; }
        public string? businessUnit { get; set; }
        public string? notes { get; set; }
        public List<GenericIngressLine> lines { get; set; }

        /// <summary>
        /// Starting with an empty list lets callers add lines without a null check.
        /// </summary>
        public Body()
        {
            lines = new List<GenericIngressLine>();
        }
    }

    /// <summary>
    /// One ingress line, keyed by product guid, with quantity and unit price.
    /// </summary>
    public class GenericIngressLine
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
