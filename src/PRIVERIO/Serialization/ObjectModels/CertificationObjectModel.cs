/*
 * A certification with code, description and registration code; its type is a combo box item, the
 * same shape DeclarationObjectModel uses.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Database;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class CertificationObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        public string registrationCode { get; set; }
        public ComboBoxItemObjectModel type { get; set; }
    }
}
