/*
 * Describes a delivery destination: codes, three name lines, address, city, transport area,
 * distance, an isDefault flag and a pallet service taken from a combo box item.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;
using ERP.Database;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class DestinationObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string externalCode { get; set; }
        public string name1 { get; set; }
        public string name2 { get; set; }
        public string name3 { get; set; }
        public string cap { get; set; }
        public string address { get; set; }
        public bool isDefault { get; set; }
        public CityObjectModel city { get; set; }
        public ComboBoxItemObjectModel palletService { get; set; }
        /// <summary>
        /// A plain flag beside palletService; this class does not apply any fallback itself.
        /// </summary>
        public bool palletServiceFallBacksToDefault { get; set; }
        public decimal distance { get; set; }
        public TransportAreaObjectModel transportArea { get; set; }
    }
}
