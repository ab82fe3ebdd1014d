/*
 * Pairs a product with a decimal quantity; BomItemObjectModel uses it for its cutter and stereo.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Database;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class BomRoutingMaterialObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public  ProductObjectModel product { get; set; }
        public decimal quantity { get; set; }
    }
}
