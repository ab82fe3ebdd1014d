/*
 * Describes one routing step of a production order row: its sequence, numberIn and numberOut, the
 * machine, and the input and output product groups.
 */
using System.ComponentModel;
using ERP.Domain.Interfaces;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class ProductionOrderRowRoutingObjectModel : IObjectModel
    {
        #region Constructors

        public ProductionOrderRowRoutingObjectModel()
        {
        }
        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        /// <summary>
        /// A plain int; nothing here sorts the routings list by it or checks it for duplicates.
        /// </summary>
        public int sequence { get; set; }
        public int numberIn { get; set; }
        public int numberOut { get; set; }
        public MachineObjectModel machine { get; set; }
        public ProductGroupObjectModel productGroupIn { get; set; }
        public ProductGroupObjectModel productGroupOut { get; set; }
        #endregion
    }
}
