/*
 * Serializable vehicle type with an identifier, code, description, a capacity held as an int in
 * availableM3, and a deleted flag.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class VehicleTypeObjectModel : IObjectModel
    {
        public VehicleTypeObjectModel() {}
        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        public int availableM3 { get; set; }
        public bool isDeleted { get; set; }
    }
}
