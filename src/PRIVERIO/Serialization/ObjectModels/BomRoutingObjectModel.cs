/*
 * Describes one routing step of a bill of materials: its sequence number, pieces in and out,
 * machine, product groups in and out, pallet type and palletizing settings.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Database;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class BomRoutingObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        /// <summary>
        /// BomObjectModel.routings is a plain list, so it is not kept sorted by this number.
        /// </summary>
        public int sequence { get; set; }
        public int numberIn { get; set; }
        public int numberOut { get; set; }
        public MachineObjectModel machine { get; set; }
        public PalletTypeObjectModel palletType { get; set; }
        public ProductGroupObjectModel productGroupIn { get; set; }
        public ProductGroupObjectModel productGroupOut { get; set; }
        public bool isPalletWrapped { get; set; }
        public bool isPalletStrapped { get; set; }
        /// <summary>
        /// Pallet sizes and packing counts are nullable so a step can leave them unset instead of
        /// sending 0.
        /// </summary>
        public int? palletOverallWidth { get; set; }
        public int? palletOverallLength { get; set; }
        public int? palletOverallHeight { get; set; }
        public string palletSchema { get; set; }
        public int? quantityPerBundle { get; set; }
        public int? bundlesPerLayer { get; set; }   
        public int? layersPerPallet { get; set; }
        public int? quantityPerPallet { get; set; }
    }
}
