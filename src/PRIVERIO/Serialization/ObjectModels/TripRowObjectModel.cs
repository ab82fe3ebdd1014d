/*
 * Serializable trip row with its sequence, a shipped quantity held as decimal, and a destination
 * nested as DestinationObjectModel.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class TripRowObjectModel : IObjectModel
    {
        public TripRowObjectModel() { }
        [DefaultValue(0)]
        public string _id { get; set; }
        public int sequence { get; set; }
        public decimal shippingQuantity { get; set; }
        public DestinationObjectModel destination { get; set; }
    }
}
