/*
 * Serializable transport type record with an identifier, code and description, a copy count with
 * the copy descriptions held as one string, and free and default flags.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;
using System.Xml.Schema;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class TransportTypeObjectModel : IObjectModel
    {
        public TransportTypeObjectModel() {}
        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Non-nullable, so absent values read as 0 and false.
        /// </summary>
        public int copiesNumber { get; set; }
        public string copiesDescriptions { get; set; }
        public bool isFree { get; set; }
        public bool isDefault { get; set; }
    }
}
