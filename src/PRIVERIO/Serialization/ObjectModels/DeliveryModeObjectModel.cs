/*
 * A delivery mode with code and description, a priority chosen from a combo box item, and
 * isDefault and isBlocking flags.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class DeliveryModeObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        public ComboBoxItemObjectModel priority { get; set; }
        public bool isDefault { get; set; }
        public bool isBlocking { get; set; }
    }
}
