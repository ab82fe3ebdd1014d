/*
 * Describes a carrier for serialization: vehicle identification, contact and ownership text,
 * trailer and cab sizes, a vehicle type and a deletion flag.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Database;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    /// <summary>
    /// Carrier vehicle record. Its vehicle type is resolved through VehicleTypeSolmelioIOParser when
    /// stored.
    /// </summary>
    public class CarrierObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public string description { get; set; }
        public string register { get; set; }
        public string licensePlate { get; set; }
        public string phoneNumber { get; set; }
        public string vatNumber { get; set; }
        public string address { get; set; }
        public string trailerLicensePlate { get; set; }
        public string ownerName { get; set; }
        /// <summary>
        /// The three trailer and three cab sizes are plain ints with no unit or axis given here, so
        /// unset sizes read 0.
        /// </summary>
        public int trailerSize1 { get; set; }
        public int trailerSize2 { get; set; }
        public int trailerSize3 { get; set; }
        public int cabSize1 { get; set; }
        public int cabSize2 { get; set; }
        public int cabSize3 { get; set; }
        public VehicleTypeObjectModel vehicleType { get; set; }
        /// <summary>
        /// A flag carried as data; this class does not filter deleted carriers out.
        /// </summary>
        public bool isDeleted { get; set; }
    }
}
