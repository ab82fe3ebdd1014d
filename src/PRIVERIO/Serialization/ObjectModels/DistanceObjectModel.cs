/*
 * Holds one distance figure that pairs a supplier with a destination, as a property-only
 * IObjectModel with no behaviour.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class DistanceObjectModel : IObjectModel
    {
        #region Constructors

        public DistanceObjectModel()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// DefaultValue only records metadata for tools that read it and assigns nothing, so a new
        /// instance has _id null.
        /// </summary>
        [DefaultValue(0)]
        public string _id { get; set; }
        public SupplierObjectModel supplier { get; set; }
        public DestinationObjectModel destination { get; set; }
        /// <summary>
        /// A non-nullable decimal, so an unset distance reads as 0.
        /// </summary>
        public decimal distance { get; set; }
        #endregion
    }
}
