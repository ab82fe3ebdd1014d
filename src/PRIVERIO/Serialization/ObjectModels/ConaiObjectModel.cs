/*
 * A conai entry with code, description and an isDefault flag, referenced from
 * BomObjectModel.conai.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Database;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class ConaiObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        public bool isDefault { get; set; }
    }
}
