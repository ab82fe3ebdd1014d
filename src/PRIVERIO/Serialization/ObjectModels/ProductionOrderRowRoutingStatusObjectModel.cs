/*
 * Records the progress of one routing step, keyed by a sequence number, with optional planned and
 * production times and the planned and produced quantities.
 */
using ERP.Domain.Interfaces;
using System;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class ProductionOrderRowRoutingStatusObjectModel : IObjectModel
    {
        #region Constructors

        public ProductionOrderRowRoutingStatusObjectModel()
        {
        }
        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public int sequence { get; set; }
        /// <summary>
        /// Nullable times stay null until set, while both quantities default to 0.
        /// </summary>
        public DateTime? plannedTime { get; set; }
        public DateTime? productionTime { get; set; }
        public decimal plannedQuantity { get; set; }
        public decimal producedQuantity { get; set; }
        #endregion
    }
}
